/*
 * Shows the off sprite only while the tab button is deactivated, and hides it once the button is
 * activated.
 */
using UnityEngine;

public class MainTabButton : TabButton
{
    public GameObject offSprite;

    public override void ActivateButton(bool isButtonActiavted)
    {
        base.ActivateButton(isButtonActiavted);
        UIUtils.SetUIWidgetRecursively(offSprite, !isButtonActiavted);
    }
}
