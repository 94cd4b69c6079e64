// Stand-in for the Photon client's ExitGames.Client.Photon.Hashtable (only named by a using alias).
namespace ExitGames.Client.Photon
{
	public class Hashtable : System.Collections.Generic.Dictionary<object, object> { }
}
