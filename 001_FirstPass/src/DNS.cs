using System.Collections.Generic;

/// <summary>
/// Maps a host name to the address ClientWorker connects to. A name that was never added maps to
/// null, which ClientWorker.StartClient treats as a refused server.
/// </summary>
public static class DNS
{
	private static readonly object lockTable = new object();
	private static Dictionary<string, string> table = new Dictionary<string, string>();

	public static void Add(string hostName, string address)
	{
		lock(lockTable)
		{
			table[hostName] = address;
		}
	}

	public static string Get(string hostName)
	{
		lock(lockTable)
		{
			string address;
			table.TryGetValue(hostName, out address);
			return address;
		}
	}
}
