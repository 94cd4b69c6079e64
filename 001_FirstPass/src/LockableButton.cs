/*
 * Adds a locked state to a menu button. LockButton shows the lock icon and the disabled sprite and
 * turns off the MenuButton component. A click while locked shows a popup with the message given to
 * SetLockedMessages. Both calls rely on the child references cached in Start.
 */
using UnityEngine;

public class LockableButton : MonoBehaviour
{
	GameObject button;
	UISprite lockIcon;
	MenuButton menuEvent;
	
	GameObject lockedSprite;
	GameObject unlockedSprite;
	
	bool isLocked;
	string lockedMessage = string.Empty;
	
	public void Start()
	{
		this.button = this.gameObject;
		
		this.menuEvent = this.button.GetComponent<MenuButton>();
		this.lockedSprite = this.button.transform.FindChild("btn_disabled").gameObject;
		this.unlockedSprite = this.button.transform.FindChild("btn_off").gameObject;
		this.lockIcon = this.button.transform.FindChild("lock_icon/spr_lock_icon").GetComponent<UISprite>();
	}
	
	public void LockButton(bool lockButton)
	{
		this.isLocked = lockButton;
		this.lockIcon.enabled = lockButton;
		this.menuEvent.enabled = !lockButton;
		this.lockedSprite.SetActive(lockButton);
		this.unlockedSprite.SetActive(!lockButton);
	}
	
	public void SetLockedMessages(string msg)
	{
		this.lockedMessage = msg;
	}
	
	public void OnClick()
	{
		if (isLocked)
		{
			PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, Localization.instance.Localize("ID_NOTICE"), this.lockedMessage);
		}
	}
}
