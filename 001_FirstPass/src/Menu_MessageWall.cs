/*
 * Drives a message-wall menu that shows a personal, friend or dojo wall and a battle log, all
 * fetched through MessageManager. Initialize caches the child widgets and sets the DragSnap slide
 * points. Enter picks the wall from its parameter and, for the personal and dojo walls, checks for
 * new messages to set the badge and the starting tab. Messages are fetched only through
 * GetMessages, which is called on snap, on a tab or sort press, and after a post; messagePullLock
 * keeps fetches from overlapping. Buttons report through ReceiveEvent by sender name, with
 * pipe-separated event messages. Exit restores the panel layout and destroys the drawn rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Ixnonex.NinjaWarrior;
using MongoDB.Bson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using NinjaWarriorClassLib.Sent;

public class Menu_MessageWall : Menu_Base
{
	#region variables
	/// <summary>
	/// Main tab choice: MainFilterApplies lets Gift and Message types through on MessageWall and
	/// only Battle types on BattleLog.
	/// </summary>
	enum MessageWallFilter
	{
		MessageWall,
		BattleLog
	}

	/// <summary>
	/// The integer values 0 to 3 index subFilterTabs in DrawMessageWallTabs, so this order must
	/// match the slots filled in Initialize.
	/// </summary>
	enum PersonalWallFilter
	{
		All,
		Friend,
		Dojo,
		News
	}

	/// <summary>
	/// Must equal the number of PersonalWallFilter values, because it sizes subFilterTabs and
	/// bounds the highlight loop.
	/// </summary>
	const int SUB_FILTER_COUNT = 4;
	/// <summary>
	/// Shortens the DragSnap travel by tabSize / 1.5, which is about 53.3 units.
	/// </summary>
	const float tabSize = 80f;
	static Dictionary<string, int> js;

	/// <summary>
	/// Set in Enter. It selects which MessageManager fetch runs, where posts go, and whether the
	/// sort filter applies.
	/// </summary>
	WallFilter wallFilter = WallFilter.Personal;
	MessageWallFilter mainFilter = MessageWallFilter.MessageWall;
	PersonalWallFilter personalFilter = PersonalWallFilter.All;

	GameObject[] subFilterTabs = new GameObject[SUB_FILTER_COUNT];

	GameObject personalWall;
	GameObject friendWall;
	UILabel friendName;
	GameObject dojoWall;
	UILabel dojoName;
	UIPanel messageWallPnl;
	BoxCollider messageWallCollider;
	Vector3 origColliderSize;
	Vector3 origPosition;
	Vector4 origClipping;
	/// <summary>
	/// On the personal wall, ResetMessagePanel applies this fixed position and clip range. The
	/// other walls restore the values captured in Initialize.
	/// </summary>
	Vector3 personalMsgPos = new Vector3(170f, 125f, 0f);
	Vector4 personalMsgClip = new Vector4(250f, -170f, 510f , 325f);

	GameObject notificationCircle;
	UILabel notificationLbl;
	UILabel noMessageLbl;
	UILabel inputLabel;
	UILabel friendInputLabel;
	UILabel dojoInputLabel;

	UITable messageGrid;
	UIPanel messagePanel;
	UIDraggablePanel messageDrgPanel;

	GameObject tabOffBattleLog;
	GameObject tabOnBattleLog;

	GameObject tabOffMessageWall;
	GameObject tabOnMessageWall;

	GameObject subFilterParent;
	
	/// <summary>
	/// Set to true while GetMessageCo runs. Fetch requests made in that time are dropped, not
	/// queued.
	/// </summary>
	bool messagePullLock = false;
	/// <summary>
	/// Set to true before SendMessageCo starts and cleared when its reply arrives, so a second post
	/// is ignored until then.
	/// </summary>
	bool messageSendLock = false;

	Vector3 origMsgPos;
	Vector4 origMsgClip;

	DragSnap drgSnpScript;
	#endregion

	#region reimplemented methods
	public override void Initialize()
	{
		UIUtils.AssignLayerRecursively(transform, 17);
		messageWallPnl = transform.FindChild("tbl_message_wall").GetComponent<UIPanel>();
		messageWallCollider = messageWallPnl.GetComponent<BoxCollider>();
		origColliderSize = messageWallCollider.size;
		drgSnpScript = messageWallPnl.GetComponent<DragSnap>();
		// The absolute width is doubled before the clip is built. For example, a width of 300
		// gives dimension.x 600 and clipRange (400, 5, 560, height).
		Vector2 dimension = UIUtils.GetWidgetAbsoluteDimensions(messageWallPnl.transform);
		dimension.x *= 2f;
		messageWallPnl.clipRange = new Vector4(dimension.x/2 + 100f, 5f, dimension.x - 40f, dimension.y);
		// Captured after the clip above is set, so ResetMainPanel restores this computed clip
		// rather than the scene's value.
		origPosition = messageWallPnl.transform.localPosition;
		origClipping = messageWallPnl.clipRange;

		personalWall = transform.FindChild("tbl_message_wall/wall_personal").gameObject;
		friendWall = transform.FindChild("tbl_message_wall/wall_friends").gameObject;
		friendName = friendWall.transform.FindChild("lbl_friend's_wall").GetComponent<UILabel>();
		dojoWall = transform.FindChild("tbl_message_wall/wall_dojo").gameObject;
		dojoName = dojoWall.transform.FindChild("lbl_dojo_wall").GetComponent<UILabel>();
		noMessageLbl = transform.FindChild("tbl_message_wall/lbl_no_messages/lbl_no_messages").GetComponent<UILabel>();
		notificationCircle = transform.FindChild("tbl_message_wall/btn_mail_tab/spr_notification").gameObject;
		notificationLbl = notificationCircle.transform.FindChild("lbl_countNotification").GetComponent<UILabel>();
		friendInputLabel = friendWall.transform.FindChild("input_message_input/lbl_message_label").GetComponent<UILabel>();
		dojoInputLabel = dojoWall.transform.FindChild("input_message_input/lbl_message_label").GetComponent<UILabel>();
		messagePanel = transform.FindChild("tbl_message_wall/pnl_wall_messages").GetComponent<UIPanel>();
		messageDrgPanel = messagePanel.GetComponent<UIDraggablePanel>();
		messageGrid = messagePanel.GetComponentInChildren<UITable>();
		messageGrid.sorted = false;
		messageGrid.sortedReverse = true;
		// Captured after the table settings are applied. ResetMessagePanel returns to these values
		// for the friend and dojo walls.
		origMsgPos = messagePanel.transform.localPosition;
		origMsgClip = messagePanel.clipRange;

		tabOffBattleLog = transform.FindChild("tbl_message_wall/btn_tab_battle_log/spr_middle_grey_off").gameObject;
		tabOnBattleLog = transform.FindChild("tbl_message_wall/btn_tab_battle_log/spr_middle_grey_on").gameObject;
		tabOffMessageWall = transform.FindChild("tbl_message_wall/btn_tab_message_wall/spr_middle_grey_off").gameObject;
		tabOnMessageWall = transform.FindChild("tbl_message_wall/btn_tab_message_wall/spr_middle_grey_on").gameObject;

		subFilterParent = transform.FindChild("tbl_message_wall/wall_personal/sort_btns").gameObject;
		// Slots follow the PersonalWallFilter values, not the order of the lookups: All 0, Friend
		// 1, Dojo 2, News 3.
		subFilterTabs[0] = subFilterParent.transform.FindChild("btn_sort_show_all").gameObject;
		subFilterTabs[2] = subFilterParent.transform.FindChild("btn_sort_dojo").gameObject;
		subFilterTabs[3] = subFilterParent.transform.FindChild("btn_sort_news").gameObject;
		subFilterTabs[1] = subFilterParent.transform.FindChild("btn_sort_friends").gameObject;

		// This is the same component as drgSnpScript. Its points are set as follows: startPoint is
		// the current position and posMidPoint is 20 units right of it; endPoint is start.x +
		// dimension.x/2 - tabSize/1.5 (width 300 gives start.x + 246.7), and negMidPoint is 20
		// units left of endPoint.
		DragSnap tempDragSnap = messageWallPnl.GetComponent<DragSnap>();
		tempDragSnap.startPoint = tempDragSnap.transform.localPosition;
		tempDragSnap.posMidPoint = tempDragSnap.startPoint;
		tempDragSnap.posMidPoint.x += 20f;
		tempDragSnap.endPoint = tempDragSnap.startPoint;
		tempDragSnap.endPoint.x += dimension.x/2 - tabSize / 1.5f;
		tempDragSnap.negMidPoint = tempDragSnap.endPoint;
		tempDragSnap.negMidPoint.x -= 20f;

		// The menu stays hidden until Enter switches it back on.
		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}

	/// <summary>
	/// opParams is expected to be "personal", "friend" or "dojo". Any other value shows the whole
	/// menu but switches no wall and starts no check.
	/// </summary>
	public override void Enter(string opParams)
	{
		UIUtils.SetUIWidgetRecursively(gameObject, true);
		UIUtils.SetUIWidgetRecursively(noMessageLbl.gameObject, false);
		// mainFilter is not reset in Exit, so the tab sprites show the tab that was selected on
		// the previous visit.
		if (mainFilter == MessageWallFilter.MessageWall)
		{
			UIUtils.SetUIWidgetRecursively(tabOffMessageWall, false);
			UIUtils.SetUIWidgetRecursively(tabOnBattleLog, false);
		}
		else
		{
			UIUtils.SetUIWidgetRecursively(tabOnMessageWall, false);
			UIUtils.SetUIWidgetRecursively(tabOffBattleLog, false);
		}
		// The badge starts hidden. CheckMessagesCo shows it only when the new-message count is
		// above zero.
		UIUtils.SetUIWidgetRecursively(notificationCircle, false);

		switch (opParams)
		{
			case "personal":
				wallFilter = WallFilter.Personal;
				// The personal wall always reopens on the All sort.
				personalFilter = PersonalWallFilter.All;
				UIUtils.SetUIWidgetRecursively(personalWall, true);
				UIUtils.SetUIWidgetRecursively(friendWall, false);
				UIUtils.SetUIWidgetRecursively(dojoWall, false);
				StartCoroutine(CheckMessagesCo());
				break;
			case "friend":
				wallFilter = WallFilter.Friend;
				UIUtils.SetUIWidgetRecursively(notificationCircle, false);
				UIUtils.SetUIWidgetRecursively(personalWall, false);
				UIUtils.SetUIWidgetRecursively(friendWall, true);
				UIUtils.SetUIWidgetRecursively(dojoWall, false);
				// inputLabel is assigned only on the friend and dojo walls, which are the two
				// targets SendMessageCo posts to.
				inputLabel = friendInputLabel;
				if (Globals.cachedPlayer != null && Globals.cachedPlayer.playerData != null)
				{
					// The id of this same cachedPlayer is the target for friend-wall fetches and
					// posts.
					friendName.text = Globals.cachedPlayer.playerData.name;
				}
				// Hides the battle-log tab's button object and the sort buttons. These only apply
				// to the personal wall.
				UIUtils.SetUIWidgetRecursively(tabOnBattleLog.transform.parent.gameObject, false);
				UIUtils.SetUIWidgetRecursively(subFilterParent, false);
				break;
			case "dojo":
				wallFilter = WallFilter.Dojo;
				UIUtils.SetUIWidgetRecursively(notificationCircle, false);
				UIUtils.SetUIWidgetRecursively(personalWall, false);
				UIUtils.SetUIWidgetRecursively(friendWall, false);
				UIUtils.SetUIWidgetRecursively(dojoWall, true);
				inputLabel = dojoInputLabel;
				if (Globals.cachedPlayer != null && Globals.cachedPlayer.dojoData != null)
				{
					dojoName.text = Globals.cachedPlayer.dojoData.name;
				}
				UIUtils.SetUIWidgetRecursively(tabOnBattleLog.transform.parent.gameObject, false);
				UIUtils.SetUIWidgetRecursively(subFilterParent, false);
				// For the dojo wall, CheckMessagesCo calls CheckNewDojoMessages instead of
				// CheckNewMessages.
				StartCoroutine(CheckMessagesCo());
				break;
		}
		isShowing = true;
		Bark.Event(new string[] { "PLAYER", "MESSAGEWALL", "ENTER", DateTime.UtcNow.ToString() });
	}

	/// <summary>
	/// Triggers a fetch. SendMessageCo also calls this to refresh the wall after a post is
	/// answered.
	/// </summary>
	public void OnSnap()
	{
		GetMessages();
	}

	public override void Update() { }

	public override void Exit()
	{
		isShowing = false;
		ResetMainPanel();
		// Removes the rows so the next visit starts empty until its first fetch completes.
		UIUtils.DestroyChildren(messageGrid.transform);
		Bark.Event(new string[] { "PLAYER", "MESSAGEWALL", "EXIT", DateTime.UtcNow.ToString() });
		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}

	/// <summary>
	/// Events are told apart by the sender object's name. Reply, profile and challenge buttons
	/// carry the data set in GetMessageCo as their event message.
	/// </summary>
	public override void ReceiveEvent(MenuEventParam param)
	{
		if (param.eventType == MenuEvents.FilterSet)
		{
			if(param.sender.name == "btn_tab_battle_log")
			{
				mainFilter = MessageWallFilter.BattleLog;
				UIUtils.SetUIWidgetRecursively(tabOnBattleLog, true);
				UIUtils.SetUIWidgetRecursively(tabOffBattleLog, false);
				UIUtils.SetUIWidgetRecursively(tabOnMessageWall, false);
				UIUtils.SetUIWidgetRecursively(tabOffMessageWall, true);
			}
			else if (param.sender.name == "btn_tab_message_wall")
			{
				mainFilter = MessageWallFilter.MessageWall;

				// Only the personal wall toggles the battle-log tab sprites, since Enter hides
				// that button on the other walls.
				if(wallFilter == WallFilter.Personal)
				{
					UIUtils.SetUIWidgetRecursively(tabOnBattleLog, false);
					UIUtils.SetUIWidgetRecursively(tabOffBattleLog, true);
				}
				UIUtils.SetUIWidgetRecursively(tabOnMessageWall, true);
				UIUtils.SetUIWidgetRecursively(tabOffMessageWall, false);
			}
			// Refetches after either tab is pressed, even if the tab was already selected.
			GetMessages();
		}
		else if (param.eventType == MenuEvents.ButtonClicked)
		{
			string msgPostText = string.Empty;
			if(inputLabel != null)
			{
				// Spaces are removed before the length check. For example, " a " becomes "a" with
				// length 1, which triggers the too-short popup.
				msgPostText = inputLabel.text.Replace(" ", string.Empty);
			}

			// Posting is refused while a send is pending or while the label still shows the
			// placeholder text.
			if (param.sender.name == "btn_post" && !messageSendLock && !inputLabel.text.Equals("Press to type..."))
			{
				// On the dojo wall, a rank below MASTER blocks posting. This check runs before the
				// length check.
				if (wallFilter == WallFilter.Dojo && Globals.Player.Data.dojoRank < NWDojoData.DojoRank.MASTER)
				{
					PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, Localization.instance.Localize("ID_NOTICE"), Localization.instance.Localize("ID_DOJO_WALL_POST_WARNING"));
				}
				else if (string.IsNullOrEmpty(inputLabel.text) || msgPostText.Length < 2)
				{
					PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, Localization.instance.Localize("ID_NOTICE"), Localization.instance.Localize("ID_SHORT_WALL_POST"));
				}
				else
				{
					messageSendLock = true;
					StartCoroutine(SendMessageCo());
                }
			}
			else if (param.sender.name == "btn_reply")
			{
				// GetMessageCo sets "gift|<senderID>" on claim buttons, which opens the inventory.
				// Plain sender ids open the profile with a "friend_reply|" prefix.
				if (param.eventMessage.Contains("gift"))
				{
					MenuManager.Instance.ShowMenu(MenusToDisplay.TempInventory, string.Empty);
				}
				else
				{
					string message = "friend_reply|" + param.eventMessage;
					MenuManager.Instance.ShowMenu(MenusToDisplay.PlayerProfile, message);
				}
			}
			else if (param.sender.name == "btn_challenge")
			{
				// The event message has the form "battle|<refID>|<messageId>", as built in
				// GetMessageCo.
				StartCoroutine(RetaliateCo(param.eventMessage));
			}
			else if (param.sender.name == "btn_profile")
			{
				string msg = "challenger|" + param.eventMessage;
				MenuManager.Instance.ShowMenu(MenusToDisplay.PlayerProfile, msg);
			}
			else if (param.sender.name == "btn_sort_show_all")
			{
				// The sort buttons change personalFilter and refetch. DrawMessageWallTabs then
				// moves the highlight.
				personalFilter = PersonalWallFilter.All;
				GetMessages();
			}
			else if (param.sender.name == "btn_sort_friends")
			{
				personalFilter = PersonalWallFilter.Friend;
				GetMessages();
			}
			else if (param.sender.name == "btn_sort_dojo")
			{
				personalFilter = PersonalWallFilter.Dojo;
				GetMessages();
			}
			else if (param.sender.name == "btn_sort_news")
			{
				personalFilter = PersonalWallFilter.News;
				GetMessages();
			}
		}
	}
	#endregion

	#region custom methods
	/// <summary>
	/// Returns the sliding wall to the position, clip and collider size captured in Initialize, and
	/// marks DragSnap as at its start.
	/// </summary>
	void ResetMainPanel()
	{
		messageWallPnl.GetComponent<UIDraggablePanel>().ResetPosition();
		drgSnpScript.atStart = true;
		messageWallPnl.clipRange = origClipping;
		messageWallCollider.size = origColliderSize;
		messageWallPnl.transform.localPosition = origPosition;
	}

	/// <summary>
	/// Runs only after a fetch reply arrives, so the old rows stay visible while waiting. Dragging
	/// is disabled while the clip and position change, then enabled again.
	/// </summary>
	void ResetMessagePanel()
	{
		messageDrgPanel.StopDragging();
		messageDrgPanel.enabled = false;
		UIUtils.DestroyChildren(messageGrid.transform);
		if (wallFilter == WallFilter.Personal)
		{
			messagePanel.clipRange = personalMsgClip;
			messagePanel.transform.localPosition = personalMsgPos;
		}
		else
		{
			messagePanel.clipRange = origMsgClip;
			messagePanel.transform.localPosition = origMsgPos;
		}
		messageDrgPanel.enabled = true;
	}

	/// <summary>
	/// Does nothing on the friend wall. Otherwise it polls replyReceived once per end of frame,
	/// then shows or hides the badge. When there are new messages, it also picks the starting tab
	/// from showBattleLog.
	/// </summary>
	IEnumerator CheckMessagesCo()
	{
		if (wallFilter != WallFilter.Friend)
		{
			NWCheckNewWallMessages checkObj = null;
			if (wallFilter == WallFilter.Personal)
			{
				checkObj = MessageManager.Instance.CheckNewMessages();
			}
			else
			{
				checkObj = MessageManager.Instance.CheckNewDojoMessages();
			}

			while (!checkObj.replyReceived)
			{
				yield return Globals.waitForEndOfFrame;
			}

			if (MessageManager.Instance.GetNewMessagesAmount() > 0)
			{
				// The GameObject is activated as well as its widgets switched on.
				notificationCircle.gameObject.SetActive(true);
				UIUtils.SetUIWidgetRecursively(notificationCircle, true);
				notificationLbl.text = MessageManager.Instance.GetNewMessagesAmount().ToString();
				if (checkObj.showBattleLog)
				{
					mainFilter = MessageWallFilter.BattleLog;
					UIUtils.SetUIWidgetRecursively(tabOnBattleLog, true);
					UIUtils.SetUIWidgetRecursively(tabOffBattleLog, false);
					UIUtils.SetUIWidgetRecursively(tabOnMessageWall, false);
					UIUtils.SetUIWidgetRecursively(tabOffMessageWall, true);
				}
				else
				{
					mainFilter = MessageWallFilter.MessageWall;
					UIUtils.SetUIWidgetRecursively(tabOnBattleLog, false);
					UIUtils.SetUIWidgetRecursively(tabOffBattleLog, true);
					UIUtils.SetUIWidgetRecursively(tabOnMessageWall, true);
					UIUtils.SetUIWidgetRecursively(tabOffMessageWall, false);
				}
			}
			else
			{
				notificationCircle.gameObject.SetActive(false);
				UIUtils.SetUIWidgetRecursively(notificationCircle, false);
			}
		}
		yield return Globals.waitForEndOfFrame;
	}

	void GetMessages()
	{
		if (!messagePullLock)
		{
			messagePullLock = true;
			StartCoroutine(GetMessageCo());
		}
	}

	/// <summary>
	/// Starts the request for the current wall. Fetching the personal wall clears the new-message
	/// count and the badge before the reply arrives. The tabs are redrawn, the coroutine waits for
	/// the reply, and then it rebuilds the rows from boardMessages.
	/// </summary>
	IEnumerator GetMessageCo()
	{
		NWReceiveWallMessages getMessagesObj = null;
		if (wallFilter == WallFilter.Personal)
		{
			getMessagesObj = MessageManager.Instance.ReceivePersonalMessages();
			MessageManager.Instance.SetNewMessagesAmount(0);
			UIUtils.SetUIWidgetRecursively(notificationCircle, false);
		}
		else if(wallFilter == WallFilter.Friend)
		{
			getMessagesObj = MessageManager.Instance.ReceiveFriendMessages(Globals.cachedPlayer.playerData._id);
		}
		else if (wallFilter == WallFilter.Dojo)
		{
			getMessagesObj = MessageManager.Instance.ReceiveClanMessages();
		}
		// Tabs are redrawn before waiting, so the sort-button highlight changes right away.
		DrawMessageWallTabs();
		while (!getMessagesObj.replyReceived)
		{
			yield return Globals.waitForEndOfFrame;
		}
		ResetMessagePanel();
		yield return Globals.waitForEndOfFrame;
		// The results are looked up by the reply's refID string. RetaliateCo later uses the same
		// key to find a battle message.
		if (MessageManager.Instance.boardMessages[getMessagesObj.refID.ToString()].messageList.Count > 0)
		{
			int messageCount = 0;
			List<NWWallMessageReceived> messageList = MessageManager.Instance.boardMessages[getMessagesObj.refID.ToString()].messageList;
			for (int i = 0; i < messageList.Count; i++)
			{
				if (MainFilterApplies(messageList[i].message.type))
				{
					// The sort filter applies only on the personal wall; the other walls skip
					// MessageFilterApplies entirely.
					if (wallFilter != WallFilter.Personal || MessageFilterApplies(messageList[i].message.senderID))
					{
						messageCount++;
						if (mainFilter == MessageWallFilter.MessageWall)
						{
							// Each row receives the message's send time in ticks. It is placed at
							// half its relative width on x, and the table repositions it later.
							GameObject messageBox = UIUtils.LoadUIPrefab("UI/NW_UI_MESSAGE_WALL_BOX", messageGrid.transform, Vector3.zero, Vector3.one, messageList[i].message.dateSent.Ticks.ToString());
							Vector2 messageBoxDimensions = UIUtils.CalculateRelativeSize(messageBox);
							messageBox.transform.localPosition = new Vector3(messageBoxDimensions.x / 2, 0f, 0f);
							messageBox.transform.FindChild("lbl_date").GetComponent<UILabel>().text = messageList[i].message.dateSent.ToShortDateString();
							messageBox.transform.FindChild("lbl_name_receipient").GetComponent<UILabel>().text = messageList[i].senderName;
							// A message containing this key is split on '|'. The first part is the
							// localization format, and the second part is inserted into it.
							// Without a second part, the prefab's label text is left as is.
							if (messageList[i].message.message.Contains("ID_DOJO_REQUEST"))
							{
								string[] splitParams = messageList[i].message.message.Split('|');
								if (splitParams.Length > 1)
								{
									messageBox.transform.FindChild("lbl_message").GetComponent<UILabel>().text = string.Format(Localization.instance.Localize(splitParams[0]), splitParams[1]);
								}
							}
							else
							{
								messageBox.transform.FindChild("lbl_message").GetComponent<UILabel>().text = Localization.instance.Localize(messageList[i].message.message);
							}
							EventButton evntBtn = messageBox.transform.FindChild("btn_reply").GetComponent<EventButton>();
							// The reply button is removed for the player's own messages and for
							// plain messages from the system sender. Battle types never reach this
							// branch, because MainFilterApplies excludes them.
							if (messageList[i].message.senderID == Globals.Player.Data._id || (messageList[i].message.senderID == Globals.MongoGlobals.systemMsgID && messageList[i].message.type == WallMessageType.Message))
							{
								Destroy(evntBtn.gameObject);
							}
							else if (messageList[i].message.type == WallMessageType.Gift)
							{
								UILabel buttonLabel = evntBtn.GetComponentInChildren<UILabel>();
								Destroy(evntBtn.transform.FindChild("spr_reply").gameObject);
								buttonLabel.text = "CLAIM";
								evntBtn.SetEventMessage("gift" + "|" + messageList[i].message.senderID.ToString());
							}
							else if (messageList[i].message.type == WallMessageType.Message)
							{
								evntBtn.SetEventMessage(messageList[i].message.senderID.ToString());
								Destroy(evntBtn.transform.FindChild("spr_reply_gift").gameObject);
							}
						}
						else if (mainFilter == MessageWallFilter.BattleLog)
						{
							GameObject messageBox = UIUtils.LoadUIPrefab("UI/NW_UI_MESSAGE_WALL_BATTLE_LOG", messageGrid.transform, Vector3.zero, Vector3.one, messageList[i].message.dateSent.Ticks.ToString());
							Vector2 messageBoxDimensions = UIUtils.CalculateRelativeSize(messageBox);
							messageBox.transform.localPosition = new Vector3(messageBoxDimensions.x / 2, 0f, 0f);
							messageBox.transform.FindChild("btn_profile").GetComponent<EventButton>().SetEventMessage(messageList[i].message.senderID.ToString());
							messageBox.transform.FindChild("lbl_date").GetComponent<UILabel>().text = messageList[i].message.dateSent.ToShortDateString();
							messageBox.transform.FindChild("lbl_name").GetComponent<UILabel>().text = messageList[i].senderName;
							// The dojo name is shown only when the opponent's dojo is at MASTER
							// rank or above. Otherwise the label is blanked and the dojo image
							// hidden.
							if (!string.IsNullOrEmpty(messageList[i].message.oppDojoName) && messageList[i].message.oppDojoRank >= NWDojoData.DojoRank.MASTER)
							{
								messageBox.transform.FindChild("lbl_dojo_name").GetComponent<UILabel>().text = messageList[i].message.oppDojoName.ToString();
							}
							else
							{
								messageBox.transform.FindChild("lbl_dojo_name").GetComponent<UILabel>().text = string.Empty;
								UIUtils.SetUIWidgetRecursively(messageBox.transform.FindChild("spr_img_dojo").gameObject, false);
							}
							// The first field decides win or loss, and the second field is the
							// amount shown. For example, "win|25" shows "+25", while any other
							// first field with 12 shows "12" with no sign.
							string[] messageParams = messageList[i].message.message.Split('|');
							if (messageParams[0] == "win")
							{
								UIUtils.SetUIWidgetRecursively(messageBox.transform.FindChild("lbl_you_lost").gameObject, false);
								UIUtils.SetUIWidgetRecursively(messageBox.transform.FindChild("lbl_np#_lost").gameObject, false);
								messageBox.transform.FindChild("lbl_np#_win").GetComponent<UILabel>().text = "+" + messageParams[1];
							}
							else 
							{
								UIUtils.SetUIWidgetRecursively(messageBox.transform.FindChild("lbl_you_win").gameObject, false);
								UIUtils.SetUIWidgetRecursively(messageBox.transform.FindChild("lbl_np#_win").gameObject, false);
								messageBox.transform.FindChild("lbl_np#_lost").GetComponent<UILabel>().text = messageParams[1];
							}
							EventButton evntBtn = messageBox.transform.FindChild("btn_challenge").GetComponent<EventButton>();
							UILabel stageName = null;
							// The challenge button has three states. It is hidden while the
							// opponent is retaliating, shown disabled with the greyed labels if
							// already retaliated, and otherwise shown active with the retaliation
							// data.
							if(messageList[i].message.oppIsRetaliating)
							{
								UIUtils.SetUIWidgetRecursively(evntBtn.gameObject, false);
							}
							else if (messageList[i].message.hasRetaliated)
							{
								evntBtn.enabled = false;
								stageName = evntBtn.transform.FindChild("lbl_stage_name_disabled").GetComponent<UILabel>();
								UIUtils.SetUIWidgetRecursively(evntBtn.transform.FindChild("lbl_date").gameObject, false);
								UIUtils.SetUIWidgetRecursively(evntBtn.transform.FindChild("lbl_stage_name").gameObject, false);
								UIUtils.SetUIWidgetRecursively(evntBtn.transform.FindChild("spr_btn_red").gameObject, false);
							}
							else
							{
								// RetaliateCo splits this string on '|' and reads the refID and
								// message id from it.
								evntBtn.SetEventMessage("battle" + "|" + getMessagesObj.refID.ToString() + "|" + messageList[i].message._id.ToString());
								stageName = evntBtn.transform.FindChild("lbl_stage_name").GetComponent<UILabel>();
								UIUtils.SetUIWidgetRecursively(evntBtn.transform.FindChild("lbl_date_disabled").gameObject, false);
								UIUtils.SetUIWidgetRecursively(evntBtn.transform.FindChild("lbl_stage_name_disabled").gameObject, false);
								UIUtils.SetUIWidgetRecursively(evntBtn.transform.FindChild("spr_btn_red_disabled").gameObject, false);
							}

							if(stageName != null)
							{
								// The label uses the first theme that contains the challenge's
								// level, followed by the 1-based level number. For example, level
								// index 2 gives "<theme name> 3". If no theme matches, the prefab
								// text stays.
								foreach (NWRefThemeData theme in Globals.GetCurrentThemeRefs())
								{
									bool nameFound = false;
									for (int j = 0; j < theme.levels.Count; j++)
									{
										if (theme.levels[j].levelID == messageList[i].message.challengeID)
										{
											stageName.text = theme.name + " " + (j + 1).ToString();
											nameFound = true;
											break;
										}
									}
									if (nameFound)
									{
										break;
									}
								}
							}
						}
					}
				}
			}
			// The table is repositioned only when rows were added. Otherwise the no-messages label
			// is shown, even though the board had entries that were all filtered out.
			if(messageCount > 0)
			{
				messageGrid.repositionNow = true;
				UIUtils.SetUIWidgetRecursively(noMessageLbl.gameObject, false);
			}
			else
			{
				UIUtils.SetUIWidgetRecursively(noMessageLbl.gameObject, true);
			}
		}
		else
		{
			UIUtils.SetUIWidgetRecursively(noMessageLbl.gameObject, true);
		}
		// Released after both the populated and empty branches, so the next GetMessages call can
		// start a fetch.
		messagePullLock = false;
	}

	/// <summary>
	/// Friend posts go to the viewed player's id, and every other wall posts to the player's own
	/// dojoID. The text is passed through SwearWordFilter first, and the input is cleared before
	/// the reply arrives.
	/// </summary>
	IEnumerator SendMessageCo()
	{
		NWSendWallMessage sendMsgObj = null;
		if (wallFilter == WallFilter.Friend)
		{
			sendMsgObj = MessageManager.Instance.SendWallMessage(Globals.cachedPlayer.playerData._id, ObjectId.Empty, SwearWordFilter.Instance.FilterString(inputLabel.text));
		}
		else
		{
			sendMsgObj = MessageManager.Instance.SendWallMessage(Globals.Player.Data.dojoID, ObjectId.Empty, SwearWordFilter.Instance.FilterString(inputLabel.text));
		}
		inputLabel.text = string.Empty;
		while (!sendMsgObj.replyReceived)
		{
			yield return Globals.waitForEndOfFrame;
		}
		// The refresh goes through GetMessages, so it is dropped if a fetch is already running.
		messageSendLock = false;

		OnSnap();
	}

	/// <summary>
	/// Returns true only on the personal wall, when the sender matches the chosen sort. All accepts
	/// every sender, Friend and Dojo ask their managers, and News matches the system sender id.
	/// </summary>
	bool MessageFilterApplies(ObjectId senderID)
	{
		if (wallFilter == WallFilter.Personal)
		{
			if (personalFilter == PersonalWallFilter.All
				|| (personalFilter == PersonalWallFilter.Friend && FriendManager.Instance.IsFriend(senderID))
				|| (personalFilter == PersonalWallFilter.Dojo && DojoManager.Instance.IsDojoMember(senderID))
				|| (personalFilter == PersonalWallFilter.News && senderID == Globals.MongoGlobals.systemMsgID))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Pairs the main tab with message types: Gift and Message show on MessageWall, and Battle
	/// shows on BattleLog. All other combinations return false.
	/// </summary>
	bool MainFilterApplies(WallMessageType type)
	{
		if ((mainFilter == MessageWallFilter.MessageWall && (type == WallMessageType.Gift || type == WallMessageType.Message)) 
			|| (mainFilter == MessageWallFilter.BattleLog && type == WallMessageType.Battle))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Drag snap to open tab
	/// </summary>
	public void OpenTab()
	{
		drgSnpScript.OnClick();
	}

	/// <summary>
	/// Sort buttons show only on the personal wall's MessageWall tab. The parent is switched on
	/// recursively, then the loop hides the highlight of every tab except personalFilter's. For
	/// example, with Dojo (2), only tab 2 keeps its highlight.
	/// </summary>
	public void DrawMessageWallTabs()
	{
		if (mainFilter == MessageWallFilter.MessageWall && wallFilter == WallFilter.Personal)
		{
			UIUtils.SetUIWidgetRecursively(subFilterParent, true);
			for (int i = 0; i < SUB_FILTER_COUNT; i++)
			{
				if (i != (int)personalFilter)
				{
					UIUtils.SetUIWidgetRecursively(subFilterTabs[i].transform.FindChild("spr_whitebox_on").gameObject, false);
				}
			}
		}
		else
		{
			UIUtils.SetUIWidgetRecursively(subFilterParent, false);
		}
	}

	/// <summary>
	/// The label is always updated, but the badge is shown only while the menu is showing.
	/// </summary>
	public void SetNotificationCount(int newMessageCount)
	{
		notificationLbl.text = newMessageCount.ToString();
		if (isShowing)
		{
			UIUtils.SetUIWidgetRecursively(notificationCircle, true);
		}
	}

	/// <summary>
	/// data[1] is the boardMessages key and data[2] is the message id. The matching message's oppID
	/// and challengeID are sent, then the coroutine waits for isDone. On success, it either reports
	/// a shielded opponent or opens the opponent's stage.
	/// </summary>
	IEnumerator RetaliateCo(string paramEventMsg)
	{
		NWGetRetaliateOpponent getRetaliateOpp = new NWGetRetaliateOpponent();
		string[] data = paramEventMsg.Split('|');
		foreach (NWWallMessageReceived message in MessageManager.Instance.boardMessages[data[1]].messageList)
		{
			if(message.message._id == ObjectId.Parse(data[2]))
			{
				getRetaliateOpp.Send(message.message.oppID, message.message.challengeID);
				break;
			}
		}

		while(!getRetaliateOpp.isDone)
		{
			yield return Globals.waitForEndOfFrame;
		}

		if(getRetaliateOpp.success)
		{
			// A shielded opponent clears Globals.multiplayerOpponent and shows a popup instead of
			// opening the stage.
			if(Globals.multiplayerOpponent.isShielded)
			{
				Globals.multiplayerOpponent = null;
				PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, "Challenge Opponent", "This opponent is currently shielded! Try challenging again later!");
			}
			else
			{
				// The indices of the opponent stage's challengeID become the current theme and
				// level. For example, a match at theme 1, level 4 sets currentThemeIndex 1 and
				// currentLevel 4 before the RandomOpponent menu opens with the original event
				// message.
				for (int i = 0; i < Globals.GetCurrentThemeRefs().Count; i++)
				{
					for (int j = 0; j < Globals.GetCurrentThemeRefs()[i].levels.Count; j++)
					{
						if(Globals.GetCurrentThemeRefs()[i].levels[j].levelID == Globals.multiplayerOpponent.oppStageData.challengeID)
						{
							Globals.currentThemeIndex = i;
							Globals.currentLevel = j;
							MainMenu.avatarStage.ShowOpponentStageMirror(false);
							MenuManager.Instance.ShowMenu(MenusToDisplay.RandomOpponent, paramEventMsg);
							break;
						}
					}
				}
			}
		}
		else
		{
			PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, "Server Error", "There was a server error! Try again!");
		}
	}
	#endregion
}
