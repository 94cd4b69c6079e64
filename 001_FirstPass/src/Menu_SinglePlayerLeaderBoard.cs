/*
 * Shows a paged single-player leaderboard, one stage at a time, grouped into theme tabs. Enter
 * sets the theme, stage and filter, then builds the tabs. Tab clicks, arrow buttons and swipes all
 * go through ReceiveEvent, which changes the theme or stage index and calls DrawLeaderBoardEntries
 * to reset the tables and restart DrawLeaderBoardEntriesCo. That coroutine fetches entries from
 * the shared LeaderboardManager, or reuses the per-stage caches, and builds one row prefab per
 * entry. Clicking a row's practice button leads to ChallengePlayer, which sets up a multiplayer
 * opponent from the world cache.
 */
using MongoDB.Bson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Ixnonex.NinjaWarrior;

public class Menu_SinglePlayerLeaderBoard : Menu_Base
{
	public enum SingPlayerLBFilter
	{
		Personal,
		World
	}

	private Menu_SinglePlayerLeaderBoard.SingPlayerLBFilter menuFilter;

	private int currentThemeIndex;

	private int currentLevelIndex;

	private GameObject boardParent;

	private UIPanel boardPnl;

	private UIDraggablePanel boardDrgPnl;

	private UITable boardTblPrnt;

	private UITable boardTblMain;

	private UITable boardTblSub;

	private Vector3 origBoardPos;

	private Vector4 origBoardClip;

	private UITable themeTbl;

	private GameObject themeButton;

	private List<GameObject> themeTabs;

	private GameObject nextBtn;

	private GameObject prevBtn;

	private UILabel stageDisplayLbl;

	/// <summary>
	/// Keyed by theme index, then level index. A stage is fetched only once while its key is
	/// present, and Exit clears the cache except when moving to a profile menu.
	/// </summary>
	private Dictionary<int, Dictionary<int, List<NWLeaderboardDisplayData>>> cachedPersonalLeaderBoard;

	private Dictionary<int, Dictionary<int, List<NWLeaderboardDisplayData>>> cachedWorldLeaderBoard;

	private GameObject loadingIcon;

	private UILabel lblNoBestTime;

	private Menu_Base.MenuEventParam onLeftSwipe;

	private Menu_Base.MenuEventParam onRightSwipe;

	/// <summary>
	/// Holds the Globals.mode seen on the last Enter with parameters, so that Enter("back") can
	/// restore it.
	/// </summary>
	private Mode lastMode;

	/// <summary>
	/// Finds all child widgets by fixed hierarchy paths, so renaming a child in the prefab breaks
	/// this lookup. The board's starting position and clip range are saved here so that ResetTables
	/// can undo any scrolling. All widgets stay hidden until Enter.
	/// </summary>
	public override void Initialize()
	{
		this.themeTbl = base.transform.FindChild("left_theme_box/tbl_theme_tabs").GetComponent<UITable>();
		this.themeButton = (GameObject)Resources.Load("UI/NW_UI_LEADERBOARD_THEME_BUTTON");
		this.themeTabs = new List<GameObject>();
		this.nextBtn = base.transform.FindChild("left_theme_box/NW_UI_LEADERBOARD_RANKING_BOX/next_stage").gameObject;
		this.onRightSwipe = new Menu_Base.MenuEventParam(this.nextBtn.transform, Menu_Base.MenuEvents.PageDown);
		this.prevBtn = base.transform.FindChild("left_theme_box/NW_UI_LEADERBOARD_RANKING_BOX/previous_stage").gameObject;
		this.onLeftSwipe = new Menu_Base.MenuEventParam(this.prevBtn.transform, Menu_Base.MenuEvents.PageUp);
		this.stageDisplayLbl = base.transform.FindChild("left_theme_box/NW_UI_LEADERBOARD_RANKING_BOX/lbl_level").GetComponent<UILabel>();
		this.boardParent = base.transform.FindChild("left_theme_box/NW_UI_LEADERBOARD_RANKING_BOX").gameObject;
		this.boardPnl = this.boardParent.transform.FindChild("pnl_ranking_entries").GetComponent<UIPanel>();
		this.boardDrgPnl = this.boardPnl.GetComponent<UIDraggablePanel>();
		this.boardTblPrnt = this.boardPnl.transform.FindChild("tbl_ranking_entries").GetComponent<UITable>();
		this.boardTblMain = this.boardTblPrnt.transform.FindChild("tbl_ranking_entries_main").GetComponent<UITable>();
		this.boardTblSub = this.boardTblPrnt.transform.FindChild("tbl_ranking_entries_sub").GetComponent<UITable>();
		this.origBoardPos = this.boardPnl.transform.localPosition;
		this.origBoardClip = this.boardPnl.clipRange;
		this.loadingIcon = base.transform.FindChild("left_theme_box/NW_UI_LOADING_ICON").gameObject;
		this.lblNoBestTime = this.boardParent.transform.FindChild("lbl_no_best_time").GetComponent<UILabel>();
		this.cachedWorldLeaderBoard = new Dictionary<int, Dictionary<int, List<NWLeaderboardDisplayData>>>();
		this.cachedPersonalLeaderBoard = new Dictionary<int, Dictionary<int, List<NWLeaderboardDisplayData>>>();
		UIUtils.SetUIWidgetRecursively(base.gameObject, false);
	}

