/*
 * Supports calls between .NET and UNO objects with four parts: a table of CLI and UNO type-name
 * strings, a static holder for a shared Cli_environment, a record of the native interface, type
 * description and bridge behind one .NET type, and a RealProxy subclass whose transparent proxy
 * stands in for a UNO object. create builds the proxy and registers its transparent proxy under
 * the object id, and disposal revokes that same id, so both rely on CliEnvHolder.g_cli_env being
 * set first. findInfo maps a requested .NET type to a stored UnoInterfaceInfo, and invokeObject
 * answers System.Object methods from the object id alone.
 */
using System;
using System.Text;
using System.Collections;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Services;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Contexts;
using System.Runtime.ExceptionServices;
namespace cli_uno
{
	/// <summary>
	/// Fields prefixed s hold full CLI type names, with the unoidl. namespace prefix and the
	/// set_/get_ accessor prefixes; fields prefixed us hold the matching UNO type names.
	/// </summary>
	class Constants
	{
		public static String sXInterfaceName         = "unoidl.com.sun.star.uno.XInterface";
		public static String sObject                 = "System.Object";
		public static String sType                   = "System.Type";
		public static String sUnoidl                 = "unoidl.";
		public static String sVoid                   = "System.Void";
		public static String sAny                    = "uno.Any";
		public static String sArArray                = "System.Array[]";
		public static String sBoolean                = "System.Boolean";
		public static String sChar                   = "System.Char";
		public static String sByte                   = "System.Byte";
		public static String sInt16                  = "System.Int16";
		public static String sUInt16                 = "System.UInt16";
		public static String sInt32                  = "System.Int32";
		public static String sUInt32                 = "System.UInt32";
		public static String sInt64                  = "System.Int64";
		public static String sUInt64                 = "System.UInt64";
		public static String sString                 = "System.String";
		public static String sSingle                 = "System.Single";
		public static String sDouble                 = "System.Double";
		public static String sArBoolean              = "System.Boolean[]";
		public static String sArChar                 = "System.Char[]";
		public static String sArByte                 = "System.Byte[]";
		public static String sArInt16                = "System.Int16[]";
		public static String sArUInt16               = "System.UInt16[]";
		public static String sArInt32                = "System.Int32[]";
		public static String sArUInt32               = "System.UInt32[]";
		public static String sArInt64                = "System.Int64[]";
		public static String sArUInt64               = "System.UInt64[]";
		public static String sArString               = "System.String[]";
		public static String sArSingle               = "System.Single[]";
		public static String sArDouble               = "System.Double[]";
		public static String sArType                 = "System.Type[]";
		public static String sArObject               = "System.Object[]";
		public static String sBrackets               = "[]";
		public static String sAttributeSet           = "set_";
		public static String sAttributeGet           = "get_";


		/// <summary>
		/// UNO-side spellings, for example unsigned short pairs with System.UInt16 above and hyper
		/// with System.Int64.
		/// </summary>
		public static String usXInterface            = "com.sun.star.uno.XInterface";
		public static String usVoid                  = "void";
		public static String usType                  = "type";
		public static String usAny                   = "any";
		public static String usBrackets              = "[]";
		public static String usBool                  = "boolean";
		public static String usByte                  = "byte";
		public static String usChar                  = "char";
		public static String usShort                 = "short";
		public static String usUShort                = "unsigned short";
		public static String usLong                  = "long";
		public static String usULong                 = "unsigned long";
		public static String usHyper                 = "hyper";
		public static String usUHyper                = "unsigned hyper";
		public static String usString                = "string";
		public static String usFloat                 = "float";
		public static String usDouble                = "double";
	}

	class CliEnvHolder
	{
		/// <summary>
		/// Null until assigned elsewhere; UnoInterfaceProxy.create and deleteProxy dereference it
		/// without a check.
		/// </summary>
		public static Cli_environment g_cli_env = null;

	}

	//Holds all UnoInterface info which is needed to perform a method call.

	public partial class UnoInterfaceInfo : IDisposable
	{
		/// <summary>
		/// Pointers into native memory; only the pointer values are stored here.
		/// </summary>
		public unsafe _uno_Interface* m_unoI;
		public Type m_type;
		public unsafe _typelib_InterfaceTypeDescription* m_typeDesc;
		public unsafe Bridge* m_bridge;

