using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the live ClientConnections and updates them once a frame, so their replies fire on the
/// main thread; a connection is dropped once it is done. The first Add creates the object that
/// runs it, kept across scene loads.
/// </summary>
public class SocketManager : MonoBehaviour
{
	public static bool ApplicationExited = false;

	private static SocketManager instance;
	private List<ClientConnection> connections = new List<ClientConnection>();

	public static void Add(ClientConnection conn)
	{
		if(instance == null)
		{
			GameObject go = new GameObject("SocketManager");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<SocketManager>();
		}
		instance.connections.Add(conn);
	}

	void Update()
	{
		// A reply handler may open a new connection; it is appended and updated in this loop too.
		for(int i = 0; i < connections.Count; i++)
		{
			connections[i].Update();
		}
		connections.RemoveAll(conn => conn.IsDone());
	}

	void OnApplicationQuit()
	{
		ApplicationExited = true;
		ClientConnection.OnApplicationQuit();
	}
}