	public override void Enter(string opParams)
	{
		UIUtils.SetUIWidgetRecursively(base.gameObject, true);
		// With no parameters the menu starts at the first theme and stage, with the World filter.
		if (string.IsNullOrEmpty(opParams))
		{
			this.currentThemeIndex = 0;
			this.currentLevelIndex = 0;
			this.menuFilter = Menu_SinglePlayerLeaderBoard.SingPlayerLBFilter.World;
		}
		else
		{
			// "back" restores the mode stored on the previous Enter before the current mode is
			// recorded again.
			if (opParams == "back")
			{
				Globals.mode = this.lastMode;
			}
			this.lastMode = Globals.mode;
			// Expected format is "theme|level", with an optional third part that selects World.
			// int.TryParse writes 0 when it fails, so a bad number shows index 0.
			string[] array = opParams.Split(new char[]
			{
				'|'
			});
			if (array.Length >= 2)
			{
				int.TryParse(array[0], out this.currentThemeIndex);
				int.TryParse(array[1], out this.currentLevelIndex);
				if (array.Length == 3)
				{
					this.menuFilter = Menu_SinglePlayerLeaderBoard.SingPlayerLBFilter.World;
				}
			}
		}
		base.StartCoroutine(this.DrawTabsAndEntriesCo());
		this.isShowing = true;
		Menu_Leaderboards.touchInput.enabled = true;
		Bark.Event(new string[]
		{
			"PLAYER",
			"LEADERBOARD",
			"ENTER",
			Globals.mode.ToString(),
			System.DateTime.UtcNow.ToString()
		});
	}

	public override void Update()
	{
		// Only drags of at least 40 units count. Clearing the input before dispatching makes one
		// swipe move exactly one page.
		if (this.isShowing && Menu_Leaderboards.touchInput.Distance() >= 40f)
		{
			if (Menu_Leaderboards.touchInput.swipeCurrent == TouchInput.Swipes.Left)
			{
				Menu_Leaderboards.touchInput.Clear();
				this.ReceiveEvent(this.onLeftSwipe);
			}
			else if (Menu_Leaderboards.touchInput.swipeCurrent == TouchInput.Swipes.Right)
			{
				Menu_Leaderboards.touchInput.Clear();
				this.ReceiveEvent(this.onRightSwipe);
			}
		}
	}

