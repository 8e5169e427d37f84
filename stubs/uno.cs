// Stand-in for the UNO host's own types (not the host): only what the bridge, its example and its tests call.
using System;
using System.Runtime.InteropServices;

// Carries out a call on a host interface: (interface, method name, arguments) to result.
public unsafe delegate object uno_DispatchMethod (_uno_Interface* pUnoI, String sMethodName, object[] args);

public unsafe struct _uno_Interface
{
	public int m_nRefCount;
	public IntPtr m_hDispatcher; // GCHandle of the uno_DispatchMethod

	// A host interface with one reference, its maker's.
	public static _uno_Interface* create (uno_DispatchMethod dispatcher)
	{
		_uno_Interface* pUnoI = (_uno_Interface*)Marshal.AllocHGlobal (sizeof (_uno_Interface));
		pUnoI->m_nRefCount = 1;
		pUnoI->m_hDispatcher = GCHandle.ToIntPtr (GCHandle.Alloc (dispatcher));
		return pUnoI;
	}

	public uno_DispatchMethod dispatcher
	{
		get
		{
			return (uno_DispatchMethod)GCHandle.FromIntPtr (m_hDispatcher).Target;
		}
	}

	public void acquire ()
	{
		System.Threading.Interlocked.Increment (ref m_nRefCount);
	}

	public void release ()
	{
		System.Threading.Interlocked.Decrement (ref m_nRefCount);
	}
}

public unsafe struct _typelib_InterfaceTypeDescription
{
	public rtl.OUString m_typeName; // UNO name of the interface type

	public static _typelib_InterfaceTypeDescription* create (String sTypeName)
	{
		_typelib_InterfaceTypeDescription* pTd = (_typelib_InterfaceTypeDescription*)Marshal.AllocHGlobal (sizeof (_typelib_InterfaceTypeDescription));
		pTd->m_typeName = rtl.OUString.create (sTypeName);
		return pTd;
	}
}

namespace rtl
{
	public unsafe struct OUString
	{
		public IntPtr m_pData; // host string data: an int length, then the UTF-16 chars

		public static OUString create (String s)
		{
			OUString str;
			str.m_pData = Marshal.AllocHGlobal (sizeof (int) + sizeof (char) * s.Length);
			*(int*)str.m_pData = s.Length;
			Marshal.Copy (s.ToCharArray (), 0, str.m_pData + sizeof (int), s.Length);
			return str;
		}
	}
}
