/*
 * Popup configures a prefab as either a one-button OK dialog or a two-button confirmation,
 * including a purchase variant that shows the price. It records which button was clicked.
 * PopupManager keeps a single static active popup: its create calls load the prefab only when no
 * popup is active, and callers poll DecisionMade, then call GetDecision. GetDecision returns the
 * choice, destroys the popup and clears the slot for the next one.
 */
using UnityEngine;
using Ixnonex.NinjaWarrior;
using Ixnonex;
using Ixnonex.Shared;
using NinjaWarriorClassLib;
using MongoDB.Bson;

public class Popup : Menu_Base {
	public enum PopupTypes
    {
		OkPopup = 0,
		ConfirmationPopup
	}
	PopupTypes popUpType;
	GameObject choiceOneBtn;
	GameObject choiceTwoBtn;
	UILabel choiceOneLbl;
	UILabel choiceTwoLbl;
	UILabel bodyLbl;
	bool decision = false;
	bool decisionMade = false;
	
	/// <summary>
	/// The main-menu camera wins when both exist. With neither, the anchor keeps its prefab camera.
	/// </summary>
	public void Awake(){
		if (MainMenu.uiCamera != null)
			transform.FindChild("center_box").GetComponent<UIAnchor>().uiCamera = MainMenu.uiCamera;
		else if(InGameUI.uiCamera != null)
			transform.FindChild("center_box").GetComponent<UIAnchor>().uiCamera = InGameUI.uiCamera;
	}
	
	public void CreatePopup(PopupTypes type, string header, string body)
	{
		popUpType = type;
		// Child lookups happen here rather than in Awake, so CreatePopup must run before
		// ReceiveEvent or before CreatePurchasePopup edits choiceOneLbl.
		choiceOneBtn = transform.FindChild("center_box/btn_choice_1").gameObject;
		choiceTwoBtn = transform.FindChild("center_box/btn_choice_2").gameObject;
		choiceOneLbl = choiceOneBtn.transform.FindChild("lbl_the_choice").GetComponent<UILabel>();
		choiceTwoLbl = choiceTwoBtn.transform.FindChild("lbl_the_choice").GetComponent<UILabel>();
		bodyLbl = transform.FindChild("center_box/lbl_body_message").GetComponent<UILabel>();
		if (popUpType == PopupTypes.OkPopup)
        {
			UIUtils.SetUIWidgetRecursively(choiceTwoBtn, false);
			choiceOneLbl.text = "OK";
			// The lone OK button is moved to x = 0 to centre it once the second button is hidden.
			choiceOneBtn.transform.localPosition = new Vector3(0, choiceOneBtn.transform.localPosition.y, choiceOneBtn.transform.localPosition.z);
        }
        else if (popUpType == PopupTypes.ConfirmationPopup)
        {
			choiceOneLbl.text = "YES";
			choiceTwoLbl.text = "NO";
		}
		bodyLbl.text = body;
	}
	
	public void CreatePurchasePopup(NWRefItemBase purchaseableItem)
	{
		CreatePurchasePopup(purchaseableItem, false);
	}
	public void CreatePurchasePopup(NWRefItemBase purchaseableItem, bool isSetPiece)
	{
		string purchaseString = string.Empty;
		string displayName = string.Empty;
		if (isSetPiece) {
			// For set pieces, purchaseableItem must be an NWRefAvatarPartData, or the cast throws.
			displayName = Localization.instance.Localize(((NWRefAvatarPartData)purchaseableItem).setName);
		} else {					
			displayName = Localization.instance.Localize(purchaseableItem.name); 
		}	
		
		// A positive gem cost takes precedence. Otherwise the coin cost is shown, even when it is
		// zero. "N0" adds group separators, for example 1500 becomes "1,500" under an English
		// culture.
		if(purchaseableItem.costGem > 0)
		{
			purchaseString = 
				string.Format(Localization.instance.Localize("ID_PURCHASE_CONFIRM"),
				              displayName,
				             ":img_gem:" + purchaseableItem.costGem.ToString("N0"));
		}
		else
		{
			purchaseString = 
				string.Format(Localization.instance.Localize("ID_PURCHASE_CONFIRM"),
				              displayName,
				              ":img_coin:" + purchaseableItem.costCoin.ToString("N0"));
		}
		
		CreatePopup(PopupTypes.ConfirmationPopup, Localization.instance.Localize("ID_BUY"), purchaseString);
		// CreatePopup has just set "YES"; this replaces it with the price, so the confirm button
		// shows the cost.
		if(purchaseableItem.costGem > 0)
		{
			choiceOneLbl.text = ":img_gem:" + purchaseableItem.costGem.ToString("N0");
		}
		else
		{
			choiceOneLbl.text = ":img_coin:" + purchaseableItem.costCoin.ToString("N0");
		}
	}
	