	public override void Exit()
	{
		this.isShowing = false;
		Menu_Leaderboards.touchInput.enabled = false;
		base.StopAllCoroutines();
		if (MenuManager.Instance.GetCurrentMenuEnum() != MenusToDisplay.PlayerProfile && MenuManager.Instance.GetCurrentMenuEnum() != MenusToDisplay.DojoProfile)
		{
			this.cachedWorldLeaderBoard.Clear();
			this.cachedPersonalLeaderBoard.Clear();
		}
		Bark.Event(new string[]
		{
			"PLAYER",
			"LEADERBOARD",
			"EXIT",
			Globals.mode.ToString(),
			System.DateTime.UtcNow.ToString()
		});
		UIUtils.SetUIWidgetRecursively(base.gameObject, false);
	}

	public override void ReceiveEvent(Menu_Base.MenuEventParam param)
	{
		// The message is the account ID string that DrawLeaderBoardEntriesCo set on the practice
		// button.
		if (param.eventType == Menu_Base.MenuEvents.ButtonClicked)
		{
			this.ChallengePlayer(ObjectId.Parse(param.eventMessage));
		}
		else if (param.eventType == Menu_Base.MenuEvents.FilterSet)
		{
			// Only theme tabs carry a theme index in their message; they also reset to the first
			// stage. Any other FilterSet sender just redraws.
			if (param.sender.name.Contains("NW_UI_LEADERBOARD_THEME_BUTTON"))
			{
				this.currentLevelIndex = 0;
				int.TryParse(param.eventMessage, out this.currentThemeIndex);
			}
			this.DrawLeaderBoardEntries();
		}
		else if (param.eventType == Menu_Base.MenuEvents.PageUp)
		{
			// Moves forward one level, then skips midoriyama levels but never past the theme's
			// last level. If that lands on the last level and another theme follows, it jumps to
			// level 0 of the next theme.
			if (this.currentLevelIndex < Globals.GetCurrentThemeRefs()[this.currentThemeIndex].levels.Count - 1)
			{
				this.currentLevelIndex++;
			}
			while (this.currentLevelIndex < Globals.GetCurrentThemeRefs()[this.currentThemeIndex].levels.Count - 1 && Globals.GetCurrentThemeRefs()[this.currentThemeIndex].levels[this.currentLevelIndex].midoriyama)
			{
				this.currentLevelIndex++;
			}
			if (this.currentLevelIndex == Globals.GetCurrentThemeRefs()[this.currentThemeIndex].levels.Count - 1 && Globals.GetCurrentThemeRefs().Count > this.currentThemeIndex + 1)
			{
				this.currentThemeIndex++;
				this.currentLevelIndex = 0;
			}
			// The redraw has to come before the slide starts, because DrawLeaderBoardEntries stops
			// any running SlideBoardCo.
			this.DrawLeaderBoardEntries();
			// The board is placed two screen widths to the right, and SlideBoardCo then eases it
			// back to the origin. The coroutine is started by name so that StopCoroutine(string)
			// can stop it.
			this.boardParent.transform.localPosition = new Vector3((float)Screen.width * 2f, this.boardParent.transform.localPosition.y, this.boardParent.transform.localPosition.z);
			base.StartCoroutine("SlideBoardCo");
		}
		else if (param.eventType == Menu_Base.MenuEvents.PageDown)
		{
			// Steps back one level, or wraps to the last level of the previous theme. It then
			// skips midoriyama levels downward, stopping at level 0.
			if (this.currentLevelIndex > 0)
			{
				this.currentLevelIndex--;
			}
			else if (this.currentThemeIndex > 0)
			{
				this.currentThemeIndex--;
				this.currentLevelIndex = Globals.GetCurrentThemeRefs()[this.currentThemeIndex].levels.Count - 1;
			}
			while (this.currentLevelIndex > 0 && Globals.GetCurrentThemeRefs()[this.currentThemeIndex].levels[this.currentLevelIndex].midoriyama)
			{
				this.currentLevelIndex--;
			}
			this.DrawLeaderBoardEntries();
			// Mirrors PageUp: the board starts two screen widths to the left.
			this.boardParent.transform.localPosition = new Vector3((float)Screen.width * -2f, this.boardParent.transform.localPosition.y, this.boardParent.transform.localPosition.z);
			base.StartCoroutine("SlideBoardCo");
		}
	}

