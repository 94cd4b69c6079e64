/*
 * Static debug helpers. Assert runs only in editor builds, and on a false condition it passes the
 * message to LogWarning and then pauses play.
 */
using UnityEngine;
using System.Diagnostics;

public class IxnonexDebug {

	public IxnonexDebug() {
	}

	/// <summary>
	/// Without UNITY_EDITOR defined, calls to Assert are removed along with the evaluation of their
	/// arguments.
	/// </summary>
	[Conditional("UNITY_EDITOR")]
	public static void Assert(bool comparison, string message) {
		if (!comparison) {
			LogWarning(message);
			UnityEngine.Debug.Break();
		}
	}

	public static void TimeStamp(string msg) 
	{
	}

	public static void CloseLog() {
	}

	public static void ThreadedLog( string message) {
	}

	public static void ThreadedWarning( string message) {
	}
	
	public static void ThreadedError( string message) {
	}

	public static void Log( string message) {
	}

	public static void LogWarning( string message) {
	}

	public static void LogError( string message) {
	}

	public static void LogUI( string message) {
	}
}
