/*
 * Drives the home menu. Initialize caches widgets, hides them and attaches a LockableButton to
 * four menu entries. Enter resets mode globals, opens tutorial steps based on saved progress,
 * draws stats and notification badges, then locks buttons by tutorial progress. Exit restores the
 * scroll panel and hides the stage and message menu. Gift badges come from a server check run at
 * most once a minute, and the "special" button runs a coroutine that confirms the gem buy-in
 * before joining.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Collections;
using Ixnonex;
using Ixnonex.NinjaWarrior;
using static LeaderboardManager;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using MongoDB.Bson;

public class Menu_HomeMenu : Menu_Base
{
	/// <summary>
	/// False while Enter runs and after Exit; set true only once Enter has finished every step.
	/// </summary>
	public bool isDone { get; private set; }
	
	UIPanel tblMenu;
	UIDraggablePanel drgPanel;
	
	/// <summary>
	/// Saved in Initialize so Exit can put the scroll list back where it started.
	/// </summary>
	Vector3 origMenPos;
	Vector4 origMenClip;
	
	UILabel achNotLbl;
	UILabel evolveNotLbl;
	UILabel friendNotLbl;
	UILabel rwrdBoxNotLbl;
	
	PlayerBarGraph barGraph;
	UILabel worldRankingLabel;
	UILabel dojoRankingLabel;
	
	LockableButton dojoButton;
	LockableButton evolveButton;
	LockableButton enhanceButton;
	LockableButton multiplayerButton;
	
	/// <summary>
	/// Static, so every instance shares the cached evolving item until ClearEvolvedItem empties it.
	/// </summary>
	static NWAvatarPartsData evolvingPart = null;
	
	/// <summary>
	/// Starts at the current server time, so the first Enter always runs the gift check.
	/// </summary>
	DateTime timeToCheckServer = Globals.ServerTime.Now();

	public override void Initialize()
	{
		this.isDone = false;
		
		// Widgets stay hidden from Initialize until Enter turns them on.
		UIUtils.SetUIWidgetRecursively(this.gameObject, false);
		
		this.tblMenu = base.transform.FindChild("tbl_mainmenutable/tbl_draggable_panel").GetComponent<UIPanel>();
		this.drgPanel = this.tblMenu.GetComponent<UIDraggablePanel>();
		
		this.origMenPos = this.tblMenu.transform.localPosition;
		this.origMenClip = this.tblMenu.clipRange;
		
		this.barGraph = base.transform.FindChild("prnt_bars_rankings/NW_UI_STATS_BARS").GetComponent<PlayerBarGraph>();
		this.worldRankingLabel = base.transform.FindChild("prnt_bars_rankings/ranking/lbl_countGlobalRanking").GetComponent<UILabel>();
		this.dojoRankingLabel = base.transform.FindChild("prnt_bars_rankings/ranking/lbl_countDojoRanking").GetComponent<UILabel>();
		
		this.achNotLbl =  this.tblMenu.transform.FindChild("btn_m_achievement/spr_notification/lbl_countNotification").GetComponent<UILabel>();
		this.friendNotLbl = this.tblMenu.transform.FindChild("btn_k_friend/spr_notification/lbl_countNotification").GetComponent<UILabel>();
		this.evolveNotLbl = this.tblMenu.transform.FindChild("btn_i_evolve/spr_notification/lbl_countNotification").GetComponent<UILabel>();
		this.rwrdBoxNotLbl = this.tblMenu.transform.FindChild("btn_n_temp_box/spr_notification/lbl_countNotification").GetComponent<UILabel>();
		
		// Components are attached at runtime; the locked messages are set here, but the lock state
		// is only set in Enter.
		this.dojoButton = this.tblMenu.transform.FindChild("btn_j_dojo").gameObject.AddComponent<LockableButton>();
		this.evolveButton = this.tblMenu.transform.FindChild("btn_i_evolve").gameObject.AddComponent<LockableButton>();
		this.enhanceButton = this.tblMenu.transform.FindChild("btn_h_enhance").gameObject.AddComponent<LockableButton>();
		this.multiplayerButton = this.tblMenu.transform.FindChild("btn_b_multiplayer").gameObject.AddComponent<LockableButton>();
		
		this.dojoButton.SetLockedMessages(Localization.instance.Localize("ID_DOJO_LOCKED_MSG"));
		this.evolveButton.SetLockedMessages(Localization.instance.Localize("ID_EVOLVE_LOCKED_MSG"));
		this.enhanceButton.SetLockedMessages(Localization.instance.Localize("ID_ENHANCE_LOCKED_MSG"));
		this.multiplayerButton.SetLockedMessages(Localization.instance.Localize("ID_MULTIPLAYER_LOCKED_MSG"));
	}

	public override void Enter(string opParams)
	{
		this.isDone = false;
		
		Globals.skipProfile = false;
		Globals.canReceiveMobileMessage = true;
		
		UIUtils.SetUIWidgetRecursively(this.gameObject, true);

		Globals.mode = Mode.SinglePlayer;
		Globals.multiplayerOpponent = null;
		Globals.isRetaliation = false;

		if(TutorialManager.Instance != null)
		{
			if(TutorialManager.Instance.TutorialInProgress())
			{

			}

			// Only the first matching branch runs. Example: progress 2 with canEnterTutorial_2
			// already true falls to the "<= 3" branch and sets canEnterTutorial_3. Progress 4, 6,
			// 7 and 8 need the first theme's level at index 2, 4, 6 or 8 to be completed.
			if(Globals.Player.Data.tutorialProgress == 2 && !TutorialManager.Instance.canEnterTutorial_2)
			{
				TutorialManager.Instance.canEnterTutorial_2 = true;
			}
			else if( Globals.Player.Data.tutorialProgress <= 3)
			{
				TutorialManager.Instance.canEnterTutorial_3 = true;
			}
			else if(Globals.Player.Data.tutorialProgress == 4)
			{
				if(Leaderboard.StageCompleted(Leaderboard.personalLeaderBoard, Globals.GetCurrentThemeRefs()[0].levels[2].levelID))
				{
					TutorialManager.Instance.canEnterTutorial_4 = true;
				}
			}
			else if(Globals.Player.Data.tutorialProgress == 6)
			{
				if(Leaderboard.StageCompleted(Leaderboard.personalLeaderBoard, Globals.GetCurrentThemeRefs()[0].levels[4].levelID))
				{
					TutorialManager.Instance.canEnterTutorial_6 = true;
				}
			}
			else if(Globals.Player.Data.tutorialProgress == 7)
			{
				if(Leaderboard.StageCompleted(Leaderboard.personalLeaderBoard, Globals.GetCurrentThemeRefs()[0].levels[6].levelID))
				{
					TutorialManager.Instance.canEnterTutorial_7 = true;
				}
			}
			else if(Globals.Player.Data.tutorialProgress == 8)
			{
				if (Leaderboard.StageCompleted(Leaderboard.personalLeaderBoard, Globals.GetCurrentThemeRefs()[0].levels[8].levelID))
				{
					TutorialManager.Instance.canEnterTutorial_8 = true;
				}
			}
			else if(Globals.Player.Data.tutorialProgress > Globals.tutorialCount)
			{
				// Once progress passes the tutorial count, the tutorial helper objects are
				// destroyed.
				UnityEngine.Object.Destroy(TutorialManager.Instance.tutorialHand);
				UnityEngine.Object.Destroy(TutorialManager.Instance.tutorialArrow);
				UnityEngine.Object.Destroy(TutorialManager.Instance.tutorialGirl);
			}
		}
		
		// Cleared so the home menu is the only entry in the history.
		MenuManager.Instance.ClearMenuHistory();
		MenuManager.Instance.AddToMenuHistory(MenusToDisplay.HomeMenu);
		TopBar.instance.ShowBanner(false);
		TopBar.instance.ShowBackArrow(false);
		TopBar.instance.ShowHomeButton(false);
		TopBar.instance.EnableCurrencyButtons(true);
		
		Globals.cachedPlayer = new NWPlayerProfileData();
		
		Globals.currentThemeIndex = 0;
		Globals.currentLevel = 0;
		
		// The message menu is opened on its "personal" view here and closed again in Exit.
		MenuManager.Instance.GetMenu(MenusToDisplay.MessageMenu).Enter("personal");
		
		MainMenu.avatarStage.ShowStage(true);
		DrawBarsAndRankings();
		
		// All four badges are hidden first; DrawButtonNotifications later shows only those with
		// something to report.
		UIUtils.SetUIWidgetRecursively(this.achNotLbl.transform.parent.gameObject, false);
		UIUtils.SetUIWidgetRecursively(this.friendNotLbl.transform.parent.gameObject, false);
		UIUtils.SetUIWidgetRecursively(this.evolveNotLbl.transform.parent.gameObject, false);
		UIUtils.SetUIWidgetRecursively(this.rwrdBoxNotLbl.transform.parent.gameObject, false);
		
		// Throttles the server call. Example: entering at time T starts a check and moves the next
		// allowed check to T plus one minute; entering again at T plus 30 seconds redraws from the
		// already known counts without a request.
		if (Globals.ServerTime.Now() >= this.timeToCheckServer)
		{
			this.timeToCheckServer = Globals.ServerTime.Now().AddMinutes(1);
			
			StartCoroutine(CheckButtonNotifications()); 
		}
		else
		{
			DrawButtonNotifications();
		}
		
		if(Globals.Player.Data.tutorialProgress < 4)
		{
			TutorialManager.Instance.AllowBackButton(false);
			TutorialManager.Instance.AllowMessageButton(false);
		}
		
		if(!AudioController.IsPlaying("Menu"))
		{
			AudioController.PlayMusic("Menu");
		}
		
		if (TutorialManager.Instance != null)
		{
			// Each button unlocks once progress passes its step or that step's tutorial is open.
			// Example: at progress 5 multiplayer is unlocked; dojo, evolve and enhance stay locked
			// unless canEnterTutorial_7, _8 or _6 is set.
			this.dojoButton.LockButton(Globals.Player.Data.tutorialProgress <= 7 && !TutorialManager.Instance.canEnterTutorial_7);
			this.evolveButton.LockButton(Globals.Player.Data.tutorialProgress <= 8 && !TutorialManager.Instance.canEnterTutorial_8);
			this.enhanceButton.LockButton(Globals.Player.Data.tutorialProgress <= 6 && !TutorialManager.Instance.canEnterTutorial_6);
			this.multiplayerButton.LockButton(Globals.Player.Data.tutorialProgress <= 4 && !TutorialManager.Instance.canEnterTutorial_4);
		}
		
		AchievementManager.Instance.PushToServer();
		
		this.isDone = true;
		
	}

	public override void Update()
	{
		
	}

	public override void Exit()
	{
		UIUtils.SetUIWidgetRecursively(this.gameObject, false);
		
		TopBar.instance.ShowBackArrow(true);
		TopBar.instance.ShowHomeButton(true);

		// The drag panel is reset before position and clip are restored, so the next Enter shows
		// the list from its start.
		this.drgPanel.ResetPosition();
		this.tblMenu.transform.localPosition = this.origMenPos;
		this.tblMenu.clipRange = this.origMenClip;
		
		MainMenu.avatarStage.ShowStage(false);
		MenuManager.Instance.GetMenu(MenusToDisplay.MessageMenu).Exit();
		
		this.isDone = false;
	}
	
	public override void ReceiveEvent(Menu_Base.MenuEventParam param)
	{
		if(param.eventType == Menu_Base.MenuEvents.ButtonClicked)
		{
			if(param.eventMessage == "special")
			{
				Globals.currentThemeIndex = 0;
				Globals.currentLevel = 0;
				
			    // A player already in the competition goes straight to its menu; anyone else goes
			    // through the paid join flow.
			    if (Globals.isSpecialCompActive(0))
                {
			    	if(Globals.Player.Data.inSpecialComp)
			    	{
			    		Globals.mode = Mode.SpecialCompetition;
			    		MenuManager.Instance.ShowMenu(MenusToDisplay.SpecialCompetition, String.Empty);
			    	}
					else
					{
						StartCoroutine(JoinSpecialCompetitionCo());
					}
                }
                else
                {
		            PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, "Special Competition", "No special competition happening right now!");
                }
			}
		}
	}
	
	/// <summary>
	/// Polls once per frame, first for the confirmation and later for the server reply. The gem
	/// balance is checked before any request is sent. Example: with a buy-in of 50 and 30 gems, it
	/// shows "Not enough gems!" and sends nothing.
	/// </summary>
	IEnumerator JoinSpecialCompetitionCo()
	{
        PopupManager.CreatePopup(Popup.PopupTypes.ConfirmationPopup, "Special Competition", "Would you like to participate for " + Globals.SpecialCompRef.specialCompGemBuyIn + " gems?");
		
		while(!PopupManager.DecisionMade())
		{
			yield return Globals.waitForEndOfFrame;
		}
		
		if(PopupManager.GetDecision())
		{
			if(Globals.Player.Data.countGems < Globals.SpecialCompRef.specialCompGemBuyIn)
			{
		        PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, "Special Competition", "Not enough gems!");
			}
			else
			{
				NWJoinSpecialComp joinSpecialComp = new NWJoinSpecialComp();
				joinSpecialComp.Send();
				
				while(!joinSpecialComp.isDone)
				{
					yield return Globals.waitForEndOfFrame;
				}
				
				if(joinSpecialComp.success)
				{
			        PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, "Special Competition", "You have entered the special competition!");
					
					// The mode only switches after the player dismisses the success popup.
					while(!PopupManager.DecisionMade())
					{
						yield return Globals.waitForEndOfFrame;
					}
					
					Globals.mode = Mode.SpecialCompetition;
					MenuManager.Instance.ShowMenu(MenusToDisplay.SpecialCompetition, String.Empty);
				}
				else
				{
			        PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, "Special Competition", "Error entering special competition!");
				}
			}
		}
	}
	
	IEnumerator CheckButtonNotifications()
	{
		// Starts the gift request; the badges are drawn only after replyReceived is set.
		NWCheckNewGifts giftCheckObj = InventoryManager.Inventory.CheckNewGifts();
		
		while (!giftCheckObj.replyReceived)
		{
			yield return Globals.waitForEndOfFrame;
		}
		
		DrawButtonNotifications();
	}
	
	void DrawButtonNotifications()
	{
		// Counts are capped at 99 to fit the badge, so 150 gifts show as "99"; zero hides the
		// badge.
		int gifts = Mathf.Min(InventoryManager.Inventory.GetNewGiftsCount(), 99);
		if (gifts > 0)
		{
			this.rwrdBoxNotLbl.transform.parent.gameObject.SetActive(true);
			UIUtils.SetUIWidgetRecursively(this.rwrdBoxNotLbl.transform.parent.gameObject, true);
			this.rwrdBoxNotLbl.text = gifts.ToString();
        }
		else
		{
			this.rwrdBoxNotLbl.transform.parent.gameObject.SetActive(false);
		}
		
		int friendRequests = Mathf.Min(FriendManager.Instance.GetPendingFriendRequestsCount(), 99);
		if (friendRequests > 0)
		{
			this.friendNotLbl.transform.parent.gameObject.SetActive(true);
			UIUtils.SetUIWidgetRecursively(this.friendNotLbl.transform.parent.gameObject, true);
			this.friendNotLbl.text = friendRequests.ToString();
		}
		else
		{
			this.friendNotLbl.transform.parent.gameObject.SetActive(false);
		}
		
		// The evolving item is looked up only while the cache is empty. Its badge shows "1" once
		// server time reaches lockTillDate.
		if (evolvingPart == null)
		{
			evolvingPart = Menu_InventoryBase.GetEvolvingItem();
		}
		
		if (evolvingPart != null && Globals.ServerTime.Now() >= evolvingPart.lockTillDate)
		{
			this.evolveNotLbl.transform.parent.gameObject.SetActive(true);
			UIUtils.SetUIWidgetRecursively(this.evolveNotLbl.transform.parent.gameObject, true);
			this.evolveNotLbl.text = "1";
		}
		else
		{
			this.evolveNotLbl.transform.parent.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Empties the shared cache, so the next badge draw looks the evolving item up again.
	/// </summary>
	public void ClearEvolvedItem()
	{
		evolvingPart = null;
	}
	
	void DrawBarsAndRankings()
	{
		this.barGraph.DrawPlayerStats();
		// "N0" formats with group separators and no decimals, for example 12345 as "12,345" under
		// a culture that uses commas.
		this.worldRankingLabel.text = Globals.Player.Data.soloRank.ToString("N0");
		// An empty dojo id means the player has no dojo, so "-" is shown in place of a position.
		if(Globals.Player.Data.dojoID != ObjectId.Empty)
		{
			this.dojoRankingLabel.text = Globals.Player.Data.dojoPosition.ToString("N0");
		}
		else
		{
			this.dojoRankingLabel.text = "-";
		}
	}
	
	public GameObject GetMainMenuParent()
	{
		return this.tblMenu.gameObject;
	}
}
