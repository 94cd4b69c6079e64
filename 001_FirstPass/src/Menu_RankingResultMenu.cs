/*
 * Drives the post-stage result screen, which shows leaderboard rows for the current level on two
 * boards (World and Personal) and acts on the buttons below them. Initialize caches child objects
 * once, Enter resets to the World board, and Update turns swipes into the same page events that
 * ReceiveEvent handles for buttons. UpdateRankings redraws the filter label, icons and arrows,
 * then starts the FillTableRankings coroutine. That coroutine fetches entries once per rank filter
 * into cachedLeaderBoardEntries and names each row with its list index, so clicks can be mapped
 * back to an entry. The rankingsSet flag blocks all events until a fill finishes, and Exit clears
 * the cache unless the next menu is the player profile or friends list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Menu_RankingResultMenu : Menu_Base
{
	/// <summary>
	/// Used as the per-second factor in Vector3.Lerp, so each frame covers lerpSpeed * deltaTime of
	/// the remaining distance; at 60 fps that is 15 * 0.0167 ≈ 0.25, a quarter of the gap per
	/// frame.
	/// </summary>
	private float lerpSpeed = 15.0f;
	/// <summary>
	/// World pairs with the left arrow and the world filter buttons, Personal with the right arrow
	/// and the dojo/friend filters; each switch also resets currRankFilt to that board's default
	/// filter.
	/// </summary>
	public enum StageRankingBoards
	{
		Personal,
		World,
	}
	
	GameObject leftArrow;
	GameObject rightArrow;
	GameObject rankingContainer;
	UILabel rankingFilterLbl;
	GameObject rankingIcons;
	GameObject filterButtonContainer;
	GameObject worldFilters;
	GameObject personalFilters;
	GameObject dojoFilterButton;
	GameObject friendFilterButton;
	GameObject nextBtn;
	GameObject selectStageBtn;
	GameObject nextBtnEnabled;
	GameObject nextBtnDisabled;
	GameObject replayBtn;
	GameObject homeButton;
	GameObject multiplayerMenuBtn;
	GameObject anotherOpptBtn;
	UIPanel rankingPnl;
	UITable rankingTbl;
	UIDraggablePanel rankingDrgPnl;
	GameObject loadingObj;
	
	/// <summary>
	/// Captured in Initialize before any drag so ResetPanel can undo scrolling; the draggable panel
	/// scrolls by moving the panel and shifting its clip range together, so both values are
	/// restored.
	/// </summary>
	Vector3 origPos;
	Vector4 origClipping;
	
	/// <summary>
	/// Update and ReceiveEvent both ignore input while this is true; SlideRankingBoard clears it
	/// when the slide ends.
	/// </summary>
	bool isLerping = false;
	
	/// <summary>
	/// Built once in Initialize and reused each frame; a left swipe is sent as PageUp (back to
	/// World) and a right swipe as PageDown (to Personal).
	/// </summary>
	MenuEventParam swipeLeft, swipeRight;
	
	/// <summary>
	/// False while FillTableRankings is running, which makes ReceiveEvent drop every event, so a
	/// clicked row index always refers to the list that produced the rows.
	/// </summary>
	bool rankingsSet = false;
	
	/// <summary>
	/// One entry list per rank filter. A filter is fetched only the first time it is shown, later
	/// redraws reuse the list, and ReceiveEvent indexes it with the row number taken from a button
	/// name.
	/// </summary>
	Dictionary<NinjaWarriorClassLib.RankType, List<NinjaWarriorClassLib.NWLeaderboardDisplayData>> cachedLeaderBoardEntries;
	
	/// <summary>
	/// Must run before Enter, since every later method uses these references; each FindChild path
	/// has to exist in the prefab or the .gameObject access throws. The menu ends up hidden until
	/// Enter shows it.
	/// </summary>
	public override void Initialize()
	{
		leftArrow = transform.FindChild("ranking_box/btn_arrow_left").gameObject;
		rightArrow = transform.FindChild("ranking_box/btn_arrow_right").gameObject;
		rankingContainer = transform.FindChild("ranking_box/ranking_table").gameObject;
		rankingFilterLbl = rankingContainer.transform.FindChild("lbl_rank_filter_name").GetComponent<UILabel>();
		rankingIcons = rankingContainer.transform.FindChild("spr_rank_icons").gameObject;
		filterButtonContainer = rankingContainer.transform.FindChild("btn_container").gameObject;
		worldFilters = filterButtonContainer.transform.FindChild("btn_world_filters").gameObject;
		personalFilters = filterButtonContainer.transform.FindChild("btn_personal_filters").gameObject;
		rankingPnl = rankingContainer.transform.FindChild("tbl_rankings").GetComponent<UIPanel>();
		rankingTbl = rankingPnl.GetComponent<UITable>();
		rankingDrgPnl = rankingPnl.GetComponent<UIDraggablePanel>();
		origPos = rankingPnl.transform.localPosition;
		origClipping = rankingPnl.clipRange;
		loadingObj = transform.FindChild("ranking_box/NW_UI_LOADING_ICON").gameObject;
		
		nextBtn = transform.FindChild("btn_bottom/btn_next").gameObject;
		selectStageBtn = transform.FindChild("btn_bottom/btn_select_stage").gameObject;
		nextBtnEnabled = nextBtn.transform.FindChild("spr_whitebox_off").gameObject;
		nextBtnDisabled = nextBtn.transform.FindChild("spr_whitebox_disabled").gameObject;
		multiplayerMenuBtn = transform.FindChild("btn_bottom/btn_multiplayer_menu").gameObject;
		anotherOpptBtn = transform.FindChild("btn_bottom/btn_another_opponent").gameObject;
		replayBtn = transform.FindChild("btn_bottom/btn_replay").gameObject;
		
		dojoFilterButton = personalFilters.transform.FindChild("btn_dojo_member_ranking").gameObject;
		friendFilterButton = personalFilters.transform.FindChild("btn_friends_ranking").gameObject;
		
		homeButton = transform.FindChild("btn_bottom/btn_home").gameObject;
		
		// The menu's own transform is the sender, so swipe events look like events raised by this
		// menu.
		swipeLeft = new MenuEventParam(this.transform, MenuEvents.PageUp);
		swipeRight = new MenuEventParam(this.transform, MenuEvents.PageDown);
		
		cachedLeaderBoardEntries = new Dictionary<NinjaWarriorClassLib.RankType, List<NinjaWarriorClassLib.NWLeaderboardDisplayData>>();
		
		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}
	
	StageRankingBoards currBoard;
	NinjaWarriorClassLib.RankType currRankFilt;
	
	/// <summary>
	/// opParams is either "back", when returning from another menu (currentLevel is kept), or a
	/// level index string that is parsed into currentLevel, for example "3" sets currentLevel to 3.
	/// Each Enter starts on the World board with the all-time filter.
	/// </summary>
	public override void Enter(string opParams)
	{
		isShowing = true;
		
		// Practice mode keeps the opponent, because the replay button calls GivePlayerEquip, which
		// reads multiplayerOpponent again.
		if (Ixnonex.NinjaWarrior.Globals.mode != NinjaWarriorClassLib.Mode.SinglePractice)
		{
			Ixnonex.NinjaWarrior.Globals.multiplayerOpponent = null;
		}
		
		if (!opParams.ToLower().Equals("back"))
		{
			Ixnonex.NinjaWarrior.Globals.currentLevel = int.Parse(opParams);
		}
		
		UIUtils.SetUIWidgetRecursively(gameObject, true);
		
		// The whole menu was just shown, so the disabled look of the next button is hidden here;
		// UpdateTable shows it again when the current level is the last one.
		UIUtils.SetUIWidgetRecursively(nextBtnDisabled, false);
		
		currBoard = StageRankingBoards.World;
		currRankFilt = NinjaWarriorClassLib.RankType.TimesGlobalPersonal;
		
		// In multiplayer the stage buttons are hidden and replay is made unclickable with its
		// normal sprite hidden, so only its disabled look remains. In single player the
		// multiplayer buttons are hidden and replay keeps its normal look.
		if (opParams == "multiplayer" || Ixnonex.NinjaWarrior.Globals.mode == NinjaWarriorClassLib.Mode.Multiplayer)
		{
			UIUtils.SetUIWidgetRecursively(nextBtn, false);
			UIUtils.SetUIWidgetRecursively(selectStageBtn, false);
			replayBtn.GetComponent<Collider>().enabled = false;
			UIUtils.SetUIWidgetRecursively(replayBtn.transform.FindChild("spr_whitebox_off").gameObject, false);
			
			// During the multiplayer walkthrough the disabled sprites stay visible on these two
			// buttons.
			if (Ixnonex.NinjaWarrior.Globals.Player.Data.tutorialProgress != (int)TutorialManager.TutorialProgress.WalkthroughMultiplayer)
			{
				UIUtils.SetUIWidgetRecursively(multiplayerMenuBtn.transform.FindChild("spr_whitebox_disabled").gameObject, false);
				UIUtils.SetUIWidgetRecursively(anotherOpptBtn.transform.FindChild("spr_whitebox_disabled").gameObject, false);
			}
		}
		else
		{
			UIUtils.SetUIWidgetRecursively(multiplayerMenuBtn, false);
			UIUtils.SetUIWidgetRecursively(anotherOpptBtn, false);
			UIUtils.SetUIWidgetRecursively(replayBtn.transform.FindChild("spr_whitebox_disabled").gameObject, false);
		}
		
		UpdateRankings();
		
		InventoryManager.BoostItems.ClearActiveBoosts();
		
		TopBar.instance.ShowBanner(false);
		
		// The touch input object is shared through Menu_Leaderboards; it is turned on only while
		// this menu shows, and Exit turns it off.
		Menu_Leaderboards.touchInput.enabled = true;
	}
	
	/// <summary>
	/// Clear is called before dispatch so that one swipe raises only one page event rather than
	/// repeating on every frame while swipeCurrent still holds it.
	/// </summary>
	public override void Update()
	{
		if (isShowing && !isLerping)
		{
			if (Menu_Leaderboards.touchInput.swipeCurrent == TouchInput.Swipes.Left)
			{
				Menu_Leaderboards.touchInput.Clear();
				ReceiveEvent(swipeLeft);
			}
			
			else if (Menu_Leaderboards.touchInput.swipeCurrent == TouchInput.Swipes.Right)
			{
				Menu_Leaderboards.touchInput.Clear();
				ReceiveEvent(swipeRight);
			}
		}
	}
	
	/// <summary>
	/// ResetPanel runs before hiding, so the next showing starts with the table scrolled to its
	/// original position.
	/// </summary>
	public override void Exit()
	{
		isShowing = false;
		isLerping = false;
		Menu_Leaderboards.touchInput.enabled = false;
		ResetPanel();
		
		UIUtils.SetUIWidgetRecursively(gameObject, false);
		
		// The history is rebuilt around the menu reported as current at this point. HomeMenu is
		// always the root, and RankingResults is inserted before BoostAvatarEditor and MoneyShop
		// so going back from them returns here.
		MenusToDisplay currMenu = MenuManager.Instance.GetCurrentMenuEnum();
		
		// For PlayerProfile and Friends the history, table and cache are kept, so a later
		// Enter("back") shows the same rows without fetching.
		if (currMenu != MenusToDisplay.PlayerProfile && 
			currMenu != MenusToDisplay.Friends) 
		{
			MenuManager.Instance.ClearMenuHistory();
			MenuManager.Instance.AddToMenuHistory(MenusToDisplay.HomeMenu);
			if (currMenu == MenusToDisplay.StageSelect)
			{
				MenuManager.Instance.AddToMenuHistory(currMenu);
			}
			else if (currMenu == MenusToDisplay.BoostAvatarEditor)
			{
				MenuManager.Instance.AddToMenuHistory(MenusToDisplay.RankingResults);
				MenuManager.Instance.AddToMenuHistory(currMenu);
			}
			else if (currMenu == MenusToDisplay.MultiplayerSelect)
			{
				MenuManager.Instance.AddToMenuHistory(currMenu);
			}
			else if (currMenu == MenusToDisplay.RandomOpponent)
			{
				MenuManager.Instance.AddToMenuHistory((currMenu));
			}
			else if (currMenu == MenusToDisplay.MultiPlayerLeaderboard)
			{
				MenuManager.Instance.AddToMenuHistory(currMenu);
			}
			else if (currMenu == MenusToDisplay.MoneyShop)
			{
				MenuManager.Instance.AddToMenuHistory(MenusToDisplay.RankingResults);
				MenuManager.Instance.AddToMenuHistory(currMenu);
			}
			
			// Dropping rows and cache here makes the next visit fetch fresh entries for every
			// filter.
			UIUtils.DestroyChildren(rankingTbl.transform);
			
			cachedLeaderBoardEntries.Clear();
		}
		
		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}
	
	public override void ReceiveEvent(MenuEventParam param)
	{
		// Events are accepted only after the current fill has finished, when no slide is running,
		// and once tutorial progress reaches WalkthroughRestricted.
		if (!isLerping && rankingsSet && Ixnonex.NinjaWarrior.Globals.Player.Data.tutorialProgress >= (int)TutorialManager.TutorialProgress.WalkthroughRestricted)
		{			
			// The container is placed two screen widths to the right and then slides back to zero;
			// for example, with Screen.width 1024 the slide starts at x 2048.
			if (param.eventType == MenuEvents.PageUp && currBoard == StageRankingBoards.Personal)
			{
				currBoard = StageRankingBoards.World;
				currRankFilt = NinjaWarriorClassLib.RankType.TimesGlobalPersonal;
				UpdateRankings();
				rankingContainer.transform.localPosition = new Vector3(Screen.width * 2.0f, 0.0f, 0.0f);
				StartCoroutine(SlideRankingBoard());
			}
			
			else if (param.eventType == MenuEvents.PageDown && currBoard == StageRankingBoards.World)
			{
				currBoard = StageRankingBoards.Personal;
				currRankFilt = NinjaWarriorClassLib.RankType.TimesFriendsPersonal;
				UpdateRankings();
				// Mirror of the PageUp case: the container starts at -2 * Screen.width and slides
				// in from the left.
				rankingContainer.transform.localPosition = new Vector3(Screen.width * -2.0f, 0.0f, 0.0f);
				StartCoroutine(SlideRankingBoard());
			}
			
			else if (param.eventType == MenuEvents.ButtonClicked)
			{
				// The row buttons are renamed by FillTableRankings to "btn_practice_i", so
				// Split('_')[2] gives the row index; for example, "btn_practice_3" splits into
				// "btn", "practice" and "3", giving 3.
				if (param.sender.name.Contains("practice") || param.sender.name.Contains("challenge"))
				{
					string opParams = string.Empty;
					int arrayPos = int.Parse(param.sender.name.Split('_')[2]);
					
					NinjaWarriorClassLib.Reply.NWRandomOpponent newOpponent = new NinjaWarriorClassLib.Reply.NWRandomOpponent();
					
					// The index is the row position i from FillTableRankings and is looked up in
					// the rows shown for the current filter.
					newOpponent.oppStageData = cachedLeaderBoardEntries[currRankFilt][arrayPos].leaderboardData;
					
					// A practice started from multiplayer passes "fromMultiplayer" on; a challenge
					// switches the global mode to Multiplayer before the avatar editor opens.
					if (param.sender.name.Contains("practice"))
					{
						if (Ixnonex.NinjaWarrior.Globals.mode == NinjaWarriorClassLib.Mode.Multiplayer)
						{
							opParams = "fromMultiplayer";
						}
					}
					else if (param.sender.name.Contains("challenge"))
					{
						Ixnonex.NinjaWarrior.Globals.mode = NinjaWarriorClassLib.Mode.Multiplayer;
					}
					
					// Must be assigned before GivePlayerEquip, which reads the opponent's equipped
					// parts from this global.
					Ixnonex.NinjaWarrior.Globals.multiplayerOpponent = newOpponent;
					
					// Finds the position, within the opponent's theme, of the level whose levelID
					// equals the opponent's challengeID; if none matches, currentLevel keeps its
					// value.
					for (int i = 0; i < Ixnonex.NinjaWarrior.Globals.GetCurrentThemeRefs()[newOpponent.oppStageData.themeIndex].levels.Count; i++)
					{
						if (Ixnonex.NinjaWarrior.Globals.GetCurrentThemeRefs()[newOpponent.oppStageData.themeIndex].levels[i].levelID == newOpponent.oppStageData.challengeID)
						{
							Ixnonex.NinjaWarrior.Globals.currentLevel = i;
							break;
						}
					}
					
					GivePlayerEquip();
					
					MenuManager.Instance.ShowMenu(MenusToDisplay.BoostAvatarEditor, opParams);
				}
				
				else if (param.sender.name.Contains("entry"))
				{		
					// Whole rows are named "entry_i", so Split('_')[1] is the row index, and the
					// profile menu receives "opponent|" followed by that entry's account ID.
					int arrayPos = int.Parse(param.sender.name.Split('_')[1]);
					
					string opParams = "opponent" + '|' + cachedLeaderBoardEntries[currRankFilt][arrayPos].leaderboardData.accountID.ToString();
					
					MenuManager.Instance.ShowMenu(MenusToDisplay.PlayerProfile, opParams);
				}
				
				else
				{
					// Set when a midoriyama level is skipped in practice, so StateManager is
					// advanced twice instead of once.
					bool loseNoBoost = false;
					switch (param.sender.name)
					{
					case "btn_dojo_member_ranking":
						currRankFilt = NinjaWarriorClassLib.RankType.TimesDojoPersonal;
						UpdateRankings();
						break;
					
					case "btn_friends_ranking":
						currRankFilt = NinjaWarriorClassLib.RankType.TimesFriendsPersonal;
						UpdateRankings();
						break;

					case "btn_world_daily_ranking":
						currRankFilt = NinjaWarriorClassLib.RankType.TimesDailyPersonal;
						UpdateRankings();
						break;

					case "btn_world_alltime_ranking":
						currRankFilt = NinjaWarriorClassLib.RankType.TimesGlobalPersonal;
						UpdateRankings();
						break;
					
					case "btn_select_stage":
						MenuManager.Instance.ShowMenu(MenusToDisplay.StageSelect, string.Empty);
						break;
					
					// The candidate level is currentLevel + 1, wrapping to level 0 of the next
					// theme past the end; for example, in a 10-level theme currentLevel 9 gives
					// 10, which becomes level 0 and themeIndex + 1.
					case "btn_next":
						NinjaWarriorClassLib.NWRefLevelData currLevel = Ixnonex.NinjaWarrior.Globals.GetCurrentLevel();
						
                        int themeIndex = Ixnonex.NinjaWarrior.Globals.currentThemeIndex;
						int levelIndex = Ixnonex.NinjaWarrior.Globals.currentLevel + 1;
						
						if (levelIndex >= Ixnonex.NinjaWarrior.Globals.GetCurrentThemeRefs()[Ixnonex.NinjaWarrior.Globals.currentThemeIndex].levels.Count)
						{
							levelIndex = 0;
							themeIndex++;
						}
						
						NinjaWarriorClassLib.NWRefLevelData nextLevel = Ixnonex.NinjaWarrior.Globals.GetCurrentThemeRefs()[Ixnonex.NinjaWarrior.Globals.currentThemeIndex].levels[levelIndex];
						
						// Practice steps over midoriyama levels by advancing once more, with the
						// same wrap to the next theme.
						if (Ixnonex.NinjaWarrior.Globals.mode == NinjaWarriorClassLib.Mode.SinglePractice && nextLevel.midoriyama)
						{
							levelIndex++;
							
							if (levelIndex >= Ixnonex.NinjaWarrior.Globals.GetCurrentThemeRefs()[Ixnonex.NinjaWarrior.Globals.currentThemeIndex].levels.Count)
							{
								levelIndex = 0;
								themeIndex++;
							}
							
							loseNoBoost = true;
						}
						
						// themeIndex equal to the theme count means the step ran past the last
						// theme, so the player is sent home instead.
						if (themeIndex == Ixnonex.NinjaWarrior.Globals.GetCurrentThemeRefs().Count)
						{
							MenuManager.Instance.ShowMenu(MenusToDisplay.HomeMenu , string.Empty);
						}
						
						else if (
								((Ixnonex.NinjaWarrior.Globals.mode == NinjaWarriorClassLib.Mode.SinglePlayer &&
								LeaderboardManager.Leaderboard.StageUnlocked(Ixnonex.NinjaWarrior.Globals.GetCurrentThemeRefs()[themeIndex].levels[levelIndex].levelID, themeIndex)) 
							    ||
								(Ixnonex.NinjaWarrior.Globals.mode == NinjaWarriorClassLib.Mode.SinglePractice &&
							    LeaderboardManager.Leaderboard.StageCompleted(Ixnonex.NinjaWarrior.Globals.GetCurrentThemeRefs()[themeIndex].levels[levelIndex].levelID) &&
							    LeaderboardManager.Leaderboard.StageCompleted(LeaderboardManager.Leaderboard.cachedLeaderBoard, Ixnonex.NinjaWarrior.Globals.GetCurrentThemeRefs()[themeIndex].levels[levelIndex].levelID))
								))
						{
							if (loseNoBoost)
							{
								Ixnonex.Shared.StateManager.Instance.SetToNextLevel();
							}
							
							Ixnonex.Shared.StateManager.Instance.SetToNextLevel();
							
							MenuManager.Instance.ShowMenu(MenusToDisplay.BoostAvatarEditor, string.Empty);
						}
						else
						{
							// Shows the first matching lock reason: a midoriyama level, no stars
							// on the current level in single player, the level missing from the
							// personal board, or missing from the cached board. If none matches,
							// nothing is shown.
							nextLevel = Ixnonex.NinjaWarrior.Globals.GetCurrentThemeRefs()[themeIndex].levels[levelIndex];
							
							if (nextLevel.midoriyama)
							{
								PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, "Stage Locked", "You need more stars to unlock the next stage!");
							}
							
							else if (LeaderboardManager.Leaderboard.GetLevelStars(currLevel.levelID) == 0 && Ixnonex.NinjaWarrior.Globals.mode == NinjaWarriorClassLib.Mode.SinglePlayer)
							{
								PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, "Stage Locked", "You need to get at least one star on the previous level!");
							}
							
							else if (!LeaderboardManager.Leaderboard.StageCompleted(LeaderboardManager.Leaderboard.personalLeaderBoard, nextLevel.levelID))
							{
								PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, "Stage Locked", "You need to complete this level in Single player first!");
							}
							
							else if (!LeaderboardManager.Leaderboard.StageCompleted(LeaderboardManager.Leaderboard.cachedLeaderBoard, nextLevel.levelID))
							{
								PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, "Stage Locked", "Your friend needs to complete this level in Single player first!");
							}
						}
						break;
					
					case "btn_replay":
						if (Ixnonex.NinjaWarrior.Globals.mode == NinjaWarriorClassLib.Mode.SinglePractice)
						{
							// Practice reloads the ghost avatar from the opponent kept on Enter
							// before replaying.
							GivePlayerEquip();
						}
						MenuManager.Instance.ShowMenu(MenusToDisplay.BoostAvatarEditor, string.Empty);
						break;
					
					case "btn_another_opponent":
						// Cleared so the opponent select menu starts without a chosen opponent.
						Ixnonex.NinjaWarrior.Globals.multiplayerOpponent = null;
						MenuManager.Instance.ShowMenu(MenusToDisplay.MultiplayerSelect, string.Empty);
						break;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// StopDragging comes first so that momentum from a drag does not move the panel again after
	/// its position and clip range are restored.
	/// </summary>
	void ResetPanel()
	{
		rankingDrgPnl.StopDragging();
		rankingPnl.transform.localPosition = origPos;
		rankingPnl.clipRange = origClipping;
	}
	
	/// <summary>
	/// Dragging is off during the slide so the table cannot scroll while it moves. The loop stops
	/// once within 1 unit of zero and leaves the remainder; from 2048 at a quarter per frame, that
	/// takes about 27 frames, since 2048 × 0.75^27 &lt; 1.
	/// </summary>
	IEnumerator SlideRankingBoard()
	{
		ResetPanel();
		rankingDrgPnl.enabled = false;
		
		while (Mathf.Abs(Vector3.Distance(rankingContainer.transform.localPosition, Vector3.zero)) > 1.0f)
		{
			rankingContainer.transform.localPosition = Vector3.Lerp(rankingContainer.transform.localPosition, Vector3.zero, lerpSpeed * Time.deltaTime);
			
			yield return Ixnonex.NinjaWarrior.Globals.waitForEndOfFrame;
		}
		
		isLerping = false;
		rankingDrgPnl.enabled = true;
	}
	
	/// <summary>
	/// UpdateTable runs first because it starts the fill coroutine; UpdateArrows only toggles
	/// widgets for currBoard.
	/// </summary>
	void UpdateRankings()
	{
		UpdateTable();
		
		UpdateArrows();
	}
	
	void UpdateTable()
	{
		// All filter icons are hidden first and the switch below turns on the one for
		// currRankFilt, so exactly one icon shows for these four filters.
		UIUtils.SetUIWidgetRecursively(rankingIcons, false);
		
		if (currBoard == Menu_RankingResultMenu.StageRankingBoards.Personal)
		{
			UIUtils.SetUIWidgetRecursively(personalFilters.gameObject, true);
		}
		else
		{
			UIUtils.SetUIWidgetRecursively(personalFilters.gameObject, false);
		}
		
		switch (currRankFilt)
		{
		// Only the dojo and friend buttons have on/off backgrounds, and the two cases set them as
		// opposites.
		case NinjaWarriorClassLib.RankType.TimesFriendsPersonal:
			rankingFilterLbl.text = "FRIEND RANKING";
			UIUtils.SetUIWidgetRecursively(friendFilterButton.transform.FindChild("bg_whitebox_on").gameObject, true);
			UIUtils.SetUIWidgetRecursively(friendFilterButton.transform.FindChild("bg_whitebox_off").gameObject, false);
			UIUtils.SetUIWidgetRecursively(dojoFilterButton.transform.FindChild("bg_whitebox_on").gameObject, false);
			UIUtils.SetUIWidgetRecursively(dojoFilterButton.transform.FindChild("bg_whitebox_off").gameObject, true);
			
			UIUtils.SetUIWidgetRecursively(rankingIcons.transform.FindChild("spr_icon_friend").gameObject, true);
			break;
		
		case NinjaWarriorClassLib.RankType.TimesDojoPersonal:
			rankingFilterLbl.text = "DOJO MEMBER RANKING";
			UIUtils.SetUIWidgetRecursively(friendFilterButton.transform.FindChild("bg_whitebox_on").gameObject, false);
			UIUtils.SetUIWidgetRecursively(friendFilterButton.transform.FindChild("bg_whitebox_off").gameObject, true);
			UIUtils.SetUIWidgetRecursively(dojoFilterButton.transform.FindChild("bg_whitebox_on").gameObject, true);
			UIUtils.SetUIWidgetRecursively(dojoFilterButton.transform.FindChild("bg_whitebox_off").gameObject, false);
			
			UIUtils.SetUIWidgetRecursively(rankingIcons.transform.FindChild("spr_icon_dojo").gameObject, true);
			break;
		
		case NinjaWarriorClassLib.RankType.TimesDailyPersonal:
			rankingFilterLbl.text = "DAILY WORLD RANKING";
			
			UIUtils.SetUIWidgetRecursively(rankingIcons.transform.FindChild("spr_icon_world_daily").gameObject, true);
			break;
		
		case NinjaWarriorClassLib.RankType.TimesGlobalPersonal:
			rankingFilterLbl.text = "ALL TIME WORLD RANKING";
			
			UIUtils.SetUIWidgetRecursively(rankingIcons.transform.FindChild("spr_icon_world_alltime").gameObject, true);
			break;
		}
		
		// The next button's click is disabled only on the last level of the last theme; for
		// example, with 3 themes whose last holds 8 levels, that is theme index 2 and level 7.
		if (Ixnonex.NinjaWarrior.Globals.currentThemeIndex == Ixnonex.NinjaWarrior.Globals.GetCurrentThemeRefs().Count - 1 && 
            Ixnonex.NinjaWarrior.Globals.currentLevel == Ixnonex.NinjaWarrior.Globals.GetCurrentThemeRefs()[
			Ixnonex.NinjaWarrior.Globals.currentThemeIndex].levels.Count - 1)
		{
			UIUtils.SetUIWidgetRecursively(nextBtnEnabled, false);
			UIUtils.SetUIWidgetRecursively(nextBtnDisabled, true);
			nextBtn.GetComponent<EventButton>().enabled = false;
		}
		else
		{
			nextBtn.GetComponent<EventButton>().enabled = true;
		}
		
		// Old rows are removed at once, so a stale table is not shown while the coroutine waits
		// for entries.
		UIUtils.DestroyChildren(rankingTbl.transform);
		StartCoroutine(FillTableRankings());
	}
	
	/// <summary>
	/// FindRank is called with currRankFilt, the current level's ID and 5, and the loop polls
	/// entriesLoaded once per frame. The shared leaderboardEntries are copied into a new list, so a
	/// later fetch for another filter does not change this cached one.
	/// </summary>
	IEnumerator FillTableRankings()
	{
		rankingsSet = false;
		
		if (loadingObj.activeSelf)
		{
			UIUtils.SetUIWidgetRecursively(loadingObj, false);
		}
		
		if (!cachedLeaderBoardEntries.ContainsKey(currRankFilt))
		{
			NWGetLeaderboardEntries getRankObj = LeaderboardManager.Leaderboard.FindRank(currRankFilt, Ixnonex.NinjaWarrior.Globals.GetCurrentLevel().levelID, 5);
			while (!getRankObj.entriesLoaded)
			{
				yield return Ixnonex.NinjaWarrior.Globals.waitForEndOfFrame;
			}
		
			cachedLeaderBoardEntries.Add(currRankFilt, new List<NinjaWarriorClassLib.NWLeaderboardDisplayData>(LeaderboardManager.Leaderboard.leaderboardEntries.ToArray()));
		}
		
		// Unity destroys objects at the end of the frame, so the frame wait lets these rows
		// disappear before new ones are built and Reposition lays them out.
		UIUtils.DestroyChildren(rankingTbl.transform);
		
		yield return Ixnonex.NinjaWarrior.Globals.waitForEndOfFrame;
		
		for (int i = 0; i < cachedLeaderBoardEntries[currRankFilt].Count; i++)
		{
			GameObject rankEntry = null;
			
			NinjaWarriorClassLib.NWLeaderboardDisplayData refEntry = cachedLeaderBoardEntries[currRankFilt][i];
			
			if (currBoard == StageRankingBoards.Personal)
			{
				// Each row is named "entry_" plus its list index; ReceiveEvent parses that index
				// back to open the player's profile.
				rankEntry = UIUtils.LoadUIPrefab("UI/NW_UI_INGAME_RANKING_RESULT_FRIEND_DOJO", rankingTbl.transform, Vector3.zero, Vector3.one, "entry_" + i.ToString());
			}
			else
			{
				rankEntry = UIUtils.LoadUIPrefab("UI/NW_UI_INGAME_RANKING_RESULT_WORLD", rankingTbl.transform, Vector3.zero, Vector3.one, "entry_" + i.ToString());
			}
			
			string name;
			
			// Names longer than 9 characters are cut to their first 9; for example, "ABCDEFGHIJKL"
			// becomes "ABCDEFGHI".
			if (refEntry.username.Length > 9)
			{
				name = refEntry.username.Remove(9);
			}
			else
			{
				name = refEntry.username;
			}
			
			rankEntry.transform.FindChild("lbl_player1_firstname").GetComponent<UILabel>().text = name;
			rankEntry.transform.FindChild("lbl_ranking_num").GetComponent<UILabel>().text = refEntry.rank.ToString();
			rankEntry.transform.FindChild("lbl_player1_time").GetComponent<UILabel>().text = Ixnonex.NinjaWarrior.Globals.TicksToTimeString(refEntry.leaderboardData.courseTime);
			// The EventButton makes a click on the row itself reach ReceiveEvent with the sender
			// named "entry_i".
			rankEntry.AddComponent<EventButton>().menuToCall = this;
			
			// The local player's own row loses its practice button. Other rows get the button
			// renamed to "btn_practice_i", the name ReceiveEvent splits to find the row.
			if (refEntry.leaderboardData.accountID == Ixnonex.NinjaWarrior.Globals.Player.Data._id)
			{
				GameObject.Destroy(rankEntry.transform.FindChild("btn_practice").gameObject);
			}
			else
			{
				GameObject challengeBtn = rankEntry.transform.FindChild("btn_practice").gameObject;
				UIUtils.SetUIWidgetRecursively(challengeBtn.transform.FindChild("lbl_practice_disabled").gameObject, false);
				challengeBtn.AddComponent<EventButton>().menuToCall = this;
				challengeBtn.name = challengeBtn.name + "_" + i.ToString();
			}
		}
		
		// Reposition lays the new rows out, and rankingsSet waits one more frame so clicks are
		// accepted only after layout.
		rankingTbl.Reposition();
		
		
		yield return Ixnonex.NinjaWarrior.Globals.waitForEndOfFrame;
		
		rankingsSet = true;
		UIUtils.SetUIWidgetRecursively(loadingObj, false);
		
		// Tells the multiplayer walkthrough that the ranking list is filled, and only does so
		// while the tutorial is at that step.
		if (TutorialManager.Instance.MultiplayerMatch() != null && Ixnonex.NinjaWarrior.Globals.Player.Data.tutorialProgress == (int)TutorialManager.TutorialProgress.WalkthroughMultiplayer)
		{
			TutorialManager.Instance.MultiplayerMatch().rankingUIFilled = true;
		}
	}
	
	/// <summary>
	/// The arrow shown points toward the other board: Personal shows only the right arrow and World
	/// only the left. World filters appear only on World, while the personal filters are toggled in
	/// UpdateTable.
	/// </summary>
	void UpdateArrows()
	{
		if (currBoard == Menu_RankingResultMenu.StageRankingBoards.Personal)
		{
			UIUtils.SetUIWidgetRecursively(leftArrow, false);
			UIUtils.SetUIWidgetRecursively(rightArrow, true);
			UIUtils.SetUIWidgetRecursively(worldFilters, false);
			
		}
		else if (currBoard == Menu_RankingResultMenu.StageRankingBoards.World)
		{
			UIUtils.SetUIWidgetRecursively(leftArrow, true);
			UIUtils.SetUIWidgetRecursively(rightArrow, false);
			UIUtils.SetUIWidgetRecursively(worldFilters, true);
		}
	}
	
	public GameObject GetParentUI()
	{
		return gameObject;
	}

	/// <summary>
	/// Builds the ghost avatar from the opponent's equipped parts. Stat slots 0 to 4 are endurance,
	/// strength, dexterity, jump and speed; each starts at 1.0 and adds the part's value at its
	/// partLevel (index partLevel - 1, as levels run from 1).
	/// </summary>
	void GivePlayerEquip() {
	    List<float> totalStat = new List<float>(7);
	    List<float> equipStat = new List<float>(7);
	    // Only five entries are added, so indices 0 to 4 are the valid stat slots even though the
	    // capacity is 7.
	    for (int i = 0; i < 5; i++) {
	        totalStat.Add(1.0f);
	        equipStat.Add(0.0f);
	    }
	
	    // Holds one asset name per equipped part, in part order; parts missing from avatarPartsRef
	    // get an empty string, and the array goes to the ghost avatar's SetConfiguration.
	    var ini = new string[7];
	    for (int i = 0; i < Ixnonex.NinjaWarrior.Globals.multiplayerOpponent.oppStageData.equippedParts.Count; ++i) {
	        if (InventoryManager.Inventory.avatarPartsRef.ContainsKey(Ixnonex.NinjaWarrior.Globals.multiplayerOpponent.oppStageData.equippedParts[i].partRefId)) {
	            var tempRef = InventoryManager.Inventory.avatarPartsRef[Ixnonex.NinjaWarrior.Globals.multiplayerOpponent.oppStageData.equippedParts[i].partRefId];

	            totalStat[3] += tempRef.jump[Ixnonex.NinjaWarrior.Globals.multiplayerOpponent.oppStageData.equippedParts[i].partLevel - 1];
	            totalStat[4] += tempRef.speed[Ixnonex.NinjaWarrior.Globals.multiplayerOpponent.oppStageData.equippedParts[i].partLevel - 1];
	            totalStat[1] += tempRef.strength[Ixnonex.NinjaWarrior.Globals.multiplayerOpponent.oppStageData.equippedParts[i].partLevel - 1];
	            totalStat[2] += tempRef.dexterity[Ixnonex.NinjaWarrior.Globals.multiplayerOpponent.oppStageData.equippedParts[i].partLevel - 1];
	            totalStat[0] += tempRef.endurance[Ixnonex.NinjaWarrior.Globals.multiplayerOpponent.oppStageData.equippedParts[i].partLevel - 1];

	            // The asset variant follows the local player's isFemale flag.
	            if (Ixnonex.NinjaWarrior.Globals.Player.Data.isFemale)
	            {
	                ini[i] = tempRef.assetNameFemale;
	            }

	            else
	            {
	                ini[i] = tempRef.assetName;
	            }
	        }
	        else {
	            ini[i] = string.Empty;
	        }
	    }
	
	    PlayerAvatarManager.Instance.GhostAvatar.SetConfiguration(ini);
	    // Puts the whole ghost avatar hierarchy on layer 16 after it is configured.
	    UIUtils.AssignLayerRecursively(PlayerAvatarManager.Instance.GhostAvatar.Root.transform, 16);
	}
}
