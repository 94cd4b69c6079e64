/*
 * Sequences the game's tutorial lessons through a singleton whose Update is driven each frame by
 * TutorialManagerGO. Construction loads the arrow, hand and girl prefabs, keeps them across scene
 * loads and hides them; lessons then show, hide and move them through the helper methods here.
 * Once the main menu has finished, the saved tutorialProgress picks the starting lesson. Each
 * lesson is created on first use and updated only while its canEnterTutorial flag is set by other
 * code. When a lesson reports done, the manager moves to the next one. The manager also pauses
 * timers and locomotion for lessons and sends saved progress.
 */
using System;
using UnityEngine;
using Ixnonex;
using NinjaWarriorClassLib.Achievements;

using Globals = Ixnonex.NinjaWarrior.Globals;
using Ixnonex.NinjaWarrior;

public class TutorialManager
{
	private PlayerLocomotion playerLocomotion;
	private UnityEngine.Camera UICamera;
	private UnityEngine.Camera playerCamera;
	/// <summary>
	/// Lesson states; Update maps progress 7 to DojoTutorial and 8 to EvolveTutorial, so the
	/// declaration order is not the play order.
	/// </summary>
	private enum TutorialPart
	{
        WaitingOnLoad = 0,
        SelectLevelOne,
		StartingLevel,
		FirstChance,
		SettingAvatar,
		MultiplayerMatch,
		ForestFour,
		EnhanceTutorial,
		EvolveTutorial,
		DojoTutorial,
		DesertSix,
		DONE
	}

	// Values of Player.Data.tutorialProgress: 4 is the multiplayer match lesson, 9 the last lesson.
	public enum TutorialProgress
	{
		WalkthroughMultiplayer = 4,
		WalkthroughRestricted = 5,
		Completed = 9
	}
	
	private bool unHideText = false;

	private SelectLevelOne selectLevelOne = null;
	private StartingLevel startingLevel = null;
	private FirstChance firstChance = null;
	private SettingAvatar settingAvatar = null;
	private MultiplayerMatch multiplayerMatch = null;
	private ForestFourTutorial forestFour = null;
	private EnhanceTutorial enhanceTutorial = null;
    private EvolveTutorial evolveTutorial;
	private DesertSixTutorial desertSix = null;
    private DojoTutorial dojoTutorial = null;

	public Collider backButtonCollider;
	public Collider messageWallButtonCollider;
	public GameObject topBar;
	private UILabel tutorialTextLabel;
	private GameObject pauseButton = null;
	public bool tutorialPause = false;
	private UILocalize speechLabel;

    /// <summary>
    /// Gates for the lessons after SelectLevelOne, numbered in play order from StartingLevel (1) to
    /// DesertSix (9). Nothing here sets them true, and Update clears flags 4 through 9 when their
    /// lesson finishes.
    /// </summary>
    public bool canEnterTutorial_1 = false;
    public bool canEnterTutorial_2 = false;
    public bool canEnterTutorial_3 = false;
    public bool canEnterTutorial_4 = false;
    public bool canEnterTutorial_5 = false;
    public bool canEnterTutorial_6 = false;
    public bool canEnterTutorial_7 = false;
    public bool canEnterTutorial_8 = false;
    public bool canEnterTutorial_9 = false;


    UIAnchor tempAnchor;

    private TutorialPart tutorialPart;

    public GameObject tutorialArrow { get; private set; }
    public GameObject tutorialGirl { get; private set; }
    public GameObject girlBackGround { get; private set; }
    public GameObject tutorialBubble { get; private set; }
    public GameObject tutorialHand { get; private set; }
    public GameObject tutorialPoint { get; private set; }
    public GameObject tutorialTap { get; private set; }


    public NWSaveTutorialProgress saveTutorial { get; private set; }

	/// <summary>
	/// Built by the static field initializer no later than the first use of Instance, so that first
	/// access loads and instantiates the prefabs.
	/// </summary>
	private static readonly TutorialManager instance = new TutorialManager();
	public static TutorialManager Instance{ get { return instance;}}

    public SelectLevelOne SelectLevelOne()
    {
        return selectLevelOne;
    }

    public StartingLevel StartingLevel()
    {
        return startingLevel;
    }

    public FirstChance FirstChanceInst()
    {
        return firstChance;
    }

    public SettingAvatar SettingAvatar()
    {
        return settingAvatar;
    }

    public MultiplayerMatch MultiplayerMatch()
    {
        return multiplayerMatch;
    }

