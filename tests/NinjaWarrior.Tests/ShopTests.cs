/*
 * Drives the game through scripted taps as the seeded player and checks the shop by reading screen
 * dumps and the server log. Each test builds one script and runs it with Game.Play. It splits the
 * output on "> screen", so index i holds what the i-th "screen" step captured and index 0 holds
 * everything before the first. A second Play on the same Game then reads the counters again to
 * check that purchases are kept. The path constants below are joined into tap commands; only Buy,
 * Yes, Back and Boosts already carry the "tap " verb.
 */
using System.Linq;
using Xunit;

namespace NinjaWarrior.Tests
{
    // The money shop, and what is bought in the shop, as the seeded player Hana (5,200 coins; 130 gems after the day's login bonus).
    public class ShopTests
    {
        /// <summary>
        /// Home, Top, Shop and Money end in a slash so a child name can be appended directly; Top
        /// is also reused to build Back.
        /// </summary>
        const string Home = "GameUI_BASE/Menus/NW_UI_HOME/tbl_mainmenutable/tbl_draggable_panel/";
        const string Top = "GameUI_BASE/NW_UI_TOP_BANNER/top_bar/";
        const string Shop = "GameUI_BASE/Menus/NW_UI_SHOP/";
        const string Money = "GameUI_BASE/Menus/NW_UI_SHOP_SHIELD_SLOTS_GEMS/";
        /// <summary>
        /// Ends in the first digit of a two-digit box index, so Item + "6" names NW_UI_ITEM_BOX_06.
        /// </summary>
        const string Item = "GameUI_BASE/Menus/NW_UI_ITEM_INVENTORY/NW_UI_ITEM_MENU_BASE/parent_Cycler/pnl_Cycler/tbl_Cycler/NW_UI_ITEM_BOX_0";
        const string Buy = "tap GameUI_BASE/Menus/NW_UI_ITEM_INVENTORY/NW_UI_ITEM_MENU_LEFT_BOX/left_box/btn_red_big";
        /// <summary>
        /// In these scripts Yes comes after the screen step, so the screen captures the result
        /// popup before Yes closes it.
        /// </summary>
        const string Yes = "tap NW_UI_POPUP(Clone)/center_box/btn_choice_1";
        const string Back = "tap " + Top + "btn_back";
        const string Boosts = "tap GameUI_BASE/Menus/NW_UI_ITEM_INVENTORY/NW_UI_ITEM_MENU_BASE/top_bar/top_tabs/btn_boost";

        // The shop's three ways in: the Coin Pouch for 5 gems; the store's Gem Pack, which the billing stand-in
        // leaves unpaid; 5 slots for 10 gems; an 8-hour shield for 10 gems. All kept after a restart.
        [Fact]
        public void MoneyShopListsEachKindAndKeepsWhatIsBought()
        {
            using (Game game = new Game { Login = "seed-hana" })
            {
                // Only the two money rows get a Yes. The slots and shield rows are tapped and
                // captured with no popup step, yet gems fall from 125 to 105 across them, so those
                // taps buy at once.
                string[] shown = game.Play(InventoryTests.FromHome("tap " + Home + "btn_c_shop", "wait 2",
                    "tap " + Shop + "btn_coin\\/gem", "wait 2", "screen", "tap " + Money + "rows/row_0", "wait 2", "screen", Yes, "wait 1",
                    "tap " + Money + "rows/row_2", "wait 2", "screen", Yes, "wait 1", Back, "wait 2",
                    "tap " + Shop + "btn_inventory_slots", "wait 2", "tap " + Money + "rows/row_0", "wait 2", "screen", Back, "wait 2",
                    "tap " + Shop + "btn_shield", "wait 2", "tap " + Money + "rows/row_0", "wait 2", "screen")).Split("> screen");

                Assert.Contains(Money + "rows/row_0/lbl_name: Coin Pouch", shown[1]);
                Assert.Contains(Money + "rows/row_0/lbl_price: :img_gem:5", shown[1]);
                Assert.Contains(Money + "rows/row_2/lbl_name: Gem Pack", shown[1]);
                // 6,200 is the seeded 5,200 plus the pouch's 1,000 coins, and 125 on the next line
                // is 130 less its 5 gems.
                Assert.Contains(Top + "coin_and_gems/lbl_countCoin: 6,200", shown[2]);
                Assert.Contains(Top + "coin_and_gems/lbl_countGem: 125", shown[2]);
                Assert.Contains("lbl_body_message: The purchase did not go through.", shown[3]);
                Assert.Contains(Top + "coin_and_gems/lbl_countGem: 125", shown[3]);
                // By now the whole first script has run, so across all four purchases exactly one
                // server line starts with NWPURCHASEMONEY.
                Assert.Single(game.ServerLog.Split('\n').Where(l => l.StartsWith("NWPURCHASEMONEY")));
                Assert.DoesNotContain("RECEIPT", game.ServerLog);
                Assert.Contains(Money + "rows/row_0/lbl_name: 5 more slots", shown[4]);
                // 25 is the base capacity of 20 (the second test shows 7/20) plus the 5 slots
                // bought; 6 is the seeded item count.
                Assert.Contains(Money + "lbl_slot_num: 6/25", shown[4]);
                Assert.Contains(Money + "rows/row_0/lbl_name: Shield (8 hours)", shown[5]);
                Assert.Contains(Top + "shield_bar/lbl_countShield_hour: 7", shown[5]);
                // 105 = 125 − 10 for the slots − 10 for the shield.
                Assert.Contains(Top + "coin_and_gems/lbl_countGem: 105", shown[5]);

                // These asserts run on the whole output of this second run as one string, with no
                // split.
                string again = game.Play("wait 20", "tap " + Home + "btn_g_inventory", "wait 2", "screen", "quit");

                Assert.Contains(Top + "coin_and_gems/lbl_countCoin: 6,200", again);
                Assert.Contains(Top + "coin_and_gems/lbl_countGem: 105", again);
                Assert.Contains(Top + "shield_bar/lbl_countShield_hour: 7", again);
                // Read through the inventory's own slot label rather than the shop's.
                Assert.Contains("prnt_slot/lbl_slot_num: 6/25", again);
            }
        }

