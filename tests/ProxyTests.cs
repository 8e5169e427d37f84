// Tests of the bridge's jobs, through Bridge.create and UnoInterfaceProxy.create as the host joins them.
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Proxies;
using cli_uno;
using Xunit;

namespace unoidl.test
{
	/// <summary>
	/// Maps host interfaces to .NET proxies via Bridge.create and UnoInterfaceProxy.create, then
	/// checks reference counts, registration by OID, the System.Object methods, casting, dispatch
	/// of calls to the host delegate and release on Dispose. XCalc extends XBase so that a cast to
	/// a base interface can be tested.
	/// </summary>
	public interface XBase
	{
	}

	public interface XCalc : XBase
	{
		String join (String a, int b);
	}
}

namespace cli_uno.Tests
{
	public unsafe class ProxyTests
	{
		/// <summary>
		/// The default type name is the UNO name; UnoInterfaceInfo looks up Constants.sUnoidl plus
		/// that name among the loaded assemblies.
		/// </summary>
		static object map (Bridge* bridge, _uno_Interface* pUnoI, String sOid, String sTypeName = "test.XCalc")
		{
			rtl.OUString oid = rtl.OUString.create (sOid);
			return UnoInterfaceProxy.create (bridge, pUnoI, _typelib_InterfaceTypeDescription.create (sTypeName), &oid);
		}

		static _uno_Interface* host ()
		{
			// The dispatcher joins the method name and two arguments, so join ("a", 2) returns
			// "joina2".
			return _uno_Interface.create ((unoI, sMethodName, args) => sMethodName + args[0] + args[1]);
		}

		[Fact]
		public void StartAndMap ()
		{
			Bridge* bridge = Bridge.create ();
			_uno_Interface* pUnoI = host ();
			object proxy = map (bridge, pUnoI, "map;1");
			// Expected counts are 1 from create plus 1 from the proxy plus 1 from its interface
			// info, which makes 3; the interface has its maker's reference plus the info's, which
			// makes 2.
			Assert.Equal (3, bridge->m_nRefCount);
			Assert.Equal (2, pUnoI->m_nRefCount);
			Assert.Same (proxy, CliEnvHolder.g_cli_env.getRegisteredInterface ("map;1"));
		}

		[Fact]
		public void ObjectMethods ()
		{
			Bridge* bridge = Bridge.create ();
			object proxy = map (bridge, host (), "obj;1");
			Assert.Equal ("Uno object proxy. OID: obj;1", proxy.ToString ());
			Assert.Equal ("obj;1".GetHashCode (), proxy.GetHashCode ());
			// Two distinct proxies with the same OID are expected to be equal.
			Assert.True (proxy.Equals (map (bridge, host (), "obj;1")));
			Assert.False (proxy.Equals (map (bridge, host (), "obj;2")));
			Assert.False (proxy.Equals (new object ()));
			Assert.Equal (typeof (object), typeof (object).GetMethod ("GetType").Invoke (proxy, null));
		}

		[Fact]
		public void Casting ()
		{
			Bridge* bridge = Bridge.create ();
			object proxy = map (bridge, host (), "cast;1");
			Assert.True (proxy is unoidl.test.XCalc);
			Assert.True (proxy is unoidl.test.XBase);
			Assert.False (proxy is IComparable);
			// No loaded assembly has this type, so the cast must fail.
			Assert.False (map (bridge, host (), "cast;2", "test.XMissing") is unoidl.test.XBase);
		}

		[Fact]
		public void Calling ()
		{
			Assert.Equal ("joina2", ((unoidl.test.XCalc)map (Bridge.create (), host (), "call;1")).join ("a", 2));
		}

		[Fact]
		public void Releasing ()
		{
			Bridge* bridge = Bridge.create ();
			_uno_Interface* pUnoI = host ();
			RealProxy proxy = RemotingServices.GetRealProxy (map (bridge, pUnoI, "free;1"));
			((IDisposable)proxy).Dispose ();
			Assert.Null (CliEnvHolder.g_cli_env.getRegisteredInterface ("free;1"));
			// Disposing the proxy releases one of the three bridge references.
			Assert.Equal (2, bridge->m_nRefCount);
			UnoInterfaceInfo info = new UnoInterfaceInfo (bridge, pUnoI, _typelib_InterfaceTypeDescription.create ("test.XCalc"));
			info.Dispose ();
			Assert.Equal (2, bridge->m_nRefCount);
			Assert.Equal (2, pUnoI->m_nRefCount);
			// Keeps the proxy reachable, so its finalizer cannot change the counts before the
			// asserts run.
			GC.KeepAlive (proxy);
		}
	}
}