		private void _Dispose()
		{
			cbe ();
		}
		// Dispose (true) is called by user
		// Dispose (false) is called via the Finalizer
		[HandleProcessCorruptedStateExceptions]
			protected virtual void Dispose (bool bDisposing)
		{
			// Both branches end in cbe, whether called through Dispose() or from finalization.
			if( bDisposing )
				_Dispose ();
			else
			{
				cbe (); // Called when GC runs finalizer for this object
			}
		}

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}
	}

	public partial class UnoInterfaceProxy : RealProxy, IRemotingTypeInfo, IDisposable
	{
		/// <summary>
		/// Keys used to read the method name and arguments out of a remoting message's property
		/// dictionary.
		/// </summary>
		static String m_methodNameString = "__MethodName";
		static String m_typeNameString = "__TypeName";
		static String m_ArgsString = "__Args";
		static String m_CallContextString = "__CallContext";
		static String m_system_Object_String = "System.Object";
		static String m_methodSignatureString = "__MethodSignature";
		static String m_Equals_String = "Equals";
		static String m_GetHashCode_String = "GetHashCode";
		static String m_GetType_String = "GetType";
		static String m_ToString_String = "ToString";
		String m_sTypeName; //Name of interface
		/// <summary>
		/// Only the first m_numUnoIfaces entries are searched, and likewise the first
		/// m_nlistAdditionalProxies entries of m_listAdditionalProxies.
		/// </summary>
		ArrayList m_listIfaces;
		int m_numUnoIfaces;
		ArrayList m_listAdditionalProxies;
		int m_nlistAdditionalProxies;

		unsafe Bridge* m_bridge;

		string m_oid;

		/// <summary>
		/// Returns the first stored info whose m_type can be assigned to the requested type, so
		/// asking for a base interface returns the info of a derived interface that implements it;
		/// on no match it recurses into each additional proxy in order, and returns null if none
		/// matches.
		/// </summary>
		UnoInterfaceInfo findInfo (Type type)
		{
			int ii = 0;
			if (0 < m_numUnoIfaces)
			{
				// The count check before the do-while keeps an empty list from reading index 0.
				do
				{
					UnoInterfaceInfo info = (UnoInterfaceInfo)m_listIfaces[ii];
					if (type.IsAssignableFrom (info.m_type))
						return info;
				} while (++ii < m_numUnoIfaces);
			}
			//try to find it in the additional proxies
			for (int i = 0; i < m_nlistAdditionalProxies; i++)
			{
				UnoInterfaceInfo info = ((UnoInterfaceProxy)m_listAdditionalProxies[i]).findInfo (type);
				if (null != info)
				{
					return info;
				}
			}
			return null;
		}


		// Cleanup methods
		private void dispose ()
		{
			deleteProxy ();
		}

		unsafe private void deleteProxy ()
		{
			// Uses the same m_oid that create registered, so the environment entry and the proxy
			// are released together.
			CliEnvHolder.g_cli_env.revokeInterface (m_oid);
			Module1.bew (m_bridge);
			// Keeps this proxy reachable until both native-facing calls above have returned.
			GC.KeepAlive (this);
		}

		/// <summary>
		/// Callers receive the transparent proxy, not the RealProxy; that transparent object is
		/// also what gets registered with the object id.
		/// </summary>
		unsafe public static object create (Bridge* bridge, _uno_Interface* pUnoI, _typelib_InterfaceTypeDescription* pTd, rtl.OUString* oid)
		{
			UnoInterfaceProxy proxy = new UnoInterfaceProxy (bridge, pUnoI, pTd, oid);
			object transProxy = proxy.GetTransparentProxy ();
			CliEnvHolder.g_cli_env.registerInterface (transProxy, proxy.getOid ());
			return transProxy;
		}

		public string getOid ()
		{
			return m_oid;
		}

		public virtual String TypeName
		{
			get
			{
				return m_sTypeName;
			}
			set
			{
				m_sTypeName = value;
			}
		}

		/// <summary>
		/// Handles Equals, GetHashCode, GetType and ToString without a native call; any other
		/// method name leaves retValue null.
		/// </summary>
		protected IMessage invokeObject (IDictionary properties, LogicalCallContext context, IMethodCallMessage mcm)
		{
			object retValue = null;
			String sMethodName = (String)properties[m_methodNameString];
			object[] objects = (object[])properties[m_ArgsString];
			if (m_Equals_String.Equals (sMethodName))
			{ //handle XInterface.equals
				// A null or ordinary argument is not a transparent proxy, so Equals returns false;
				// it returns true only for another UnoInterfaceProxy with an equal object id.
				RealProxy oppProxy = RemotingServices.IsTransparentProxy (objects[0]) ? RemotingServices.GetRealProxy (objects[0]) : null;
				if (null != oppProxy)
				{
					UnoInterfaceProxy uiProxy = oppProxy as UnoInterfaceProxy;
					if (null != uiProxy)
					{
						retValue = m_oid.Equals (uiProxy.getOid ());
					}
					else
					{
						retValue = false;
					}
				}
				else
				{
					retValue = false;
				}
			}
			else if (m_GetHashCode_String.Equals (sMethodName))
			{ //handle XInterface.hashCode
				// Hashing the id keeps the result consistent with Equals: two proxies for the same
				// id, say "abc", give the same hash.
				retValue = m_oid.GetHashCode ();
			}
			else if (m_GetType_String.Equals (sMethodName))//handle XInterface.getType
			{
				// Reports System.Object rather than the UNO interface type.
				retValue = typeof (System.Object);
			}
			else if (m_ToString_String.Equals (sMethodName))
			{//handle XInterface.toString
				StringBuilder builder = new StringBuilder (256);
				builder.AppendFormat ("Uno object proxy. OID: {0}", m_oid);
				retValue = builder.ToString ();
			}

			// No out parameters are returned, hence the empty array and a count of 0.
			ReturnMessage result = new ReturnMessage (retValue, new object[0], 0, context, mcm);
			// Prevents collection of the proxy, and so its finalizer path, before the reply is
			// built.
			GC.KeepAlive (this);
			return result;
		}

		[HandleProcessCorruptedStateExceptions]
			protected virtual void Dispose (bool bDisposing)
		{
			// Both paths reach deleteProxy; true comes from Dispose(), which then suppresses
			// finalization.
			if (bDisposing)
				dispose ();
			else
			{
				deleteProxy (); //Called when GC runs finalizer for this object
			}
		}

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}
	}

}
