/*
 * Runs a settings screen that caches its child widgets once, shows them on Enter and hides them on
 * Exit. It routes menu events to several actions: toggling music and sound effects, connecting or
 * disconnecting Facebook through one shared retriever object, focusing the name editor, and
 * showing, hiding or submitting a friend-code popup. Music and sound choices go into Globals and
 * are persisted as 1 or 0 in PlayerPrefs, and DrawButtons repaints every toggle from those flags
 * and the Facebook session. Name changes and code redemption send a request object and poll it
 * each end of frame until it finishes. Initialize must run before Enter.
 */
using UnityEngine;
using Ixnonex.NinjaWarrior;
using System.Collections;
using System.Collections.Generic;

public class Menu_Setting : Menu_Base
{
    /// <summary>
    /// Static, so the retriever GameObject is shared by every instance of this menu; it is created
    /// on the first Facebook button press and reused afterwards.
    /// </summary>
    private static GameObject facebookFriendRetriever = null;
    private GameObject btnMusicOn;
    private GameObject btnMusicOff;
    private GameObject btnSFXOn;
    private GameObject btnSFXOff;
    private GameObject btnFacebookOn;
    private GameObject btnFacebookOff;
    private UILabel lblPlayerName;
    private UIInput playerNameInput;
    private GameObject changeNameButton;
    private GameObject redeemFriendCodePopup;
    private UIInput friendCodeInput;

    public override void Initialize()
    {
        // Paths are relative to this menu's transform; if a child is missing, FindChild gives null
        // and the following .gameObject or GetComponent access throws.
        Transform settingBtnRoot = transform.FindChild("setting_box/setting_buttons");

        this.btnMusicOn = settingBtnRoot.FindChild("btn_music_on").gameObject;
        this.btnMusicOff = settingBtnRoot.FindChild("btn_music_off").gameObject;
        this.btnSFXOn = settingBtnRoot.FindChild("btn_sound_effect_on").gameObject;
        this.btnSFXOff = settingBtnRoot.FindChild("btn_sound_effect_off").gameObject;
        this.btnFacebookOn = settingBtnRoot.FindChild("btn_facebook_connect").gameObject;
        this.btnFacebookOff = settingBtnRoot.FindChild("btn_facebook_disconnect").gameObject;
        this.lblPlayerName = transform.FindChild("setting_box/setting_buttons/lbl_player_username").GetComponent<UILabel>();
	    this.playerNameInput = this.lblPlayerName.GetComponent<UIInput>();
	    this.changeNameButton = transform.FindChild ("setting_box/setting_buttons/btn_edit_username").gameObject;
	    this.redeemFriendCodePopup = transform.FindChild ("pnl_redeem_friendcode").gameObject;
	    this.friendCodeInput = redeemFriendCodePopup.transform.FindChild ("input_friendcode_field").GetComponent<UIInput>();

        // The whole tree starts hidden and stays so until Enter.
        UIUtils.SetUIWidgetRecursively(this.gameObject, false);
    }

    public override void Enter(string opParams)
    {	
        UIUtils.SetUIWidgetRecursively(this.gameObject, true);
	    // The recursive enable above also turns on the friend-code popup, so it is hidden again
	    // here; it only opens on a ShowObj event.
	    UIUtils.SetUIWidgetRecursively(this.redeemFriendCodePopup, false);
        DrawButtons();

        // Refreshed on every entry so the label matches the stored player name.
        this.lblPlayerName.text = Globals.Player.Data.name;

        TopBar.instance.ShowBanner(true);
        TopBar.instance.SetBannerText(Localization.instance.Localize("ID_SETTINGS_HEADER"));
	    Bark.Event(new string[] { "PLAYER", "SETTINGS", "ENTER", System.DateTime.UtcNow.ToString() });
    }

    public override void Update()
    {
    }

    public override void Exit()
    {
	    Bark.Event(new string[] { "PLAYER", "SETTINGS", "EXIT", System.DateTime.UtcNow.ToString() });

        UIUtils.SetUIWidgetRecursively(this.gameObject, false);
    }