    public ForestFourTutorial ForestFour()
    {
        return forestFour;
    }

    public EnhanceTutorial EnhanceTutorial()
    {
        return enhanceTutorial;
    }

    public EvolveTutorial EvolveTutorial()
    {
        return evolveTutorial;
    }

    public DesertSixTutorial DesertSix()
    {
        return desertSix;
    }

    public DojoTutorial DojoTutorial()
    {
        return dojoTutorial;
    }

	private TutorialManager()
	{
        // Each prefab is cloned once and marked DontDestroyOnLoad, so the same arrow, hand and
        // girl serve every lesson across scenes.
        tutorialArrow = (GameObject)GameObject.Instantiate((GameObject)UnityEngine.Resources.Load("UI/NW_UI_TUTORIAL_ARROW"));
        tutorialHand = (GameObject)GameObject.Instantiate((GameObject)UnityEngine.Resources.Load("UI/NW_UI_TUTORIAL_HAND"));
        tutorialGirl = (GameObject)GameObject.Instantiate((GameObject)UnityEngine.Resources.Load("UI/NW_UI_TUTORIAL_GIRL"));
        GameObject.DontDestroyOnLoad(this.tutorialArrow);
        GameObject.DontDestroyOnLoad(this.tutorialHand);
        GameObject.DontDestroyOnLoad(this.tutorialGirl);
        // Shifts hand and girl by -100 on z, while the arrow keeps its prefab depth.
        tutorialHand.transform.position += new Vector3(0, 0, -100f);
        tutorialGirl.transform.position += new Vector3(0, 0, -100f);
        tutorialBubble = tutorialGirl.transform.Find("tutorial_girl/spr_img_bubble").gameObject;
        tutorialBubble.transform.localScale = new UnityEngine.Vector3(573f, 125f, 1f);
        tutorialBubble.transform.position -= new UnityEngine.Vector3(0, 30f, 0f);
        tutorialPoint = tutorialHand.transform.Find("spr_img_hand").gameObject;
        tutorialTap = tutorialHand.transform.Find("spr_img_hand_tap").gameObject;
        tutorialTextLabel = tutorialGirl.transform.Find("tutorial_girl/spr_txt_lbl").GetComponent<UILabel>();
        tempAnchor = tutorialGirl.transform.Find("tutorial_girl").GetComponent<UIAnchor>();
        // Looked up by name in the current scene and may be null; AllowBackButton falls back to
        // TopBar.instance in that case.
        topBar = GameObject.Find("NW_UI_TOP_BANNER/top_bar");
        tutorialBubble.transform.position += new Vector3(0, 30f, 0f);
        speechLabel = tutorialTextLabel.GetComponent<UILocalize>();
        girlBackGround = tutorialGirl.transform.Find("tutorial_girl/spr_bg").gameObject;

        if (tutorialArrow != null)
        {
            UIUtils.SetUIWidgetRecursively(tutorialArrow, false);
        }

        if (tutorialHand != null)
        {
            UIUtils.SetUIWidgetRecursively(tutorialHand, false);
        }

        if (tutorialGirl != null)
        {
            UIUtils.SetUIWidgetRecursively(tutorialGirl, false);
        }

        // Stays here until Update sees that the main menu has finished.
        tutorialPart = TutorialPart.WaitingOnLoad;
        
        // to make sure they are not over written   
        canEnterTutorial_1 = false;
        canEnterTutorial_2 = false;
        canEnterTutorial_3 = false;
        canEnterTutorial_4 = false;
        canEnterTutorial_5 = false;
        canEnterTutorial_6 = false;
        canEnterTutorial_7 = false;
        canEnterTutorial_8 = false;
        canEnterTutorial_9 = false;

		saveTutorial = new NWSaveTutorialProgress();
	}

