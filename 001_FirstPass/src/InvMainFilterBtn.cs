/*
 * Sets a filter button's look from two flags. MakeActive toggles the active circle and keeps the
 * inactive circle shown, but does nothing while the button is disabled. DisableButton swaps
 * between the enabled sprites and icon and the disabled ones, and turns the collider off so clicks
 * stop reaching the button.
 */
using UnityEngine;

public class InvMainFilterBtn : MonoBehaviour
{
    public UISprite activeCircle;
    public UISprite inactiveCircle;
    public GameObject iconEnabled;
    public UISprite disabledCircle;
    public GameObject iconDisabled;
    /// <summary>
    /// Set only by DisableButton; while true, MakeActive calls leave the sprites untouched.
    /// </summary>
    bool disabled = false;

    public void MakeActive(bool active)
    {
        if (!disabled)
        {
            if (active)
            {
                activeCircle.enabled = true;
            }
            else
            {
                activeCircle.enabled = false;
            }
            inactiveCircle.enabled = true;
            disabledCircle.enabled = false;
        }
    }

    public void DisableButton(bool disable)
    {
        disabled = disable;
        if (disabled)
        {
            activeCircle.enabled = false;
            inactiveCircle.enabled = false;
            UIUtils.SetUIWidgetRecursively(iconEnabled, false);
            disabledCircle.enabled = true;
            UIUtils.SetUIWidgetRecursively(iconDisabled, true);
            this.gameObject.collider.enabled = false;
        }
        else
        {
            // Re-enabling always clears the active highlight, so a later MakeActive(true) is
            // needed to show it again.
            activeCircle.enabled = false;
            inactiveCircle.enabled = true;
            UIUtils.SetUIWidgetRecursively(iconEnabled, true);
            disabledCircle.enabled = false;
            UIUtils.SetUIWidgetRecursively(iconDisabled, false);
            this.gameObject.collider.enabled = true;
        }
    }
}
