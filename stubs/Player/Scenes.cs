// Stand-in for the game's Unity scenes: builders that make only the objects each scene's code finds by name or type.
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using Ixnonex.NinjaWarrior;
using NinjaWarriorClassLib;
using UnityEngine;

public static class Scenes
{
	// Registers the boot scene (0), the main menu (1) and, once the theme refs are known, the courses; server is the game server's host,
	// login the device to log in as (AnyUserLogin's deviceId as set in the scene) or null.
	public static void Register(string server, string login)
	{
		PointBark(server);
		EngineHost.RegisterScene(0, "NinjaWarrior_Boot", () =>
		{
			new GameObject("AnyUserLogin").AddComponent<AnyUserLogin>().deviceId = login;
			new GameObject("StateManager").AddComponent<StateManagerUnity>();
			new GameObject("UpdateAvailableHosts").AddComponent<UpdateAvailableHosts>().overrideIP = server;
			new GameObject("SystemDialogManager").AddComponent<SystemDialogManager>();
			Object.Instantiate(Resources.Load("UI/NW_LOADING_UI")).name = "NW_LOADING_UI";
		});
		EngineHost.RegisterScene(1, "ninjawarrior_mainmenu", () =>
		{
			RegisterCourses();
			new GameObject("StateManager").AddComponent<StateManagerUnity>();
			GameObject stage = new GameObject("AvatarStage");
			Child(stage, "StageCollider").AddComponent<BoxCollider>();
			GameObject platform = Child(stage, "NW_Avatar_Platform");
			foreach (string cam in new[] { "MirrorCamera", "MirrorOpponentCamera" })
			{
				GameObject mirror = Child(stage, cam);
				mirror.AddComponent<Camera>();
				mirror.AddComponent<UICamera>();
				mirror.AddComponent<UIViewport>();
			}
			AvatarStageController controller = stage.AddComponent<AvatarStageController>();
			controller.stagePlatform = platform;
			controller.stageLight = Child(stage, "StageLight").AddComponent<Light>();
			controller.stageCamera = Child(stage, "StageCamera").AddComponent<Camera>();
			// the toast that AchievementManager shows when an achievement is unlocked
			GameObject popup = new GameObject("AchievementPopup"), parent = Child(popup, "achievementParent");
			Child(parent, "lbl_achievement_desc").AddComponent<UILabel>();
			foreach (string badge in new[] { "spr_badge_bronze", "spr_badge_silver", "spr_badge_gold" })
				Child(parent, badge).AddComponent<UISprite>();
			popup.AddComponent<AchievementPopup>();
		});
	}

	// A course scene for each level of the theme refs, at the index that BaseState.SwitchLevel computes and the name that SceneManager loads.
	static bool courses;
	static void RegisterCourses()
	{
		if (courses || Globals.ThemeRefs == null) return;
		courses = true;
		foreach (var themes in new[] { Globals.GetSinglePlayerThemeRefs(), Globals.GetSpecialCompThemeRefs() })
			for (int t = 0; themes != null && t < themes.Count; t++)
				for (int l = 0; l < themes[t].levels.Count; l++)
					EngineHost.RegisterScene(2 + 10 * t + l, themes[t].levels[l].name, Course);
	}

	static void Course()
	{
		new GameObject("StateManager").AddComponent<StateManagerUnity>();
		GameObject art = new GameObject("Art");
		for (int i = 1; i <= 5; i++) Child(art, "Lane_" + i);
		new GameObject("Camera").AddComponent<Camera>();
		GameObject challengeCamera = new GameObject("ChallengeCamera");
		challengeCamera.AddComponent<Camera>();
		challengeCamera.AddComponent<AudioListener>();
	}

	// Bark's event host (an outside server) is the stand-in server's on the same host (port 3152), and Bark encrypts with that host's key.
	static void PointBark(string server)
	{
		RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
		rsa.FromXmlString(GameServer.EventKey.Public);
		typeof(Bark).GetField("rsaCryptoServiceProvider", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, rsa);
		typeof(Bark).GetField("externalServer", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "http://" + server + ":3152/event.aspx?");
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}
}