	/// <summary>
	/// Rebuilds every theme tab on each Enter. Each tab's event message is its index, which
	/// ReceiveEvent parses back into currentThemeIndex.
	/// </summary>
	private IEnumerator DrawTabsAndEntriesCo()
	{
		UIUtils.DestroyChildren(this.themeTbl.gameObject);
		this.themeTabs.Clear();
		for (int i = 0; i < Globals.GetCurrentThemeRefs().Count; i++)
		{
			GameObject themeBtn = UnityEngine.Object.Instantiate(this.themeButton) as GameObject;
			themeBtn.transform.parent = this.themeTbl.transform;
			themeBtn.transform.FindChild("lbl_name").GetComponent<UILabel>().text = Globals.GetCurrentThemeRefs()[i].name.ToUpper();
			themeBtn.GetComponent<EventButton>().SetEventMessage(i.ToString());
			this.themeTabs.Add(themeBtn);
		}
		// Waiting until the end of the frame lets the new children register before the table lays
		// them out.
		yield return Globals.waitForEndOfFrame;
		this.themeTbl.Reposition();
		this.DrawLeaderBoardEntries();
		yield break;
	}

	/// <summary>
	/// Stops both named coroutines before restarting, so a slow fetch for the previous stage cannot
	/// add rows to the new one.
	/// </summary>
	private void DrawLeaderBoardEntries()
	{
		base.StopCoroutine("SlideBoardCo");
		base.StopCoroutine("DrawLeaderBoardEntriesCo");
		UIUtils.SetUIWidgetRecursively(this.lblNoBestTime.gameObject, false);
		this.ResetTables();
		this.UpdateThemeTabs();
		this.UpdateArrows();
		this.UpdateLevelLabel();
		base.StartCoroutine("DrawLeaderBoardEntriesCo");
	}

	/// <summary>
	/// Clears the old rows and stops any drag momentum. It then returns the scroll panel to its
	/// saved position and clip, so the new list starts at the top.
	/// </summary>
	private void ResetTables()
	{
		UIUtils.DestroyChildren(this.boardTblMain.transform);
		UIUtils.DestroyChildren(this.boardTblSub.transform);
		this.boardDrgPnl.StopDragging();
		this.boardPnl.transform.localPosition = this.origBoardPos;
		this.boardPnl.clipRange = this.origBoardClip;
	}

	private void UpdateThemeTabs()
	{
		for (int i = 0; i < this.themeTabs.Count; i++)
		{
			if (i == this.currentThemeIndex)
			{
				UIUtils.SetUIWidgetRecursively(this.themeTabs[i].transform.FindChild("spr_whitebox").gameObject, true);
				UIUtils.SetUIWidgetRecursively(this.themeTabs[i].transform.FindChild("spr_whitebox_off").gameObject, false);
			}
			else
			{
				UIUtils.SetUIWidgetRecursively(this.themeTabs[i].transform.FindChild("spr_whitebox").gameObject, false);
				UIUtils.SetUIWidgetRecursively(this.themeTabs[i].transform.FindChild("spr_whitebox_off").gameObject, true);
			}
		}
	}

	private void UpdateArrows()
	{
		// Next is hidden only on the last level of the last theme. Previous is hidden only on
		// level 0 of theme 0.
		UIUtils.SetUIWidgetRecursively(this.nextBtn, this.currentThemeIndex != Globals.GetCurrentThemeRefs().Count - 1 || this.currentLevelIndex != Globals.GetCurrentThemeRefs()[this.currentThemeIndex].levels.Count - 1);
		UIUtils.SetUIWidgetRecursively(this.prevBtn, this.currentThemeIndex > 0 || this.currentLevelIndex > 0);
	}

	private void UpdateLevelLabel()
	{
		// Shown 1-based; for example, index 0 displays "STAGE-1".
		this.stageDisplayLbl.text = "STAGE-" + (this.currentLevelIndex + 1);
	}

