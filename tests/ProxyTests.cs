// Tests of the bridge's jobs, through Bridge.create and UnoInterfaceProxy.create as the host joins them.
using System;
using cli_uno;
using Xunit;

namespace unoidl.test
{
	public interface XBase
	{
		int twice (int a);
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
		static object map (Bridge* bridge, _uno_Interface* pUnoI, String sOid)
		{
			rtl.OUString oid = rtl.OUString.create (sOid);
			return UnoInterfaceProxy.create (bridge, pUnoI, _typelib_InterfaceTypeDescription.create ("test.XCalc"), &oid);
		}

		[Fact]
		public void StartAndMap ()
		{
			Bridge* bridge = Bridge.create ();
			_uno_Interface* pUnoI = _uno_Interface.create ((unoI, sMethodName, args) => null);
			object proxy = map (bridge, pUnoI, "map;1");
			Assert.Same (proxy, CliEnvHolder.g_cli_env.getRegisteredInterface ("map;1"));
			Assert.Equal (3, bridge->m_nRefCount);
			Assert.Equal (2, pUnoI->m_nRefCount);
		}
	}
}
