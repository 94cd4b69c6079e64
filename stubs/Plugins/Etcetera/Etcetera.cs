// Stand-in for Prime31's Etcetera plug-in for Android (EtceteraAndroid, EtceteraAndroidManager, EtceteraAndroidEventListener): alerts, the web view and the e-mail composer print what they were given; the host answers an alert.
using System;
using UnityEngine;

public static class EtceteraAndroid
{
	public static void showAlert(string title, string message, string positiveButton)
	{
		Console.WriteLine("[alert] " + title + ": " + message + " [" + positiveButton + "]");
	}

	public static void showWebView(string url)
	{
		Console.WriteLine("[web view] " + url);
	}

	public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML)
	{
		Console.WriteLine("[e-mail] to: " + toAddress + " subject: " + subject + "\n" + text);
	}

	// Host-facing: the player pressed the alert button with this text.
	public static void AnswerAlert(string button)
	{
		Action<string> e = EtceteraAndroidManager.alertButtonClickedEvent;
		if (e != null) e(button);
	}
}

public class EtceteraAndroidManager : MonoBehaviour
{
	public static Action<string> alertButtonClickedEvent;
	public static Action alertCancelledEvent;
}

public class EtceteraAndroidEventListener : MonoBehaviour { }