	/// <summary>
	/// Each frame covers 15 × deltaTime of the remaining distance. At 60 fps that is 0.25, so the
	/// gap shrinks by a quarter per frame until it is within 2 units.
	/// </summary>
	private IEnumerator SlideBoardCo()
	{
		while (Mathf.Abs(Vector3.Distance(this.boardParent.transform.localPosition, Vector3.zero)) > 2f)
		{
			this.boardParent.transform.localPosition = Vector3.Lerp(this.boardParent.transform.localPosition, Vector3.zero, 15f * Time.deltaTime);
			yield return Globals.waitForEndOfFrame;
		}
		yield break;
	}

	private IEnumerator DrawLeaderBoardEntriesCo()
	{
		// Swipes are off while rows are fetched and built, and are turned back on once layout
		// finishes at the end.
		Menu_Leaderboards.touchInput.enabled = false;
		List<NWLeaderboardDisplayData> entriesToDisplay = new List<NWLeaderboardDisplayData>();
		if (this.loadingIcon.activeSelf)
		{
			UIUtils.SetUIWidgetRecursively(this.loadingIcon, false);
		}
		if (this.menuFilter == Menu_SinglePlayerLeaderBoard.SingPlayerLBFilter.Personal)
		{
			if (!this.cachedPersonalLeaderBoard.ContainsKey(this.currentThemeIndex) || !this.cachedPersonalLeaderBoard[this.currentThemeIndex].ContainsKey(this.currentLevelIndex))
			{
				// FindRank fills the shared LeaderboardManager.Leaderboard.leaderboardEntries. The
				// loop polls entriesLoaded each frame before reading that list.
				NWGetLeaderboardEntries getEntriesObj = LeaderboardManager.Leaderboard.FindRank(RankType.TimesGlobalPersonal, Globals.GetCurrentThemeRefs()[this.currentThemeIndex].levels[this.currentLevelIndex].levelID, 30);
				while (!getEntriesObj.entriesLoaded)
				{
					yield return Globals.waitForEndOfFrame;
				}
				entriesToDisplay.AddRange(LeaderboardManager.Leaderboard.leaderboardEntries);
				// Creates the theme and level buckets on demand before storing this stage's
				// entries.
				if (!this.cachedPersonalLeaderBoard.ContainsKey(this.currentThemeIndex))
				{
					this.cachedPersonalLeaderBoard.Add(this.currentThemeIndex, new Dictionary<int, List<NWLeaderboardDisplayData>>());
				}
				if (!this.cachedPersonalLeaderBoard[this.currentThemeIndex].ContainsKey(this.currentLevelIndex))
				{
					this.cachedPersonalLeaderBoard[this.currentThemeIndex].Add(this.currentLevelIndex, new List<NWLeaderboardDisplayData>());
				}
				this.cachedPersonalLeaderBoard[this.currentThemeIndex][this.currentLevelIndex].AddRange(entriesToDisplay);
			}
			else
			{
				entriesToDisplay.AddRange(this.cachedPersonalLeaderBoard[this.currentThemeIndex][this.currentLevelIndex]);
			}
		}
		else if (this.menuFilter == Menu_SinglePlayerLeaderBoard.SingPlayerLBFilter.World)
		{
			if (!this.cachedWorldLeaderBoard.ContainsKey(this.currentThemeIndex) || !this.cachedWorldLeaderBoard[this.currentThemeIndex].ContainsKey(this.currentLevelIndex))
			{
				NWGetLeaderboardEntries getEntriesObj = LeaderboardManager.Leaderboard.FindRank(RankType.TimesGlobalTop, Globals.GetCurrentThemeRefs()[this.currentThemeIndex].levels[this.currentLevelIndex].levelID, 30);
				while (!getEntriesObj.entriesLoaded)
				{
					yield return Globals.waitForEndOfFrame;
				}
				// Asks for the top 30. If the local player is not among them, a second request for
				// 2 personal entries is added after the top list, so the player still sees their
				// own standing.
				bool inTopPercent = false;
				foreach (NWLeaderboardDisplayData entry in LeaderboardManager.Leaderboard.leaderboardEntries)
				{
					if (entry.leaderboardData.accountID == Globals.Player.Data._id)
					{
						inTopPercent = true;
					}
					entriesToDisplay.Add(entry);
				}
				if (!inTopPercent)
				{
					getEntriesObj = LeaderboardManager.Leaderboard.FindRank(RankType.TimesGlobalPersonal, Globals.GetCurrentThemeRefs()[this.currentThemeIndex].levels[this.currentLevelIndex].levelID, 2);
					while (!getEntriesObj.entriesLoaded)
					{
						yield return Globals.waitForEndOfFrame;
					}
					entriesToDisplay.AddRange(LeaderboardManager.Leaderboard.leaderboardEntries);
				}
				if (!this.cachedWorldLeaderBoard.ContainsKey(this.currentThemeIndex))
				{
					this.cachedWorldLeaderBoard.Add(this.currentThemeIndex, new Dictionary<int, List<NWLeaderboardDisplayData>>());
				}
				if (!this.cachedWorldLeaderBoard[this.currentThemeIndex].ContainsKey(this.currentLevelIndex))
				{
					this.cachedWorldLeaderBoard[this.currentThemeIndex].Add(this.currentLevelIndex, new List<NWLeaderboardDisplayData>());
				}
				this.cachedWorldLeaderBoard[this.currentThemeIndex][this.currentLevelIndex].AddRange(entriesToDisplay);
			}
			else
			{
				entriesToDisplay.AddRange(this.cachedWorldLeaderBoard[this.currentThemeIndex][this.currentLevelIndex]);
			}
		}
		// No entries, whether fetched or cached, shows the no-best-time label instead of rows.
		if (entriesToDisplay.Count == 0)
		{
			UIUtils.SetUIWidgetRecursively(this.lblNoBestTime.gameObject, true);
		}
		else
		{
			for (int i = 0; i < entriesToDisplay.Count; i++)
			{
				GameObject LeaderBoardEntry = null;
				Transform entryParent = null;
				// List positions 0 to 30 go into the main table and any later ones into the sub
				// table.
				if (i > 30)
				{
					entryParent = this.boardTblSub.transform;
				}
				else
				{
					entryParent = this.boardTblMain.transform;
				}
				if (this.menuFilter == Menu_SinglePlayerLeaderBoard.SingPlayerLBFilter.Personal)
				{
					// The row prefab depends on the filter. The rank is passed as "D2", so 7
					// becomes "07" while 123 stays "123".
					LeaderBoardEntry = UIUtils.LoadUIPrefab("UI/NW_UI_FRIENDS_DOJO_RANKING_PLAYER", entryParent, Vector3.zero, Vector3.one, entriesToDisplay[i].rank.ToString("D2"));
				}
				else
				{
					LeaderBoardEntry = UIUtils.LoadUIPrefab("UI/NW_UI_INGAME_RANKING_RESULT_WORLD", entryParent, Vector3.zero, Vector3.one, entriesToDisplay[i].rank.ToString("D2"));
				}
				UISlicedSprite rankingColorTab = LeaderBoardEntry.transform.FindChild("bg_grey_box_ranking_tab").GetComponent<UISlicedSprite>();
				// The tab color follows list position, not rank value: the first three rows get
				// gold, silver and bronze, and all others get the default color.
				switch (i)
				{
				case 0:
					rankingColorTab.color = Menu_AchievementMenu.TAB_GOLD;
					break;
				case 1:
					rankingColorTab.color = Menu_AchievementMenu.TAB_SILVER;
					break;
				case 2:
					rankingColorTab.color = Menu_AchievementMenu.TAB_BRONZE;
					break;
				default:
					rankingColorTab.color = Menu_AchievementMenu.TAB_OTHER;
					break;
				}
				// The player's own row loses its practice button. Other rows carry their account
				// ID for ChallengePlayer.
				if (entriesToDisplay[i].leaderboardData.accountID == Globals.Player.Data._id)
				{
					UnityEngine.Object.Destroy(LeaderBoardEntry.transform.FindChild("btn_practice").gameObject);
				}
				else
				{
					LeaderBoardEntry.transform.FindChild("btn_practice").GetComponent<EventButton>().SetEventMessage(entriesToDisplay[i].leaderboardData.accountID.ToString());
					UIUtils.SetUIWidgetRecursively(LeaderBoardEntry.transform.FindChild("btn_practice/lbl_practice_disabled").gameObject, false);
				}
				LeaderBoardEntry.transform.FindChild("lbl_ranking_num").GetComponent<UILabel>().text = entriesToDisplay[i].rank.ToString("D2");
				LeaderBoardEntry.transform.FindChild("lbl_player1_firstname").GetComponent<UILabel>().text = entriesToDisplay[i].username;
				LeaderBoardEntry.transform.FindChild("lbl_player1_time").GetComponent<UILabel>().text = Timer.GetStringFromTicks(entriesToDisplay[i].leaderboardData.courseTime);
				// Ranks 1 to 3 keep only their matching rank box and drop the generic one. For
				// example, rank 2 destroys the rank1 and rank3 boxes and the "other" box. Higher
				// ranks drop all three numbered boxes and keep "other".
				if (entriesToDisplay[i].rank <= 3L)
				{
					for (int j = 1; j < 4; j++)
					{
						if (entriesToDisplay[i].rank != (long)j)
						{
							Transform toDestroy = LeaderBoardEntry.transform.FindChild("bg_darkgrey_box_ranking_rank" + j);
							if (toDestroy != null)
							{
								UnityEngine.Object.Destroy(toDestroy.gameObject);
							}
						}
					}
					Transform toDestroyBox = LeaderBoardEntry.transform.FindChild("bg_darkgrey_box_ranking_other");
					if (toDestroyBox != null)
					{
						UnityEngine.Object.Destroy(toDestroyBox.gameObject);
					}
				}
				else
				{
					for (int j = 1; j < 4; j++)
					{
						Transform toDestroy = LeaderBoardEntry.transform.FindChild("bg_darkgrey_box_ranking_rank" + j);
						if (toDestroy != null)
						{
							UnityEngine.Object.Destroy(toDestroy.gameObject);
						}
					}
				}
			}
		}
		// Destroyed and new children settle at the end of the frame. The inner tables are laid out
		// first, and the parent one frame later so it uses their new sizes.
		yield return Globals.waitForEndOfFrame;
		this.boardTblMain.Reposition();
		this.boardTblSub.Reposition();
		yield return Globals.waitForEndOfFrame;
		this.boardTblPrnt.Reposition();
		Menu_Leaderboards.touchInput.enabled = true;
		yield break;
	}

	/// <summary>
	/// Searches only the world cache for the current stage. The first matching account sets the
	/// level from its challengeID, fills the opponent from that entry, switches to multiplayer, and
	/// opens the avatar editor.
	/// </summary>
	private void ChallengePlayer(ObjectId accountID)
	{
		foreach (NWLeaderboardDisplayData current in this.cachedWorldLeaderBoard[this.currentThemeIndex][this.currentLevelIndex])
		{
			if (current.leaderboardData.accountID == accountID)
			{
				Globals.currentLevel = Globals.GetLevelIndex(current.leaderboardData.challengeID);
				Globals.multiplayerOpponent = new NWRandomOpponent();
				Globals.multiplayerOpponent._id = current.leaderboardData.accountID;
				Globals.multiplayerOpponent.oppName = current.username;
				Globals.multiplayerOpponent.oppStageData = current.leaderboardData;
				Globals.mode = Mode.Multiplayer;
				MenuManager.Instance.ShowMenu(MenusToDisplay.BoostAvatarEditor, string.Empty);
				break;
			}
		}
	}
}
