// Stand-in for the game's Android GCM plug-in (Java class com.CalroVan.NinjaWarrior.GCMDataStorage, called through AndroidJavaClass): the device registers at once; its registration id is made once and kept on the device; no push message arrives.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace com.CalroVan.NinjaWarrior
{
	public static class GCMDataStorage
	{
		static readonly Queue<string> messages = new Queue<string>();

		public static bool IsDeviceRegistered() { return true; }

		public static string GetRegisteredID()
		{
			string file = Path.Combine(Application.persistentDataPath, "gcm_registration_id");
			if (!File.Exists(file)) File.WriteAllText(file, "APA91b" + Guid.NewGuid().ToString("N"));
			return File.ReadAllText(file);
		}

		public static bool HasMessages() { return messages.Count > 0; }

		public static string GetNextMessage() { return messages.Dequeue(); }
	}
}