	public override void ReceiveEvent (MenuEventParam param)
	{
		if(param.eventType == MenuEvents.ButtonClicked)
		{
			// An OK popup destroys itself here. A confirmation popup stays open until
			// PopupManager.GetDecision closes it.
			if(popUpType == PopupTypes.OkPopup && param.sender.gameObject == choiceOneBtn)
			{
				decision = true;
				ClosePopup();
			}
			else if(popUpType == PopupTypes.ConfirmationPopup)
			{
				if(param.sender.gameObject == choiceOneBtn)
				{
					decision = true;
				}
				else if(param.sender.gameObject == choiceTwoBtn)
				{
					decision = false;
				}
			}
			// Set after any button click, even one matching neither branch; in that case decision
			// keeps its previous value.
			decisionMade = true;
		}
	}
	
	public bool Decision()
	{
		return decision;
	}
	
	public bool DecisionMade()
	{
		return decisionMade;
	}
	
	public void ClosePopup()
	{
		Destroy(this.gameObject);
	}
}	
			
public class PopupManager : MonoBehaviour {
	/// <summary>
	/// One slot for the whole game, so at most one managed popup exists at a time.
	/// </summary>
	static Popup activePopup = null;
	
	public static void CreatePopup(Popup.PopupTypes type, string header, string body)
	{
		// Requests made while a popup is active are dropped without a message.
		if (activePopup == null)
		{
			activePopup = UIUtils.LoadUIPrefab("UI/NW_UI_POPUP").GetComponent<Popup>();
			if (StateManager.Instance.GetCurrentState() == Ixnonex.Shared.GameStates.MainMenuMain) {
				// Moved to the TopUI layer only in the MainMenuMain state; in other states the
				// prefab keeps its own layer.
				UIUtils.AssignLayerRecursively(activePopup.transform, LayerMask.NameToLayer("TopUI"));
			}
            activePopup.CreatePopup(type, header, body);
		}
	}
	public static void CreatePurchaseConfirmPopup(NWRefItemBase itemToPurchase)
	{
		CreatePurchaseConfirmPopup(itemToPurchase, false);
	}
	public static void CreatePurchaseConfirmPopup(NWRefItemBase itemToPurchase, bool isSetPiece)
	{
		if(activePopup == null)
		{
			activePopup = UIUtils.LoadUIPrefab("UI/NW_UI_POPUP").GetComponent<Popup>();
			if (StateManager.Instance.GetCurrentState() == Ixnonex.Shared.GameStates.MainMenuMain) {
				UIUtils.AssignLayerRecursively(activePopup.transform, LayerMask.NameToLayer("TopUI"));
			}
    		activePopup.CreatePurchasePopup(itemToPurchase, isSetPiece);
		}
	}
	
	public static bool DecisionMade()
	{
		if(activePopup != null)
		{
			return activePopup.DecisionMade();
		}
		// With no active popup this reports true, so a polling caller does not wait forever.
		return true;
	}
	
	public static bool GetDecision()
	{
		if(activePopup != null)
		{
			// The choice is read before ClosePopup destroys the object. Clearing the slot then
			// lets the next create call load a new prefab.
			bool choice = activePopup.Decision();
			activePopup.ClosePopup();
			activePopup = null;
			return choice;
		}
		return false;
	}
}
