// Example: does the host's part, maps a host interface and calls it through the proxy.
// Usage: example.exe OID A B
using System;
using System.Runtime.Remoting;
using cli_uno;

namespace unoidl.org.example
{
	public interface XAdder
	{
		int add (int a, int b);
	}

	public interface XUnused
	{
	}
}

class Program
{
	static unsafe void Main (String[] args)
	{
		Bridge* bridge = Bridge.create ();
		// The host interface adds the two arguments of each call.
		_uno_Interface* pUnoI = _uno_Interface.create ((unoI, sMethodName, arguments) => (int)arguments[0] + (int)arguments[1]);
		rtl.OUString oid = rtl.OUString.create (args[0]);
		object proxy = UnoInterfaceProxy.create (bridge, pUnoI, _typelib_InterfaceTypeDescription.create ("org.example.XAdder"), &oid);
		Console.WriteLine (proxy.ToString ());
		Console.WriteLine (((unoidl.org.example.XAdder)proxy).add (int.Parse (args[1]), int.Parse (args[2])));
		Console.WriteLine (proxy is unoidl.org.example.XUnused);
		((IDisposable)RemotingServices.GetRealProxy (proxy)).Dispose ();
		Module1.bew (bridge);
	}
}