    public void Update()
    {
		// Runs on every frame in which the menu is finished and the part is still WaitingOnLoad. A
		// tutorialProgress outside 0–9 therefore repeats these lookups each frame without starting
		// any lesson.
		if (MainMenu.instance != null && MainMenu.instance.IsFinished() && tutorialPart == TutorialPart.WaitingOnLoad)
		{
            tutorialHand.SetActive(true);
            tutorialGirl.SetActive(true);
            tutorialArrow.SetActive(false);
            // Assumes a btn_back object exists; the message wall collider is only taken when the
            // menu and its child are both present.
            backButtonCollider = GameObject.Find("btn_back").GetComponent<Collider>();
            if(MenuManager.Instance.GetMenu(MenusToDisplay.MessageMenu) != null && ((MenuManager.Instance.GetMenu(MenusToDisplay.MessageMenu).transform.FindChild("tbl_message_wall")) != null))
            {   
			    messageWallButtonCollider = (MenuManager.Instance.GetMenu(MenusToDisplay.MessageMenu).transform.FindChild("tbl_message_wall")).GetComponent<Collider>();
            }
            if (tempAnchor != null)
            {
                GameObject tempUI = GameObject.Find("UICamera");
                if (tempUI != null)
                {
                    tempAnchor.uiCamera = GameObject.Find("UICamera").camera;
                    tempAnchor.depthOffset = -100f;
                }
            }
			// Example: a saved progress of 5 starts at ForestFour and skips every earlier lesson.
			switch(Globals.Player.Data.tutorialProgress)
			{
			case 0: 
                tutorialPart = TutorialPart.SelectLevelOne;
                break;

            case 1: 
                tutorialPart = TutorialPart.StartingLevel;
                break;

            case 2:
                tutorialPart = TutorialPart.FirstChance;
                break;

            case 3:
                tutorialPart = TutorialPart.SettingAvatar;
                break;

            case 4:
                tutorialPart = TutorialPart.MultiplayerMatch;
                break;

            case 5:
                tutorialPart = TutorialPart.ForestFour;
                break;

            case 6:
                tutorialPart = TutorialPart.EnhanceTutorial;
                break;

            case 7:
                tutorialPart = TutorialPart.DojoTutorial;
                break;

            case 8:
                tutorialPart = TutorialPart.EvolveTutorial;
                break;

            case 9:
                tutorialPart = TutorialPart.DesertSix;
                break;
			}
		}

        switch (tutorialPart)
        {
            case TutorialPart.SelectLevelOne:
                // SelectLevelOne has no entry flag and runs as soon as the menu has loaded; when
                // it finishes, all three tutorial widgets are hidden.
                if (selectLevelOne == null)
				{
                    selectLevelOne = new SelectLevelOne();
				}
                selectLevelOne.Update();
                if (selectLevelOne.isDone)
                {
                    UIUtils.SetUIWidgetRecursively(tutorialGirl, false);
                    UIUtils.SetUIWidgetRecursively(tutorialArrow, false);
                    UIUtils.SetUIWidgetRecursively(tutorialHand, false);
                    tutorialPart = TutorialPart.StartingLevel;
                }

                break;

            case TutorialPart.StartingLevel:
                if (canEnterTutorial_1)
                {
                    if (startingLevel == null)
                    {
                        startingLevel = new StartingLevel();
                    }
                    startingLevel.Update();
                    if (startingLevel.isDone)
                    {
                        tutorialPart = TutorialPart.FirstChance;
                        // Only this lesson is dropped after finishing; the others keep their
                        // instances, so their accessors still return them.
                        startingLevel = null;
                    }
                }

                break;

            case TutorialPart.FirstChance:
                if (canEnterTutorial_2)
                {
                    if (firstChance == null)
                    {
                        firstChance = new FirstChance();
                    }
                    firstChance.Update();
                    if (firstChance.IsDone())
                    {   
                        tutorialPart = TutorialPart.SettingAvatar;
                    }

                }
                break;

            case TutorialPart.SettingAvatar:
                if (canEnterTutorial_3)
                {
                    if (settingAvatar == null)
                    {
                        settingAvatar = new SettingAvatar();
                    }
                    settingAvatar.Update();
                    if (settingAvatar.IsDone())
                    {
                        tutorialPart = TutorialPart.MultiplayerMatch;
                    }
                }

                break;

            case TutorialPart.MultiplayerMatch:

                if (canEnterTutorial_4)
                {
                    
                    if (multiplayerMatch == null)
                    {
                        multiplayerMatch = new MultiplayerMatch();
                    }
                    multiplayerMatch.Update();
                    if (multiplayerMatch.isDone)
                    {
                        // Lessons 4 through 9 clear their own flag on finishing, while lessons 1
                        // to 3 leave theirs set.
                        canEnterTutorial_4 = false;
                        tutorialPart = TutorialPart.ForestFour;
                    }
                }

                break;

            case TutorialPart.ForestFour:
				if (canEnterTutorial_5)
				{
					if (forestFour == null)
					{
						forestFour = new ForestFourTutorial();
					}
					forestFour.Update();
					if (forestFour.isDone)
					{
                        canEnterTutorial_5 = false;
						tutorialPart = TutorialPart.EnhanceTutorial;
					}
				}
				
				break;
				
			case TutorialPart.EnhanceTutorial:
                if (canEnterTutorial_6)
				{
					if (enhanceTutorial == null)
					{
						enhanceTutorial = new EnhanceTutorial();
					}
					enhanceTutorial.Update();
					if (enhanceTutorial.isDone)
					{
                        canEnterTutorial_6 = false;
						tutorialPart = TutorialPart.DojoTutorial;
					}
				}
				
				break;

            case TutorialPart.DojoTutorial:
                if (canEnterTutorial_7)
                {
                    if (dojoTutorial == null)
                    {
                        dojoTutorial = new DojoTutorial();
                    }
                    dojoTutorial.Update();
                    if (dojoTutorial.isDone)
                    {
                        canEnterTutorial_7 = false;
                        tutorialPart = TutorialPart.EvolveTutorial;
                    }
                }
                break;

            case TutorialPart.EvolveTutorial:
                if (canEnterTutorial_8)
                {
                    if (evolveTutorial == null)
                    {
                        evolveTutorial = new EvolveTutorial();
                    }
                    evolveTutorial.Update();
                    if (evolveTutorial.isDone)
                    {
                        canEnterTutorial_8 = false;
                        tutorialPart = TutorialPart.DesertSix;
                    }
                }

                break;
				
			case TutorialPart.DesertSix:

                if (canEnterTutorial_9)
				{
					
					if (desertSix == null)
					{
						// Built on the first frame flag 9 is set; its constructor reads the player
						// avatar, cameras and touch input at that moment.
						desertSix = new DesertSixTutorial();
					}
					desertSix.Update();
					if (desertSix.isDone)
					{
                        canEnterTutorial_9 = false;
						// Destroys the scene object named Tutorial Manager. tutorialPart stays
						// DesertSix, but the flag just cleared keeps the finished lesson from
						// being updated again.
						UnityEngine.Object.Destroy(GameObject.Find("Tutorial Manager"));
					}
				}
                break;
        }

    }

