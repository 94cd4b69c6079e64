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

	// The plainest straight course, run along +z from the spawn at z 0 on one floor: the swipe tutorial's stops (jump, vault,
	// slide, drop, climb), then coins, a chest, one obstacle of each kind the locomotion states handle, a hazard, the finish.
	static void Course()
	{
		new GameObject("StateManager").AddComponent<StateManagerUnity>();
		GameObject art = new GameObject("Art");
		for (int i = 1; i <= 5; i++) Child(art, "Lane_" + i);
		new GameObject("Camera").AddComponent<Camera>();
		GameObject challengeCamera = new GameObject("ChallengeCamera");
		challengeCamera.AddComponent<Camera>();
		challengeCamera.AddComponent<AudioListener>();
		GameObject view = Child(Child(challengeCamera, "Control"), "Camera");
		view.AddComponent<Camera>();
		view.AddComponent<Occlusion2DRuntime>();
		new GameObject("UITutorialCamera").AddComponent<Camera>();

		GameObject player = EngineHost.Prefab("Player");
		player.AddComponent<CharacterController>().center = new Vector3(0, 1, 0);
		player.AddComponent<Rigidbody>();
		player.AddComponent<TouchInput>();
		player.AddComponent<PlayerLocomotion>();
		GameObject ghost = EngineHost.Prefab("Ghost");
		ghost.AddComponent<GhostLocomotion>();
		GameObject spawn = new GameObject("Spawn");
		PlayerSpawner spawner = Child(spawn, "PlayerSpawner").AddComponent<PlayerSpawner>();
		Serialized(spawner, "playerPrefab", player);
		Serialized(spawner, "ghostPrefab", ghost);
		Serialized(spawner, "ghostManager", new GameObject("GhostManager").AddComponent<GhostManager>());

		Box("Floor", "Untagged", new Vector3(0, -0.5f, 240), new Vector3(10, 1, 520), false);
		GameObject course = new GameObject("Course");
		float[] stops = { 20, 170, 220, 270, 320 };
		string[] names = { "Jump", "Vault", "Slide", "Drop", "Climb" };
		for (int i = 0; i < stops.Length; i++)
			Box("Tutorial_" + names[i], "TriggerTutorial", new Vector3(0, 1, stops[i]), new Vector3(4, 2, 8), true).transform.parent = course.transform;
		Obstacle<GameDataVault>(course, "GameplayVault", 175);
		Box("Crouch", "GameplayCrouch", new Vector3(0, 1, 225), new Vector3(4, 2, 8), true).transform.parent = course.transform;
		GameObject hazard = Box("Hazard", "TriggerRagdoll", new Vector3(0, 1, 370), new Vector3(4, 2, 4), true);
		hazard.transform.parent = course.transform;
		hazard.AddComponent<GameDataRespawn>().respawnPosition = new Vector3(0, 0, 375);

		GameObject loot = new GameObject("Loot");
		GameObject coins = Child(loot, "Coins");
		for (int i = 0; i < 5; i++) Box("Coin_" + i, "TriggerCoin", new Vector3(0, 1, 400 + 4 * i), new Vector3(1, 2, 2), true).transform.parent = coins.transform;
		GameObject chest = Child(Child(loot, "Boxes"), "Chest");
		chest.transform.position = new Vector3(0, 0, 430);
		GameObject lid = Box("Chest_Trigger", "TriggerLoot", new Vector3(0, 1, 430), new Vector3(1, 2, 2), true);
		lid.transform.parent = chest.transform;
		lid.AddComponent<Loot>().lootTableName = "chest";
		Box("Finish", "TriggerFinish", new Vector3(0, 0, 460), new Vector3(10, 4, 4), true);
	}

	// a box collider of that tag at that place (world centre and size), solid or a trigger
	static GameObject Box(string name, string tag, Vector3 center, Vector3 size, bool trigger)
	{
		GameObject go = new GameObject(name) { tag = tag };
		go.transform.position = center;
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.size = size;
		box.isTrigger = trigger;
		return go;
	}

	static void Obstacle<T>(GameObject course, string tag, float z) where T : Component
	{
		GameObject go = Box(typeof(T).Name.Substring("GameData".Length), tag, new Vector3(0, 1, z), new Vector3(4, 2, 8), true);
		go.transform.parent = course.transform;
		go.AddComponent<T>();
	}

	// a field that the scene sets as the editor saved it (private ones marked SerializeField included)
	static void Serialized(Object target, string field, object value)
	{
		target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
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
