/*
 * Shows and hides the shop category screen and sends its button clicks on to the other shop menus.
 * Enter turns the widgets on and sets the top bar banner to the localized shop header, while
 * Initialize and Exit turn them off. A click on a known button opens the parts/boost shop or the
 * money shop, passing a string that names the section.
 */
using System;

using NinjaWarriorClassLib;
using MongoDB.Bson;

using UnityEngine;

public class Menu_ShopCatSelection : Menu_Base
{
    public override void Initialize() {
        UIUtils.SetUIWidgetRecursively(gameObject , false);
    }

    public override void Enter(string opParams) {
        UIUtils.SetUIWidgetRecursively(gameObject , true);

        TopBar.instance.ShowBanner(true);
        TopBar.instance.SetBannerText(Localization.instance.Localize("ID_SHOP_HEADER"));
    }

    public override void Update() {

    }

    public override void Exit() {
        UIUtils.SetUIWidgetRecursively(gameObject , false);
    }

    /// <summary>
    /// Sender names must match exactly; a click on any other button opens nothing.
    /// </summary>
    public override void ReceiveEvent(MenuEventParam param) {
        if(param.eventType == MenuEvents.ButtonClicked) {
            switch(param.sender.name) {
                case "btn_avatar_part":
                    MenuManager.Instance.ShowMenu(MenusToDisplay.PartsBoostShop , "parts");
                    break;
                case "btn_boost":
                    MenuManager.Instance.ShowMenu(MenusToDisplay.PartsBoostShop , "boost");
                    break;
                case "btn_coin/gem":
                    MenuManager.Instance.ShowMenu(MenusToDisplay.MoneyShop , "money");
                    break;
                case "btn_inventory_slots":
                    MenuManager.Instance.ShowMenu(MenusToDisplay.MoneyShop , "slots");
                    break;
                case "btn_shield":
                    MenuManager.Instance.ShowMenu(MenusToDisplay.MoneyShop , "shield");
                    break;
            }

            // Runs for every click event, whether or not a button name matched.
            GC.Collect();
        }
    }
}
