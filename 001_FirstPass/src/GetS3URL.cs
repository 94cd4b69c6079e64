using System.Collections;
using UnityEngine;
using Ixnonex.NinjaWarrior;

/// <summary>
/// Reads and writes objects of the file store (S3 in the game) at
/// Globals.S3DownloadURL/bucket/key: a write POSTs the bytes there, a read GETs them. The first
/// call creates the object that runs the transfers, kept across scene loads, so the callbacks come
/// on the main thread.
/// </summary>
public class GetS3URL : MonoBehaviour
{
	public delegate void ReadDelegate(byte[] bytes, object context);

	// Set when a write has ended, whether it succeeded or not, or when the profile lookup before
	// it fails; the waiting caller clears it.
	public static bool isDone = false;

	private static GetS3URL instance;

	private static GetS3URL Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("GetS3URL");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<GetS3URL>();
			}
			return instance;
		}
	}

	private static string URL(string bucket, string key)
	{
		return Globals.S3DownloadURL + "/" + bucket + "/" + key;
	}

	public static void CreateWrite(string bucket, string key, byte[] data)
	{
		Instance.StartCoroutine(Instance.Write(URL(bucket, key), data));
	}

	/// <summary>
	/// onRead gets the bytes, or null when the object cannot be read, and the context passed here.
	/// </summary>
	public static void CreateRead(string bucket, string key, ReadDelegate onRead, object context)
	{
		Instance.StartCoroutine(Instance.Read(URL(bucket, key), onRead, context));
	}

	private IEnumerator Write(string url, byte[] data)
	{
		WWW www = new WWW(url, data);
		yield return www;
		isDone = true;
	}

	private IEnumerator Read(string url, ReadDelegate onRead, object context)
	{
		WWW www = new WWW(url);
		yield return www;
		onRead(string.IsNullOrEmpty(www.error) ? www.bytes : null, context);
	}
}
