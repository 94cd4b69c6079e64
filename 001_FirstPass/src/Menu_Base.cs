/*
 * Base class for menus. It runs the cross-fade through a full-screen black sprite, and subclasses
 * override the Initialize, Enter, Exit and ReceiveEvent hooks. ShowMenu, called on the incoming
 * menu, finds the shared fade sprite once and starts FadeToBlack. FadeToBlack waits for any other
 * fade, exits the outgoing menu, raises the black screen, enters the incoming menu, then lowers it
 * again. A static flag marks a fade in progress; MenuManager checks it before changing menus.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Ixnonex;
using Ixnonex.NinjaWarrior;

public class Menu_Base : MonoBehaviour {

	public enum MenuEvents
	{
		ButtonClicked,
		FilterSet,
		TextSubmitted,
		PageUp,
		PageDown,
		HideObj,
		ShowObj
	}

	public class MenuEventParam
	{
		public Transform sender;
		public MenuEvents eventType;
		public string eventMessage;

		public MenuEventParam(Transform sndr, MenuEvents type)
		{
			sender = sndr;
			eventType = type;
			eventMessage = string.Empty;
		}

		public MenuEventParam(Transform sndr, MenuEvents type, string msg)
		{
			sender = sndr;
			eventType = type;
			eventMessage = msg;
		}
	}

    public enum MenuDirection
    {
        Up = 0,
        Down = 1,
        Left = 2,
        Right = 3,
        Immediate = 4
    }

	public delegate void MenuEventDel(MenuEventParam param);

    public float fadeSpeed = 8f;
	/// <summary>
	/// This flag is static, so it is shared by every menu; only one fade runs at a time across all
	/// menus.
	/// </summary>
	public static bool isScreenFading = false;
    protected bool isShowing = false;
    /// <summary>
    /// Static and cached after the first ShowMenu, so all menus use the same backdrop sprite.
    /// </summary>
    public static UISlicedSprite blackFadeScreen = null;
	

	private MenuEventDel OnMenuEvent = null;

    public void ShowMenu(Menu_Base outMenu, string opParams)
    {
        
        // The backdrop is looked up under the active UI root only the first time, on the first
        // ShowMenu.
        if (Menu_Base.blackFadeScreen == null)
        {
            Transform playerBaseTF = Globals.ActiveUIBase.FindChild("fadeInOut_backdrop");
            Menu_Base.blackFadeScreen = playerBaseTF.GetComponent<UISlicedSprite>();
        }

        StartCoroutine(this.FadeToBlack(this, outMenu, opParams));
    }

    private IEnumerator FadeToBlack(Menu_Base menuIn, Menu_Base menuOut, string opParams)
    {
        // A second fade waits here until the running one ends, then claims the flag.
        while (isScreenFading == true)
        {
            yield return Globals.waitForEndOfFrame;
        }

        isScreenFading = true;

        UIUtils.SetUIWidgetRecursively(blackFadeScreen.gameObject, true);

        // Exit out
        if (MenuManager.Instance.GetCurrentMenuEnum() != MenusToDisplay.MoneyShop || menuIn != menuOut)
        {
            // Exit is skipped only when MoneyShop is shown over itself, which matches MenuManager
            // not pushing that case. Stopping the outgoing menu's coroutines first means none of
            // them keeps running after its Exit.
            menuOut.StopAllCoroutines();
            menuOut.Exit();
        }

        //Hide Out
        while (blackFadeScreen.alpha < 0.95f)
        {
            // At the default speed of 8 and 60 frames per second, alpha rises about 0.13 per
            // frame, so it passes 0.95 in roughly 8 frames.
            blackFadeScreen.alpha += fadeSpeed * Time.deltaTime;
            yield return Globals.waitForEndOfFrame;
        }

        // Alpha is snapped to exactly 1 so the incoming menu's Enter runs behind a fully opaque
        // screen, not a slightly translucent one.
        blackFadeScreen.alpha = 1.0f;
        //Enter In
        menuIn.Enter(opParams);

        //Show In
        while (blackFadeScreen.alpha > 0.05f)
        {
            blackFadeScreen.alpha -= fadeSpeed * Time.deltaTime;
            yield return Globals.waitForEndOfFrame;
        }

        // Alpha is snapped to 0 because the loop stops at or just below 0.05, which would
        // otherwise leave a faint tint.
        blackFadeScreen.alpha = 0.0f;

        // to protect against no internet/scene collapsing. CLOUD-3248 //
        if (blackFadeScreen != null)
        {
            UIUtils.SetUIWidgetRecursively(blackFadeScreen.gameObject, false);
        }

        // Clearing the flag last keeps MenuManager from starting another navigation until the
        // backdrop is hidden.
        isScreenFading = false;
    }

    public static bool IsScreenFading()
    {
        return isScreenFading;
    }

	public virtual void Initialize()
	{
	}

	public virtual void Update()
	{
	}

	public virtual void Enter(string opParams)
	{
	}

	public virtual void Exit()
	{
	}

	/// <summary>
	/// The base version only forwards the event to the OnMenuEvent delegate, if one is set.
	/// Subclasses override this to handle their own buttons.
	/// </summary>
	public virtual void ReceiveEvent(MenuEventParam param)
	{
		if (OnMenuEvent != null)
		{
			OnMenuEvent(param); // Notify everybody that the button was pushed
		}
	}
	
	private void OnEventReceived(MenuEventParam param)
	{

	}
}