        // Rules: a bought part is listed at once with the slot count; the Coin Chest (500 coins) costs its 5 gems,
        // on the server too; a bought Iron Rice joins its stack of 2, and stays one stack after a restart.
        [Fact]
        public void WhatIsBoughtIsListedAtOnceChargedAndStacked()
        {
            using (Game game = new Game { Login = "seed-hana" })
            {
                // shown[1] is the inventory after the Straw Hat is bought and two Backs return
                // home. shown[2] follows the Coin Chest buy (box 03 on the boosts tab). The Iron
                // Rice buy (box 02) has no screen in this run and is checked after the restart.
                string[] shown = game.Play(InventoryTests.FromHome("tap " + Home + "btn_c_shop", "wait 2", "tap " + Shop + "btn_avatar_part", "wait 2",
                    "tap " + Item + "0", "wait 2", Buy, "wait 1", Yes, "wait 2", Back, "wait 2", Back, "wait 2",
                    "tap " + Home + "btn_g_inventory", "wait 2", "screen", Back, "wait 2", "tap " + Home + "btn_c_shop", "wait 2", "tap " + Shop + "btn_boost", "wait 2",
                    "tap " + Item + "3", "wait 2", Buy, "wait 1", Yes, "wait 2", "screen", "tap " + Item + "2", "wait 2", Buy, "wait 1", Yes, "wait 2")).Split("> screen");

                // The new hat lands in box 06, and the count goes from 6 to 7 items of 20.
                Assert.Contains(Item + "6/btn_item/lbl_item_name: Straw Hat", shown[1]);
                Assert.Contains("prnt_slot/lbl_slot_num: 7/20", shown[1]);
                Assert.Contains(Top + "coin_and_gems/lbl_countGem: 125", shown[2]);
                // Gems are 130 − 5 for the chest. Coins are 5,200 − hat + 500 from the chest =
                // 4,900, which puts the hat at 800 coins.
                Assert.Contains(Top + "coin_and_gems/lbl_countCoin: 4,900", shown[2]);

                // Boosts switches the inventory to its boosts tab so that the Iron Rice stack is
                // drawn.
                string again = game.Play("wait 20", "tap " + Home + "btn_g_inventory", "wait 2", Boosts, "wait 2", "screen", "quit");

                Assert.Contains(Top + "coin_and_gems/lbl_countGem: 125", again);
                // 4,900 − 4,750 = 150 coins for the Iron Rice, with gems unchanged.
                Assert.Contains(Top + "coin_and_gems/lbl_countCoin: 4,750", again);
                // A single line naming Iron Rice means the bought unit merged into the existing
                // stack instead of taking a new box; x3 is the seeded 2 plus the 1 bought.
                Assert.Single(again.Split('\n').Where(l => l.EndsWith("lbl_item_name: Iron Rice")));
                Assert.Contains(Item + "1/btn_item/lbl_boost_count: x3", again);
            }
        }
    }
}
