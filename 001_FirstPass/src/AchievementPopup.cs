/*
 * Shows a queue of achievement notices one at a time, each as a fading popup. Start caches the
 * label, the badge sprites and every child widget, and leaves the widgets almost transparent.
 * ShowAchievement adds to the queue and starts the coroutine only if it is not already running.
 * The coroutine reads the front entry with Peek, shows its badge and localized tier name, fades
 * the widgets out over 3.5 seconds, then dequeues it and waits five seconds before the next entry.
 * When the queue is empty it clears the running flag, so the next call starts a new coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NinjaWarriorClassLib.Achievements;
using Ixnonex;
using Ixnonex.NinjaWarrior;

public class AchievementPopup : MonoBehaviour
{
    public static AchievementPopup instance;
    /// <summary>
    /// One static WaitForSeconds object is reused for the five-second gap after every popup, rather
    /// than created per achievement.
    /// </summary>
    static WaitForSeconds waitForSecs = new WaitForSeconds(5f);
    private const float timerAmount = 3.5f;

    private UILabel achievementDescLbl;
    private List<UIWidget> widgets;
    private bool showingAchievements;
    private Queue<Achievement> achievementsToShow;
    private UISprite bronzeSprite;
    private UISprite silverSprite;
    private UISprite goldSprite;

    private void Start()
    {
        instance = this;
        achievementDescLbl = transform.FindChild("achievementParent/lbl_achievement_desc").GetComponent<UILabel>();
        widgets = new List<UIWidget>();
        achievementsToShow = new Queue<Achievement>();
        showingAchievements = false;
        widgets.AddRange(GetComponentsInChildren<UIWidget>());
        foreach (UIWidget widge in widgets)
        {
            // Widgets start at alpha 0.01 rather than 0, so they are close to invisible until an
            // achievement is shown.
            widge.color = new Color(widge.color.r, widge.color.g, widge.color.b, 0.01f);
        }
        bronzeSprite = transform.FindChild("achievementParent/spr_badge_bronze").GetComponent<UISprite>();
        silverSprite = transform.FindChild("achievementParent/spr_badge_silver").GetComponent<UISprite>();
        goldSprite = transform.FindChild("achievementParent/spr_badge_gold").GetComponent<UISprite>();
    }

    public void ShowAchievement(Achievement ach)
    {
        achievementsToShow.Enqueue(ach);
        // Calls made while the coroutine runs only add to the queue, and their entries are shown
        // in order after the current one.
        if (showingAchievements == false)
        {
            showingAchievements = true;
            StartCoroutine(ShowAchievementCo());
        }

    }

    private IEnumerator ShowAchievementCo()
    {
        while (achievementsToShow.Count > 0)
        {
            AudioController.Play(Globals.happy);
            float timer = timerAmount;
            int currentTier = achievementsToShow.Peek().currentTier;
            // Tier 0, 1 and 2 map to bronze, silver and gold; any other tier value leaves all
            // three badges hidden.
            bronzeSprite.enabled = (currentTier==0);
            silverSprite.enabled = (currentTier==1);
            goldSprite.enabled = (currentTier==2);
            foreach (UIWidget widge in widgets)
            {
                widge.color = new Color(widge.color.r, widge.color.g, widge.color.b, widge.color.a);
            }

            achievementDescLbl.text = Localization.instance.Localize(achievementsToShow.Peek().tiers[achievementsToShow.Peek().currentTier].name);
            yield return Globals.waitForEndOfFrame;

            // Alpha follows timer/3.5, so it goes from 1 down toward 0; for example, 1.75 seconds
            // in, the alpha is 1.75/3.5 = 0.5.
            while (timer > 0)
            {

                foreach (UIWidget widge in widgets)
                {
                    widge.color = new Color(widge.color.r, widge.color.g, widge.color.b, timer/timerAmount);
                }
                timer -= Time.deltaTime;
                yield return Globals.waitForEndOfFrame;
            }

            // Dequeuing only after the fade keeps Peek pointing at the shown achievement for the
            // whole display.
            achievementsToShow.Dequeue();
            yield return waitForSecs;
        }

        showingAchievements = false;
    }
}
