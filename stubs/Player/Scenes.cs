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
				{
					bool obstacles = l >= 3 && !themes[t].levels[l].midoriyama;
					EngineHost.RegisterScene(2 + 10 * t + l, themes[t].levels[l].name, () => Course(obstacles));
				}
	}

	// The plainest straight course, run along +z from the spawn at z 0 on one floor: the swipe tutorial's stops (jump, vault,
	// slide, drop, climb), a vault, a crouch area, a hazard, the level's coins and chests; from the fourth stage on (where the course tips begin), Midoriyama's loot runs aside,
	// one obstacle of each further kind the locomotion states handle; then the finish.
	static void Course(bool obstacles)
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
		GameDataRespawn respawn = hazard.AddComponent<GameDataRespawn>();
		respawn.respawnPosition = new Vector3(0, 0, 375);
		// before the course tips: a respawn here starts them from the first (the value a tipped stage's respawns carry)
		respawn.tutorialAreaCount = 0;

		// the level's coin spots and chests, as many as its data gives
		GameObject loot = new GameObject("Loot");
		GameObject coins = Child(loot, "Coins"), boxes = Child(loot, "Boxes");
		NWRefLevelData level = Globals.GetCurrentLevel();
		for (int i = 0; i < level.totalCoinPickups; i++) Box("Coin_" + i, "TriggerCoin", new Vector3(0, 1, 400 + 2 * i), new Vector3(1, 2, 2), true).transform.parent = coins.transform;
		for (int i = 0; i < level.totalLootBoxes; i++)
		{
			GameObject chest = Child(boxes, "Chest");
			chest.transform.position = new Vector3(0, 0, 441 + 6 * i);
			GameObject lid = Box("Chest_Trigger", "TriggerLoot", new Vector3(0, 1, 441 + 6 * i), new Vector3(1, 2, 6), true);
			lid.transform.parent = chest.transform;
			lid.AddComponent<Loot>().lootTableName = "chest";
		}
		Box("Finish", "TriggerFinish", new Vector3(0, 0, obstacles ? Obstacles(course) : 460), new Vector3(10, 4, obstacles ? 20 : 4), true);
	}

	// Each obstacle's object stands where its state reads it (a wall's or ledge's top, a rope's or bar's pivot, facing +z) with its
	// box reaching down and back from there; the z after the last one is returned.
	static float Obstacles(GameObject course)
	{
		Box("ObstacleFloor", "Untagged", new Vector3(0, -0.5f, 1875), new Vector3(10, 1, 2850), false);
		// a wall 6 high: climbed by itself to a step, one up swipe to the top
		Pivot<GameDataWallClimb>(course, "GameplayWallClimb", new Vector3(0, 6, 600), new Vector3(0, -3, -5), new Vector3(4, 6, 10));
		// a pad in the floor that bounces to its low target
		GameObject pad = Pivot<GameDataTrampoline>(course, "GameplayTrampoline", new Vector3(0, 0, 800), new Vector3(0, -0.245f, 0), new Vector3(4, 0.5f, 12));
		pad.GetComponent<BoxCollider>().isTrigger = false;
		pad.GetComponent<GameDataTrampoline>().lowTarget = pad.GetComponent<GameDataTrampoline>().highTarget = new Vector3(0, 2, 900);
		// a surf stretch entered running: an up swipe jumps off
		Pivot<Transform>(course, "TriggerSurf", new Vector3(0, 1, 1010), Vector3.zero, new Vector3(4, 2, 40));
		// a ledge 5 high, grabbed by a jump (up swipe) in its reach, pulled up by an up swipe
		Pivot<GameDataLedgeGrab>(course, "GameplayLedgeGrab", new Vector3(0, 5, 1300), new Vector3(0, -2.5f, -50), new Vector3(4, 5, 100));
		// a bar 4.5 high, caught by a jump (up swipe) into its reach, left by a right swipe
		Pivot<Transform>(course, "GameplayBarSwing", new Vector3(0, 4.5f, 1600), new Vector3(0, 1.5f, -5), new Vector3(4, 12, 10));
		// a rope hung at 8, caught running: a tap lets the swing die to a climb, up swipes climb, a right swipe swings again, a right swipe lets go;
		// 4 long, so that the climb's lowest hold (3.5 below its end) keeps the player above the floor and in its reach
		GameObject rope = new GameObject("RopeSwing") { tag = "GameplayRopeSwing" };
		rope.transform.parent = course.transform;
		rope.transform.position = new Vector3(0, 8, 1800);
		rope.AddComponent<CapsuleCollider>().height = 4;
		BoxCollider reach = rope.AddComponent<BoxCollider>();
		reach.center = new Vector3(0, -4, -5);
		reach.size = new Vector3(4, 8, 10);
		reach.isTrigger = true;
		rope.AddComponent<GameDataRopeSwing>();
		rope.AddComponent<GameDataRopeClimb>().autoLedgeGrab = false;
		// a wall facing back down the run, reached by a jump (up swipe) before it: the player plants on it, an up swipe jumps
		// back off it, a right swipe turns to run on
		Pivot<GameDataWallJump>(course, "GameplayWalljump", new Vector3(0, 14, 2100), new Vector3(0, -7, 25), new Vector3(4, 14, 50)).transform.eulerAngles = new Vector3(0, 180, 0);
		// a second bar, as the one before
		Pivot<Transform>(course, "GameplayBarSwing", new Vector3(0, 4.5f, 2250), new Vector3(0, 1.5f, -5), new Vector3(4, 12, 10));
		// a rope 40 long hung along the run at 4.4, reached by a jump (up swipe): the player slides down it to its end
		GameObject slide = new GameObject("RopeSlide") { tag = "GameplayRopeSlide" };
		slide.transform.parent = course.transform;
		slide.transform.position = new Vector3(0, 4.3f, 2650);
		CapsuleCollider line = slide.AddComponent<CapsuleCollider>();
		line.height = 40;
		line.radius = 1;
		line.direction = 2;
		line.center = new Vector3(0, 0, 20);
		slide.AddComponent<GameDataRopeSlide>();
		// a beam 20 long in the floor (a lip before its start), run onto: its balance is kept with right and left swipes along the path of its nodes
		GameObject beam = Pivot<GameDataBalanceLog>(course, "GameplayBalanceLog", new Vector3(0, 0.01f, 2900), new Vector3(0, -0.21f, 7), new Vector3(4, 0.41f, 26));
		beam.GetComponent<BoxCollider>().isTrigger = false;
		beam.GetComponent<GameDataBalanceLog>().balanceSpeedMin = 0.2f;
		beam.GetComponent<GameDataBalanceLog>().playerSpeedMod = 2;
		beam.AddComponent<UniSplineComponent>();
		Child(beam, "Node_0").transform.localPosition = Vector3.zero;
		Child(beam, "Node_1").transform.localPosition = new Vector3(0, 0, 20);
		// the course tips' areas, each where its swipe meets the obstacle it tells of: the rope's run-up, the second bar's hold, the jump to the rope slide, the beam
		foreach (float z in new float[] { 1780, 2244, 2600, 2870 })
			Box("Tip", "TriggerTutorial", new Vector3(0, 1, z + 6), new Vector3(4, 2, 12), true).transform.parent = course.transform;
		return 3100;
	}

	static GameObject Pivot<T>(GameObject course, string tag, Vector3 pivot, Vector3 center, Vector3 size) where T : Component
	{
		GameObject go = Box(tag.Substring(tag.StartsWith("Trigger") ? 7 : 8), tag, pivot, size, true);
		go.GetComponent<BoxCollider>().center = center;
		go.transform.parent = course.transform;
		if (typeof(T) != typeof(Transform)) go.AddComponent<T>();
		return go;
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
