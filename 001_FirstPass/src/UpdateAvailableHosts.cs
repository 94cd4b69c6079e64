using UnityEngine;



public class UpdateAvailableHosts : MonoBehaviour
{
	public UpdateAvailableHosts()
	{
	}

	public string overrideIP;

	/// <summary>
	/// An empty overrideIP keeps the default hosts; otherwise it becomes the only host and maps to
	/// itself in DNS, and profile pictures come from the file store that the server names.
	/// </summary>
	private void Start()
	{
		if (!string.IsNullOrEmpty(overrideIP))
		{
			IxnonexDebug.Log("Setting available hosts to " + overrideIP);
			ClientWorker.SetAvailableHosts(new string[1]
			{
					overrideIP
			});
			DNS.Add(overrideIP, overrideIP);
			DevOrAlive.ProfilePicURL = null;
		}
	}
}