    public override void ReceiveEvent(MenuEventParam param)
    {
        // The click sound plays for every event type, including ShowObj, HideObj and
        // TextSubmitted.
        AudioController.Play("MenuClick");
        if (param.eventType == MenuEvents.ButtonClicked)
        {
            if (param.sender.name == "btn_facebook_connect")
            {
                FacebookFriendRetriever frr = null;
                // First use creates the holder object and adds the component; later presses fetch
                // the same component instead of adding another.
                if (Menu_Setting.facebookFriendRetriever == null)
                {
                    Menu_Setting.facebookFriendRetriever = new GameObject("FacebookFriendRetriever");
                    frr = Menu_Setting.facebookFriendRetriever.AddComponent<FacebookFriendRetriever>();
                }
                else
                {
                    frr = Menu_Setting.facebookFriendRetriever.GetComponent<FacebookFriendRetriever>();
                }

                frr.Retrieve();
            }
            else if (param.sender.name == "btn_facebook_disconnect")
            {
                FacebookFriendRetriever frr = null;
                if (Menu_Setting.facebookFriendRetriever == null)
                {
                    Menu_Setting.facebookFriendRetriever = new GameObject("FacebookFriendRetriever");
                    frr = Menu_Setting.facebookFriendRetriever.AddComponent<FacebookFriendRetriever>();
                }
                else
                {
                    frr = Menu_Setting.facebookFriendRetriever.GetComponent<FacebookFriendRetriever>();
                }

                frr.Logout();
            }
            else if (param.sender.name == "btn_gamecenter_connect" || param.sender.name == "btn_gamecenter_disconnect")
            {
	    }
	    else if (param.sender.name == "btn_music_on")
	    {	
		    // The guard makes a second press a no-op, so playing music is not restarted.
		    if (!Globals.gameMusic)
		    {
                AudioController.EnableMusic(true);
			    Globals.gameMusic = true;
                // Saved as 1 for on, 0 for off under "music"; Save writes it out immediately
                // rather than waiting for shutdown.
                PlayerPrefs.SetInt("music", 1);
                PlayerPrefs.Save();
			    AudioController.PlayMusic("Menu");
		    }
	    }
	    else if (param.sender.name == "btn_music_off")
	    {
		    if (Globals.gameMusic)
		    {
			    // The current music object is destroyed before music is disabled so the track
			    // already playing stops at once.
			    if (AudioController.GetCurrentMusic() != null)
				    Destroy(AudioController.GetCurrentMusic().gameObject);
			    AudioController.EnableMusic(false);
			    Globals.gameMusic = false;
                PlayerPrefs.SetInt("music", 0);
                PlayerPrefs.Save();
		    }
                    }
            else if (param.sender.name == "btn_sound_effect_on")
	    {	
		    if (!Globals.soundEffect)
		    {
			    Globals.soundEffect = true;
			    // Played after the flag is set, as audible feedback that sound effects are back
			    // on.
			    AudioController.Play("MenuClick");
                PlayerPrefs.SetInt("soundEffect", 1);
                PlayerPrefs.Save();
		    }
	    }
	    else if (param.sender.name == "btn_sound_effect_off")
	    {
		    if (Globals.soundEffect)
		    {
			    Globals.soundEffect = false;
                PlayerPrefs.SetInt("soundEffect", 0);
                PlayerPrefs.Save();
            }
                    }
		    else if (param.sender.gameObject == this.changeNameButton)
		    {
			    UICamera.selectedObject = this.playerNameInput.gameObject;
			    playerNameInput.SendMessage("OnSelect", true, SendMessageOptions.DontRequireReceiver);
		    }

            // Every button click ends with a redraw so the toggles reflect the new flags and
            // Facebook session.
            DrawButtons();
    }
	    else if (param.eventType == MenuEvents.ShowObj)
	    {
		    UIUtils.SetUIWidgetRecursively(this.redeemFriendCodePopup, true);
	    }
	    else if (param.eventType == MenuEvents.HideObj)
	    {
		    UIUtils.SetUIWidgetRecursively(this.redeemFriendCodePopup, false);
	    }
	    else if (param.eventType == MenuEvents.TextSubmitted)
	    {
		    // The code is read from the popup's input field, not from the event parameters.
		    OnFriendCodeSubmit (this.friendCodeInput.text);
	    }
    }

