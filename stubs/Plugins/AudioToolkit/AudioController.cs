// Stand-in for ClockStone's Audio Toolkit (AudioController, AudioObject): plays nothing; it keeps which music plays (an object kept across scenes) and whether music is enabled, and writes the music it starts or stops to the engine's log.
using UnityEngine;

public class AudioObject : MonoBehaviour
{
	public string audioID;
}

public class AudioController : MonoBehaviour
{
	static bool musicEnabled = true;
	static AudioObject music;

	public static AudioObject Play(string audioID) { return null; }

	// Replaces the current music; nothing plays while music is disabled.
	public static AudioObject PlayMusic(string audioID)
	{
		if (!musicEnabled)
		{
			Debug.Log("AudioController: music disabled, " + audioID + " not played");
			return null;
		}
		if (music != null) Destroy(music.gameObject);
		GameObject go = new GameObject("AudioObject " + audioID);
		DontDestroyOnLoad(go);
		music = go.AddComponent<AudioObject>();
		music.audioID = audioID;
		Debug.Log("AudioController: music " + audioID);
		return music;
	}

	public static bool Stop(string audioID)
	{
		if (music == null || music.audioID != audioID) return false;
		Destroy(music.gameObject);
		return true;
	}

	public static bool IsPlaying(string audioID) { return music != null && music.audioID == audioID; }

	public static void PauseAll() { }

	public static void UnpauseAll() { }

	public static void EnableMusic(bool b)
	{
		musicEnabled = b;
		Debug.Log("AudioController: music " + (b ? "enabled" : "disabled"));
		if (!b && music != null) Destroy(music.gameObject);
	}

	public static AudioObject GetCurrentMusic() { return music; }
}
