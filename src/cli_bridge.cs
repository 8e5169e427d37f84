// The rest of the bridge: its start, the CLI environment, and the members of the proxy classes
// that cli_uno.cs declares.
using System;
using System.Collections;
using System.Reflection;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Messaging;
namespace cli_uno
{
	/// <summary>
	/// Shared by all proxies of one bridge; each proxy and each interface info holds one reference.
	/// </summary>
	public unsafe struct Bridge
	{
		public int m_nRefCount;

		// What the host calls first: returns a bridge with one reference, the caller's.
		public static Bridge* create ()
		{
			if (null == CliEnvHolder.g_cli_env)
				CliEnvHolder.g_cli_env = new Cli_environment ();
			Bridge* bridge = (Bridge*)Marshal.AllocHGlobal (sizeof (Bridge));
			bridge->m_nRefCount = 1;
			return bridge;
		}

		public void acquire ()
		{
			Interlocked.Increment (ref m_nRefCount);
		}
	}

	public static class Module1
	{
		// Releases one reference to the bridge; the last release frees it.
		public static unsafe void bew (Bridge* bridge)
		{
			if (0 == Interlocked.Decrement (ref bridge->m_nRefCount))
				Marshal.FreeHGlobal ((IntPtr)bridge);
		}

		// The host string whose data pointer is p.
		public static unsafe String blp (long p)
		{
			return new String ((char*)(p + sizeof (int)), 0, *(int*)p);
		}
	}

	/// <summary>
	/// The .NET objects by OID, held weakly so that registered proxies can still be finalized.
	/// </summary>
	class Cli_environment
	{
		// Synchronized: finalizers revoke on the finalizer thread.
		Hashtable m_objects = Hashtable.Synchronized (new Hashtable ());

		public void registerInterface (object obj, String oid)
		{
			m_objects[oid] = new WeakReference (obj);
		}

		public void revokeInterface (String oid)
		{
			m_objects.Remove (oid);
		}

		public object getRegisteredInterface (String oid)
		{
			WeakReference obj = (WeakReference)m_objects[oid];
			return null == obj ? null : obj.Target;
		}
	}

	public partial class UnoInterfaceInfo
	{
		public unsafe UnoInterfaceInfo (Bridge* bridge, _uno_Interface* unoI, _typelib_InterfaceTypeDescription* td)
		{
			m_bridge = bridge;
			m_unoI = unoI;
			m_typeDesc = td;
			String sTypeName = Constants.sUnoidl + Module1.blp ((long)td->m_typeName.m_pData);
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies ())
			{
				m_type = assembly.GetType (sTypeName);
				if (null != m_type)
					break;
			}
			bridge->acquire ();
			unoI->acquire ();
		}

		~UnoInterfaceInfo ()
		{
			Dispose (false);
		}

		unsafe void cbe ()
		{
			m_unoI->release ();
			Module1.bew (m_bridge);
		}
	}

	public partial class UnoInterfaceProxy
	{
		unsafe UnoInterfaceProxy (Bridge* bridge, _uno_Interface* pUnoI, _typelib_InterfaceTypeDescription* pTd, rtl.OUString* oid)
			: base (typeof (MarshalByRefObject))
		{
			m_bridge = bridge;
			bridge->acquire ();
			m_oid = Module1.blp (*(long*)oid);
			m_sTypeName = m_system_Object_String;
			m_listIfaces = new ArrayList ();
			m_listIfaces.Add (new UnoInterfaceInfo (bridge, pUnoI, pTd));
			m_numUnoIfaces = m_listIfaces.Count;
			m_listAdditionalProxies = new ArrayList ();
			m_nlistAdditionalProxies = 0;
		}

		~UnoInterfaceProxy ()
		{
			Dispose (false);
		}

		public override unsafe IMessage Invoke (IMessage msg)
		{
			IDictionary properties = msg.Properties;
			LogicalCallContext context = (LogicalCallContext)properties[m_CallContextString];
			IMethodCallMessage mcm = (IMethodCallMessage)msg;
			Type type = Type.GetType ((String)properties[m_typeNameString]);
			if (typeof (System.Object) == type)
				return invokeObject (properties, context, mcm);
			// A method of a host interface is carried out by that interface.
			_uno_Interface* pUnoI = findInfo (type).m_unoI;
			object retValue = pUnoI->dispatcher (pUnoI, (String)properties[m_methodNameString], (object[])properties[m_ArgsString]);
			return new ReturnMessage (retValue, new object[0], 0, context, mcm);
		}

		public bool CanCastTo (Type fromType, object o)
		{
			return typeof (System.Object) == fromType || null != findInfo (fromType);
		}
	}
}