    /// <summary>
    /// Each toggle button has btn_on and btn_off children, and the two buttons of a pair show
    /// opposite children. Example: with gameMusic true, btnMusicOn shows btn_on and hides btn_off,
    /// while btnMusicOff shows btn_off and hides btn_on.
    /// </summary>
    public void DrawButtons()
    {
        UIUtils.SetUIWidgetRecursively(this.btnMusicOn.transform.FindChild("btn_on").gameObject, Globals.gameMusic);
        UIUtils.SetUIWidgetRecursively(this.btnMusicOn.transform.FindChild("btn_off").gameObject, !Globals.gameMusic);
        UIUtils.SetUIWidgetRecursively(this.btnMusicOff.transform.FindChild("btn_on").gameObject, !Globals.gameMusic);
        UIUtils.SetUIWidgetRecursively(this.btnMusicOff.transform.FindChild("btn_off").gameObject, Globals.gameMusic);
        UIUtils.SetUIWidgetRecursively(this.btnSFXOn.transform.FindChild("btn_on").gameObject, Globals.soundEffect);
        UIUtils.SetUIWidgetRecursively(this.btnSFXOn.transform.FindChild("btn_off").gameObject, !Globals.soundEffect);
        UIUtils.SetUIWidgetRecursively(this.btnSFXOff.transform.FindChild("btn_on").gameObject, !Globals.soundEffect);
        UIUtils.SetUIWidgetRecursively(this.btnSFXOff.transform.FindChild("btn_off").gameObject, Globals.soundEffect);

        // With no valid session, the connect button shows its btn_on child and the disconnect
        // button its btn_off; a valid session flips all four.
        if (!FacebookAndroid.isSessionValid())
        {
            UIUtils.SetUIWidgetRecursively(this.btnFacebookOn.transform.FindChild("btn_on").gameObject, true);
            UIUtils.SetUIWidgetRecursively(this.btnFacebookOn.transform.FindChild("btn_off").gameObject, false);
            UIUtils.SetUIWidgetRecursively(this.btnFacebookOff.transform.FindChild("btn_on").gameObject, false);
            UIUtils.SetUIWidgetRecursively(this.btnFacebookOff.transform.FindChild("btn_off").gameObject, true);
        }
        else
        {
            UIUtils.SetUIWidgetRecursively(this.btnFacebookOn.transform.FindChild("btn_on").gameObject, false);
            UIUtils.SetUIWidgetRecursively(this.btnFacebookOn.transform.FindChild("btn_off").gameObject, true);
            UIUtils.SetUIWidgetRecursively(this.btnFacebookOff.transform.FindChild("btn_on").gameObject, true);
            UIUtils.SetUIWidgetRecursively(this.btnFacebookOff.transform.FindChild("btn_off").gameObject, false);
        }
    }

    private void OnSubmit(string nameToChangeTo)
	{
		// An unchanged name is rejected with a notice before any other check, so no request is
		// sent.
		if (Globals.Player.Data.name == nameToChangeTo)
		{
			PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, Localization.instance.Localize("ID_NOTICE"), Localization.instance.Localize("ID_NAME_CHANGE_DIFFERENT"));
			return;
		}
		
		// Names shorter than two characters are rejected: "A" (length 1) shows the popup, while
		// "Al" (length 2) continues.
		if (nameToChangeTo.Length < 2)
		{
			PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, Localization.instance.Localize("ID_NOTICE"), Localization.instance.Localize("ID_NAME_CHANGE_SHORT"));
			return;
		}
		
		// The filter runs after the length check, so the filtered string is what gets sent and
		// shown.
		nameToChangeTo = SwearWordFilter.Instance.FilterString(nameToChangeTo);
		
		StartCoroutine(ChangeNameCo(nameToChangeTo));
	}
	
	private IEnumerator ChangeNameCo(string nameToChangeTo)
	{
		NWChangePlayerName changeNameObj = new NWChangePlayerName();
		changeNameObj.Send(nameToChangeTo);
		
		// Polls once per end of frame until replyReceived is set; nothing here checks what the
		// reply said.
		while (changeNameObj.replyReceived == false)
		{
			yield return Globals.waitForEndOfFrame;
		}
		
		// Both defaultText and text are set so the field shows the new name whether or not it
		// holds typed text.
		this.playerNameInput.defaultText = nameToChangeTo;
		this.playerNameInput.text = nameToChangeTo;
	}
	
	private void OnFriendCodeSubmit(string submittedFriendCode)
	{		
		// A null or empty code shows a notice popup and sends nothing.
		if (submittedFriendCode != null && !string.IsNullOrEmpty(submittedFriendCode))
		{
			IxnonexDebug.Log("Friend code sumbitted! " + submittedFriendCode);
			// Started by method name, which passes the single code argument to the coroutine.
			StartCoroutine("RedeemFriendCodeCo", submittedFriendCode);
		}
		else
		{
			PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, Localization.instance.Localize("ID_NOTICE"), Localization.instance.Localize("ID_EMPTY_FRIEND_CODE"));
		}
	}
	
	private IEnumerator RedeemFriendCodeCo(string submittedFriendCode)
	{
		NWRedeemInviteReward redeemObj = new NWRedeemInviteReward();
		redeemObj.Send(submittedFriendCode);
		
		// Waits on isDone, then clears the field so the next code starts blank.
		while (redeemObj.isDone == false)
		{
			yield return Globals.waitForEndOfFrame;
		}
		
		this.friendCodeInput.text = string.Empty;
	}
}
