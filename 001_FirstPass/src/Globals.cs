using System.Collections.Generic;
using UnityEngine;
using MongoDB.Bson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;

namespace Ixnonex.NinjaWarrior
{
	/// <summary>
	/// Game state shared by all scripts: the logged-in player, the reference data the NW* reply
	/// handlers store, the current theme, level and mode, the in-game timers and the settings.
	/// </summary>
	public static class Globals
	{
		public const string BUCKET_PROFILEPICS = "profilepics";
		public const string BUCKET_REPLAYS = "replays";

		public static string ClientVersion = "1.0.0";
		public static string AmazonUserID;
		public static string S3DownloadURL;
		public static bool IgnoreCache;

		public static WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
		public static float gravity = 9.81f;
		public static string menuClickSound = "MenuClick";
		public static string happy = "Happy";
		public static bool gameMusic = true;
		public static bool soundEffect = true;
		public static Language language = new Language();
		public static bool languageLoaded;

		public static NWPlayer Player;
		public static SwissTime ServerTime = new SwissTime();
		public static NWPlayerProfileData cachedPlayer;
		public static NWRandomOpponent multiplayerOpponent;
		public static NWIgnoreOpponentDataList ignoreOpponentList = new NWIgnoreOpponentDataList();
		public static NWFriendDataList friendSearch = new NWFriendDataList();
		public static List<ObjectId> levelUpItemIDsToAdd = new List<ObjectId>();
		public static ReplayManager ghostReplay;
		public static bool isRetaliation;
		public static bool skipProfile;
		public static int tutorialCount = 9;

		// Reference data stored by the NWGet* reply handlers.
		public static Dictionary<string, bool> RefHashData = new Dictionary<string, bool>();
		public static NWGlobalsData MongoGlobals;
		public static NWRefThemeDataList ThemeRefs;
		public static NWPlayerLevelDataList PlayerLevelRefs;
		public static NWRefAllPurchasableItems PurchasableItemRefs;
		public static NWRefSpecialCompData SpecialCompRef;
		public static NWSpecialCompData SpecialCompData;
		public static NWBannerData BannerData;
		public static bool DisplayBanner;

		public static Mode mode;
		public static int currentThemeIndex;
		public static int currentLevel;
		public static Mode lastMode;
		public static int lastThemeIndex;
		public static int lastLevel;
		public static float stageBestTime;

		public static bool bootStart = true;
		public static bool bootIntoLevel;
		public static bool standardLoadFlow = true;
		public static bool canReceiveMobileMessage;
		public static string currentlyLoadedLevelName;
		public static Transform ActiveUIBase;

		public static Timer PlayerTimer;
		public static Timer CourseTimer;
		public static Timer OpponentTimer;

		public static List<NWRefThemeData> GetSinglePlayerThemeRefs()
		{
			return ThemeRefs == null ? null : ThemeRefs.data;
		}

		public static List<NWRefThemeData> GetSpecialCompThemeRefs()
		{
			return ThemeRefs == null ? null : ThemeRefs.specialCompThemes;
		}

		// The special competition has its own themes; every other mode plays the single-player ones.
		public static List<NWRefThemeData> GetCurrentThemeRefs()
		{
			return mode == Mode.SpecialCompetition ? GetSpecialCompThemeRefs() : GetSinglePlayerThemeRefs();
		}

		public static List<NWRefThemeData> GetPreviousThemeRefs()
		{
			return lastMode == Mode.SpecialCompetition ? GetSpecialCompThemeRefs() : GetSinglePlayerThemeRefs();
		}

		public static NWRefLevelData GetCurrentLevel()
		{
			return GetCurrentThemeRefs()[currentThemeIndex].levels[currentLevel];
		}

		// Index of the level within its theme, -1 when no theme of the current mode has it.
		public static int GetLevelIndex(ObjectId levelID)
		{
			foreach (NWRefThemeData theme in GetCurrentThemeRefs())
			{
				int index = theme.levels.FindIndex(level => level.levelID == levelID);
				if (index >= 0)
					return index;
			}
			return -1;
		}

		// Theme and level that StateManager.SetToNextLevel would move to, without moving.
		public static Pair<int, int> GetNextLevel()
		{
			List<NWRefThemeData> themes = GetCurrentThemeRefs();
			int theme = currentThemeIndex;
			int level = currentLevel + 1;
			if (level >= themes[theme].levels.Count)
			{
				level = 0;
				theme = Mathf.Min(theme + 1, themes.Count - 1);
			}
			return new Pair<int, int>(theme, level);
		}

		public static bool isSpecialCompActive(int themeIndex)
		{
			return themeIndex < GetSpecialCompThemeRefs().Count;
		}

		// The price shown on the random opponent button (lbl_150).
		public static int GetRandomOpponentCost()
		{
			return 150;
		}

		public static string TicksToTimeString(long ticks)
		{
			return Timer.GetStringFromTicks(ticks);
		}

		// Invite codes are shown in capitals and accepted in any case.
		public static string Encode(string inviteID)
		{
			return inviteID.ToUpperInvariant();
		}

		public static string Decode(string inviteCode)
		{
			return inviteCode.Trim().ToLowerInvariant();
		}
	}
}
