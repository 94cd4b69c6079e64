/*
 * Runs the top bar: the header banner, back and home buttons, the currency and shield buttons, and
 * the player's name, level, XP, ninja points, coins, gems and shield timer. Awake caches every
 * child by hierarchy path, stores itself in the static instance and subscribes the label setters
 * to the player's change events; OnDestroy removes those subscriptions. Start fills all labels and
 * starts the shield countdown coroutine. Update restarts the countdown when newShieldPurchased is
 * set and maps the Escape and Menu keys to the back and home menus. The static dimension getters
 * read from the current instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Ixnonex.NinjaWarrior;
using NinjaWarriorClassLib;

public class TopBar : MonoBehaviour
{
    private Transform topBannerBackground;
    private GameObject headerBanner;
    private UILabel headerLabel;
    private GameObject backArrow;
    private GameObject homeButton;
    private GameObject buyCurrencyButton;
    private GameObject buyShieldButton;

    // Player Related
    private UILabel playerName;
    private UILabel playerXPLabel;
    private UILabel playerLevelLabel;
    private UIFilledSprite playerXPCircle;
    private UILabel playerNinjaPointLabel;
    private UILabel playerShieldHours;
    private UILabel playerShieldMinutes;
    private UIFilledSprite playerShieldFill;
    private UILabel playerGemCountLabel;
    private UILabel playerCoinCountLabel;
    /// <summary>
    /// This flag is set from outside the class. The next Update clears it and restarts the shield
    /// countdown from the player's current end date.
    /// </summary>
    public static bool newShieldPurchased = false;

    private Transform tlMarker;
    private Transform blMarker;
    private Transform trMarker;

	//Prevents the menu key from holding through menu change.
    private bool lastFrameKeyDown = false;

    public static TopBar instance = null;
    private void Awake()
    {
        // The most recent TopBar to wake replaces instance, and the static dimension getters read
        // from it.
        instance = this;

        // Top Bar
        topBannerBackground = transform.FindChild("top_bar/bg_top_banner");
        headerBanner = transform.FindChild("NW_UI_HEADER/header").gameObject;
        headerLabel = headerBanner.transform.FindChild("lbl_title").GetComponent<UILabel>();

        
        // The location of these markers dictates the screen size.
        tlMarker = transform.FindChild("tlMarker");
        blMarker = transform.FindChild("blMarker");
        trMarker = transform.FindChild("trMarker");

        backArrow = transform.FindChild("top_bar/btn_back").gameObject;
        homeButton = transform.FindChild("top_bar/btn_home").gameObject;

        //Player
        playerName = transform.FindChild("top_bar/lbl_player_firstname").GetComponent<UILabel>();
        playerXPLabel = transform.FindChild("top_bar/lbl_exp_number").GetComponent<UILabel>();
        playerLevelLabel = transform.FindChild("top_bar/level_bar/lbl_countLevel").GetComponent<UILabel>();
        playerXPCircle = transform.FindChild("top_bar/level_bar/spr_levelbar/spr_levelbar_inside").GetComponent<UIFilledSprite>();
        playerNinjaPointLabel = transform.FindChild("top_bar/ninja_point/lbl_countNinjaPoint").GetComponent<UILabel>();

        playerShieldHours = transform.FindChild("top_bar/shield_bar/lbl_countShield_hour").GetComponent<UILabel>();
        playerShieldMinutes = transform.FindChild("top_bar/shield_bar/lbl_countShield_minute").GetComponent<UILabel>();
        playerShieldFill = transform.FindChild("top_bar/shield_bar/spr_shieldbar/spr_levelbar_inside").GetComponent<UIFilledSprite>();
        buyShieldButton = transform.FindChild("top_bar/shield_bar/btn_buy_shield").gameObject;

        buyCurrencyButton = transform.FindChild("top_bar/coin_and_gems/btn_buy_currency").gameObject;
        playerGemCountLabel = transform.FindChild("top_bar/coin_and_gems/lbl_countGem").GetComponent<UILabel>();
        playerCoinCountLabel = transform.FindChild("top_bar/coin_and_gems/lbl_countCoin").GetComponent<UILabel>();

        if (Globals.Player != null)
        {
            // These subscriptions are removed again in OnDestroy.
            Globals.Player.XpChange += new NWPlayer.PlayerDataHandlerU(SetCurExp);
            Globals.Player.LevelChange += new NWPlayer.PlayerDataHandlerLevel(SetCurrentLevel);
            Globals.Player.GemChange += new NWPlayer.PlayerDataHandler(SetCurrentGems);
            Globals.Player.CoinChange += new NWPlayer.PlayerDataHandler(SetCurrentCoins);
            Globals.Player.NinjaPointChange += new NWPlayer.PlayerDataHandler(SetCurNinjaPoints);
            if (Globals.Player.Data != null)
            {
                SetPlayerName(Globals.Player.Data.name);
            }
            SetCurrentLevel();
        }

        // Set Off
        if (MenuManager.Instance.GetCurrentMenuEnum() == MenusToDisplay.LoginBonus ||
            MenuManager.Instance.GetCurrentMenuEnum() == MenusToDisplay.TitleScreen)
        {
            UIUtils.SetUIWidgetRecursively(transform.FindChild("NW_UI_HEADER/header").gameObject, false);
        }
        ShowBackArrow(false);
    }

    private void Start()
    {
		//init values and start the shield countdown
        if (Globals.Player != null)
        {
            // The zero arguments are placeholders, since each setter reads player data directly.
            // Player.Data must be set by this point because the name is read here without the null
            // check Awake makes.
            SetCurExp(0);
            SetCurrentLevel();
            SetCurrentGems(0);
            SetCurrentCoins(0);
            SetCurNinjaPoints(0);
            SetPlayerName(Ixnonex.NinjaWarrior.Globals.Player.Data.name);
            // The coroutine is started by name so Update can stop it with the same string.
            StartCoroutine("SetShieldCo");
        }
        ShowBanner(false);
        ShowBackArrow(false);
        ShowHomeButton(false);
    }

    private void Update()
    {
        if (newShieldPurchased)
        {
            newShieldPurchased = false;
            // Stopping before starting leaves only one countdown running.
            StopCoroutine("SetShieldCo");
            StartCoroutine("SetShieldCo");
        }

        //Menu accesability for those who don't use a touch screen.
        if (homeButton.GetComponent<Collider>().enabled && homeButton.activeSelf && gameObject.activeSelf)
        {
            if (Input.GetKeyDown(KeyCode.Escape) && lastFrameKeyDown == false)
            {
                MenuManager.Instance.ShowMenu(MenusToDisplay.Back, "back");
                AudioController.Play(Globals.menuClickSound);
                lastFrameKeyDown = true;
            }
            else if (Input.GetKeyDown(KeyCode.Menu) && lastFrameKeyDown == false)
            {
                MenuManager.Instance.ShowMenu(MenusToDisplay.HomeMenu, "");
                AudioController.Play(Globals.menuClickSound);
                lastFrameKeyDown = true;
            }
            else if(Input.GetKeyUp(KeyCode.Escape) || Input.GetKeyUp(KeyCode.Menu))
            {
                if (lastFrameKeyDown)
                {
                    lastFrameKeyDown = false;
                }
            }
        }
    }

    private void OnDestroy()
    {
        if (Globals.Player != null)
        {
            Globals.Player.XpChange -= new NWPlayer.PlayerDataHandlerU(SetCurExp);
            Globals.Player.LevelChange -= new NWPlayer.PlayerDataHandlerLevel(SetCurrentLevel);
            Globals.Player.GemChange -= new NWPlayer.PlayerDataHandler(SetCurrentGems);
            Globals.Player.CoinChange -= new NWPlayer.PlayerDataHandler(SetCurrentCoins);
            Globals.Player.NinjaPointChange -= new NWPlayer.PlayerDataHandler(SetCurNinjaPoints);
        }
	}

    private IEnumerator SetShieldCo()
    {
        // Remaining time is measured in ticks of 100 ns from the stored end date to the current
        // UTC time. A date already past gives 0, which skips straight to the zeroed labels.
        long timeLeft = Ixnonex.NinjaWarrior.Globals.Player.Data.dateShieldOver.Ticks - System.DateTime.UtcNow.Ticks;
        if (timeLeft < 0)
            timeLeft = 0;
        while (timeLeft > 0)
        {
            // TimeSpan.Hours leaves out whole days, so 26 hours 5 minutes left shows as 2 and 5.
            playerShieldHours.text = System.TimeSpan.FromTicks(timeLeft).Hours.ToString();
            playerShieldMinutes.text = System.TimeSpan.FromTicks(timeLeft).Minutes.ToString();
            // Remaining ticks divided by shieldDuration: with a 24-hour duration in ticks and 12
            // hours left, the fill is 0.5.
            playerShieldFill.fillAmount = (float)timeLeft / (float)Globals.Player.Data.shieldDuration;
            // Each 60-second wait subtracts exactly one minute instead of rereading the clock. Any
            // time that passes while the coroutine is not advancing is therefore never taken off.
            yield return new WaitForSeconds(60f);
            timeLeft -= System.TimeSpan.TicksPerMinute;
        }
        playerShieldHours.text = "0";
        playerShieldMinutes.text = "0";
        playerShieldFill.fillAmount = 0f;
    }

    public void ShowBackArrow(bool showArrow)
    {
        UIUtils.SetUIWidgetRecursively(backArrow, showArrow);
    }

    /// <summary>
    /// Greys out the top bar.
    /// </summary>
    /// <param name="greyOut"> A bool to decide if the bar is it greyed out. </param>
    public void GreyTopBar(bool greyOut)
    {
		//Yellow arrow
		if(MenuManager.Instance.GetCurrentMenuEnum() != MenusToDisplay.TitleScreen)
		{
	        // Each sprite pair is toggled in opposite directions so exactly one sprite of the pair
	        // shows. The colliders are disabled while greyed, so the buttons take no input.
	        UIUtils.SetUIWidgetRecursively(backArrow.transform.FindChild("spr_back_off").gameObject, !greyOut);
	        UIUtils.SetUIWidgetRecursively(backArrow.transform.FindChild("spr_back_on").gameObject, greyOut);
	
	        UIUtils.SetUIWidgetRecursively(homeButton.transform.FindChild("spr_btn_home").gameObject, !greyOut);
	        UIUtils.SetUIWidgetRecursively(homeButton.transform.FindChild("spr_btn_home_disabled").gameObject, greyOut);
	
	        backArrow.GetComponent<Collider>().enabled = !greyOut;
	        homeButton.GetComponent<Collider>().enabled = !greyOut; 
		}
		
		//Grey Buttons
        UIUtils.SetUIWidgetRecursively(buyCurrencyButton.transform.FindChild("spr_btn_white").gameObject, !greyOut);
        UIUtils.SetUIWidgetRecursively(buyCurrencyButton.transform.FindChild("spr_btn_disabled").gameObject, greyOut);

        UIUtils.SetUIWidgetRecursively(buyShieldButton.transform.FindChild("spr_btn_white").gameObject, !greyOut);
        UIUtils.SetUIWidgetRecursively(buyShieldButton.transform.FindChild("spr_btn_disabled").gameObject, greyOut);

        buyCurrencyButton.GetComponent<Collider>().enabled = !greyOut;
        buyShieldButton.GetComponent<Collider>().enabled = !greyOut;
    }

    public void ShowHomeButton(bool showHomeButton)
    {
        UIUtils.SetUIWidgetRecursively(homeButton, showHomeButton);
    }

    public void EnableCurrencyButtons(bool enableButtons)
    {
        // Unlike GreyTopBar, this switches the UISlicedSprite components and the colliders
        // directly, touches only the shield and currency buttons, and makes no title-screen
        // exception.
        buyShieldButton.collider.enabled = enableButtons;
        buyCurrencyButton.collider.enabled = enableButtons;

        buyShieldButton.transform.FindChild("spr_btn_white").GetComponent<UISlicedSprite>().enabled = enableButtons;
        buyShieldButton.transform.FindChild("spr_btn_disabled").GetComponent<UISlicedSprite>().enabled = !enableButtons;

        buyCurrencyButton.transform.FindChild("spr_btn_white").GetComponent<UISlicedSprite>().enabled = enableButtons;
        buyCurrencyButton.transform.FindChild("spr_btn_disabled").GetComponent<UISlicedSprite>().enabled = !enableButtons;
    }

	//Shows or hids the buy currency and buy shield button.
    public void ShowCurrencyButtons(bool showCurrencyButtons)
    {
        UIUtils.SetUIWidgetRecursively(buyCurrencyButton, showCurrencyButtons);
        UIUtils.SetUIWidgetRecursively(buyShieldButton, showCurrencyButtons);
    }

	//Player Name, I set player name but I don't update it.
    public void SetPlayerName(string pName)
    {
        playerName.text = pName;
    }

		//Player Stats
    public void SetCurrentLevel()
    {
        // The no-argument version reads the level from player data; Awake and Start call it to
        // initialise the label.
        playerLevelLabel.text = Globals.Player.Data.countLevel.ToString();
    }

    public void SetCurrentLevel(NWPlayerLevelDataList curLvl)
    {
        // Shows the level from the last entry of the list the LevelChange event passes. An empty
        // list makes the index -1 and throws.
        playerLevelLabel.text = curLvl.data[curLvl.data.Count - 1].level.ToString();
    }

    public void SetCurExp(uint dontUse)
    {
        // expIntoLevel is the XP span of the current level: the next threshold minus the entry
        // stored at countLevel - 1, so countLevel must be at least 1. expToNext is the XP still
        // missing. With entries 100 and 250 and 200 XP, the span is 150 and 50 is missing, so the
        // label reads "50" and the fill is (150 - 50) / 150, about 0.67.
        float expIntoLevel = Globals.Player.Data.countXPToNextLevel - Globals.PlayerLevelRefs.data[(int)Globals.Player.Data.countLevel - 1].xp;
            
		float expToNext = Globals.Player.Data.countXPToNextLevel - Globals.Player.Data.countXP;

        playerXPLabel.text = expToNext.ToString("N0");
        playerXPCircle.fillAmount = (expIntoLevel - expToNext) / expIntoLevel;
    }

    private void SetCurNinjaPoints(int dontUse)
    {
        // Like the coin and gem labels, this uses "N0", giving a whole number with group
        // separators.
        playerNinjaPointLabel.text = Globals.Player.Data.countNinjaPoints.ToString("N0");
    }

    /// <summary>
    /// Shows the player's current coins.
    /// </summary>
    /// <param name="dontUse"> Is intended to be unused. </param>
    public void SetCurrentCoins(int dontUse)
    {
        playerCoinCountLabel.text = Globals.Player.Data.countCoins.ToString("N0");
    }

    /// <summary>
    /// Shows the player's current gems.
    /// </summary>
    /// <param name="dontUse"> Is intended to be unused. </param>
    public void SetCurrentGems(int dontUse)
    {
        playerGemCountLabel.text = Globals.Player.Data.countGems.ToString("N0");
    }

    /// <summary>
    /// Shows the top bar banner.
    /// </summary>
    /// <param name="showHeader"> A bool that checks if you want the header to show. </param>
    public void ShowBanner(bool showHeader)
    {
        UIUtils.SetUIWidgetRecursively(headerBanner, showHeader);
    }

    /// <summary>
    /// Sets the header's text.  Does not show if header is turned off.
    /// </summary>
    /// <param name="text"> The text that will be displayed on the header. </param>
    public void SetBannerText(string text)
    {
        headerLabel.text = text;
    }

    public static Vector2 GetScreenDimensions()
    {
        // Returns the width and height in world units between the markers. A TopBar must have
        // woken and set instance first, or this throws.
        return new Vector2(instance.trMarker.position.x - instance.tlMarker.position.x,
                            instance.tlMarker.position.y - instance.blMarker.position.y);
    }

    public static Vector2 GetBarDimensions()
    {
        // The bar's size comes from the banner background widget cached in Awake.
        return UIUtils.GetWidgetAbsoluteDimensions(instance.topBannerBackground);
    }
}
