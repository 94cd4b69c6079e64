// Stand-in for ClockStone's Audio Toolkit (AudioController, AudioObject): plays nothing.
using UnityEngine;

public class AudioObject : MonoBehaviour { }

public class AudioController : MonoBehaviour
{
	public static AudioObject Play(string audioID) { return null; }

	public static AudioObject PlayMusic(string audioID) { return null; }

	public static bool Stop(string audioID) { return false; }

	public static bool IsPlaying(string audioID) { return false; }

	public static void PauseAll() { }

	public static void UnpauseAll() { }

	public static void EnableMusic(bool b) { }

	public static AudioObject GetCurrentMusic() { return null; }
}