    /// <summary>
    /// Enables the girl, hand and arrow unless their ignore flag is true, then sets the speech
    /// label's localization key and localizes it at once; nothing is hidden here.
    /// </summary>
    public void ShowTutorialText(string textID, bool ignoreGirl = false, bool ignoreHand = false, bool ignoreArrow = false)
    {
        if (!ignoreGirl)
        {
            UIUtils.SetUIWidgetRecursively(tutorialGirl, true);
        }

        if (!ignoreHand)
        {
            UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialHand, true);
        }

        if (!ignoreArrow)
        {
            UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialArrow, true);
        }

		speechLabel.key = textID;
		speechLabel.Localize();
	}

    /// <summary>
    /// Same as the keyed overload but leaves the speech text unchanged, so it re-shows whatever key
    /// was last set.
    /// </summary>
    public void ShowTutorialText(bool ignoreGirl = false, bool ignoreHand = false, bool ignoreArrow = false)
    {
        if (!ignoreGirl)
        {
            UIUtils.SetUIWidgetRecursively(tutorialGirl, true);
        }

        if (!ignoreHand)
        {
            UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialHand, true);
        }

        if (!ignoreArrow)
        {
            UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialArrow, true);
        }
    }

    /// <summary>
    /// Hides all three widgets, regardless of which ones were shown.
    /// </summary>
    public void HideTutorialText()
    {
            UIUtils.SetUIWidgetRecursively(tutorialGirl, false);
            UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialHand, false);
            UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialArrow, false);
    }

    /// <summary>
    /// Only the x scales change: bubble and background keep their current y, and the label gets
    /// textScaleX on both x and y. Example: textScaleX 0.9 with lineWidth 500 scales the label
    /// uniformly by 0.9 and wraps it at 500.
    /// </summary>
    public void ScaleGirl(float bubbleScaleX, float bgScaleX, float textScaleX, int lineWidth)
    {
        tutorialBubble.transform.localScale = new Vector3(bubbleScaleX, tutorialBubble.transform.localScale.y, 1);
        girlBackGround.transform.localScale = new Vector3(bgScaleX, girlBackGround.transform.localScale.y, 1);
        tutorialTextLabel.transform.localScale = new Vector3(textScaleX, textScaleX, 1);
        tutorialTextLabel.lineWidth = lineWidth;
    }

	/// <summary>
	/// Writes only when the active state or the collider's enabled state differs from flag. When
	/// the collider is still unknown, it is looked up on the message menu and only its object's
	/// active state is set, leaving enabled untouched.
	/// </summary>
	public void AllowMessageButton(bool flag)
	{
		if(messageWallButtonCollider != null)
		{
			if (messageWallButtonCollider.gameObject.activeSelf != flag
				|| messageWallButtonCollider.enabled != flag)
			{
				messageWallButtonCollider.gameObject.SetActive(flag);
				messageWallButtonCollider.enabled = flag;
			}
		}
		else
		{
			messageWallButtonCollider = (MenuManager.Instance.GetMenu(MenusToDisplay.MessageMenu).transform.FindChild("tbl_message_wall")).GetComponent<Collider>();
		    messageWallButtonCollider.gameObject.SetActive(flag);
		}
	}

	/// <summary>
	/// Toggles the colliders of the buy-currency and buy-shield buttons under the top bar, using
	/// TopBar.instance when the scene lookup found nothing.
	/// </summary>
	public void AllowBackButton(bool flag)
	{
		if (topBar == null)
		{
			topBar = TopBar.instance.gameObject;
		}
		
		if(topBar != null)
		{
			topBar.transform.FindChild("top_bar/coin_and_gems/btn_buy_currency").GetComponent<Collider>().enabled = flag;
			topBar.transform.FindChild("top_bar/shield_bar/btn_buy_shield").GetComponent<Collider>().enabled = flag;
		}
	}

	/// <summary>
	/// Projects targetPos into playerCamera's viewport, maps that viewport point into UICamera's
	/// world space and sets z to 0, placing the arrow over the same screen spot.
	/// </summary>
	public void PositionArrow(Vector3 targetPos, Camera playerCamera, Camera UICamera)
	{
		Vector3 newTarget1 = playerCamera.WorldToViewportPoint(targetPos);
		newTarget1 = UICamera.camera.ViewportToWorldPoint(newTarget1);
		newTarget1.z = 0f;

        tutorialArrow.transform.position = newTarget1;
	}

	/// <summary>
	/// The pause button is looked up on the first call and cached for later calls.
	/// </summary>
	public void Pause(bool doPause)
	{
		if (pauseButton == null)
		{
			pauseButton = MenuManager.Instance.GetMenu(MenusToDisplay.InGameUI).transform.FindChild("NW_UI_INGAME_TOP/btn_pause").gameObject;
		}

		// Pausing stops the timers before locomotion, and resuming restarts locomotion before the
		// timers; a null CourseTimer is skipped both ways.
		if(doPause)
		{
            tutorialPause = true;
            Globals.PlayerTimer.Pause();
            if (Globals.CourseTimer != null)
            {
                Globals.CourseTimer.Pause();
            }

            PlayerLocomotion.TutorialPause(doPause);

        }
        else
        {
            PlayerLocomotion.TutorialPause(doPause);
            tutorialPause = false;
            Globals.PlayerTimer.Resume();
            if (Globals.CourseTimer != null)
            {
                Globals.CourseTimer.Resume();
            }
		}
	}

	/// <summary>
	/// Sends the current tutorialProgress value unchanged and reports the same value to the
	/// achievement manager; DesertSixTutorial then polls saveTutorial.isDone before finishing.
	/// </summary>
	public void ProgressTutorial()
	{
		if (saveTutorial == null)
		{
			saveTutorial = new NWSaveTutorialProgress();
		}
        saveTutorial.Send(Globals.Player.Data.tutorialProgress);

        AchievementManager.Instance.OnAchievementAction(AchievementType.TutorialComplete, Globals.Player.Data.tutorialProgress);
    }

    /// <summary>
    /// True only while progress is 6, 7 or 8 and the matching flag is set. For example, progress 7
    /// with canEnterTutorial_7 set gives true, and progress 9 always gives false.
    /// </summary>
    public bool TutorialInProgress()
    {
        if ((Globals.Player.Data.tutorialProgress == 6 && canEnterTutorial_6)
            || (Globals.Player.Data.tutorialProgress == 7 && canEnterTutorial_7)
            || (Globals.Player.Data.tutorialProgress == 8 && canEnterTutorial_8))
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}

/// <summary>
/// Scene component that forwards Unity's per-frame Update to the singleton; the manager only
/// advances while such a component is active and updating.
/// </summary>
public class TutorialManagerGO : MonoBehaviour
{

    void Update()
    {
        TutorialManager.Instance.Update();
    }
}
