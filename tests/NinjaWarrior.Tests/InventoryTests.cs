/*
 * Each test logs in as seed-hana, reaches the home menu through FromHome, taps scene objects by
 * their full paths, and checks the labels in the dumps and the lines in the server log. The
 * constants are path prefixes, and Item ends in "BOX_0" so that a digit picks the box. Several
 * tests split the dump at a tapped command to compare the state before and after it. Others call
 * Play again on the same Game to check that a result survives a restart.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace NinjaWarrior.Tests
{
    // Inventory, shop, enhance, evolve and the chance draws, as the seeded player Hana
    // (5,200 coins; 120 gems, 130 after the day's login bonus).
    public class InventoryTests
    {
        /// <summary>
        /// Used only by the chance test, which takes the login bonus by hand instead of through
        /// Game.ToHome so that it reaches the chance reminder.
        /// </summary>
        const string Box = "GameUI_BASE/Menus/NW_UI_LOGIN_BONUS/center_box/scrn_login_bonus_screen/tbl_calendar_boxes/NW_UI_LOGIN_BONUS_BOX_13";
        const string Home = "GameUI_BASE/Menus/NW_UI_HOME/tbl_mainmenutable/tbl_draggable_panel/";
        const string Top = "GameUI_BASE/NW_UI_TOP_BANNER/top_bar/coin_and_gems/";
        const string Inv = "GameUI_BASE/Menus/NW_UI_ITEM_INVENTORY/";
        const string Item = Inv + "NW_UI_ITEM_MENU_BASE/parent_Cycler/pnl_Cycler/tbl_Cycler/NW_UI_ITEM_BOX_0";
        const string Left = Inv + "NW_UI_ITEM_MENU_LEFT_BOX/left_box/";
        /// <summary>
        /// Yes and No are paths with no "tap" prefix: the popup clone's first and second choice
        /// buttons.
        /// </summary>
        const string Yes = "NW_UI_POPUP(Clone)/center_box/btn_choice_1";
        const string No = "NW_UI_POPUP(Clone)/center_box/btn_choice_2";
        const string Chest = "GameUI_BASE/Menus/NW_UI_CHANCE_DAILY/center_box/";

        // The day's first start: the login bonus, its reward, the chance reminder, the event banner, then home.
        internal static string[] FromHome(params string[] lines)
        {
            // Game.ToHome is a sequence of script lines. This appends the caller's lines and a
            // final "quit", so FromHome("screen") plays ToHome, then "screen", then "quit".
            return Game.ToHome.Concat(lines).Concat(new[] { "quit" }).ToArray();
        }

        // Hana's items in inventory order: 0 Headband, 1 Training Shirt (worn), 2 Training Pants,
        // 3 Training Shoes (worn), 4 Ninja Tabi (level 5), 5 the spare Training Shirt.
        [Fact]
        public void EquippingChangesStatsAndStaysSellingPaysThePrice()
        {
            using (Game game = new Game { Login = "seed-hana" })
            {
                // Box 4 (the Tabi) is equipped with the small right button, then box 5 (the spare
                // shirt) is sold with the white button. A dump follows each step, so the checks
                // can see both jump differences.
                string shown = game.Play(FromHome("tap " + Home + "btn_g_inventory", "wait 2", "screen",
                    "tap " + Item + "4", "wait 2", "tap " + Left + "btn_red_small_right", "wait 2", "screen",
                    "tap " + Item + "5", "wait 1", "tap " + Left + "btn_white_small", "wait 1", "screen", "tap " + Yes, "wait 2", "screen"));

                Assert.Contains(Item + "4/btn_item/lbl_item_name: Ninja Tabi", shown);
                Assert.Contains(Left + "NW_UI_STATS_BARS/bar_a_jmp/lbl_difference_numb: 40", shown);
                Assert.Contains("NWSETAVATARPART Hana SUCCESS", game.ServerLog);
                // Equipping the Tabi doubles the jump difference shown for it, from 40 to 80.
                Assert.Contains(Left + "NW_UI_STATS_BARS/bar_a_jmp/lbl_difference_numb: 80", shown);
                Assert.Contains(Left + "btn_red_small_right/lbl_label: Unequip", shown);
                Assert.Contains("lbl_body_message: Sell Training Shirt for 50 coins?", shown);
                Assert.Contains("NWSELLITEM Hana SUCCESS", game.ServerLog);
                // The sale adds 50 to the 5,200 coins: 5,250. One item fewer than six gives the
                // 5/20 slot count.
                Assert.Contains(Top + "lbl_countCoin: 5,250", shown);
                Assert.Contains("prnt_slot/lbl_slot_num: 5/20", shown);

                // A second start on the same Game, begun with a plain wait and not FromHome. It
                // checks that the coins, the equip and the sale outlast the restart.
                shown = game.Play("wait 20", "tap " + Home + "btn_g_inventory", "wait 2", "screen", "tap " + Item + "4", "wait 2", "screen", "quit");

                Assert.Contains(Top + "lbl_countCoin: 5,250", shown);
                // Only the text before the first item tap is kept. The 80 therefore has to come
                // from the inventory as it first opens, not from the dump taken after the Tabi is
                // picked.
                Assert.Contains(Left + "NW_UI_STATS_BARS/bar_a_jmp/lbl_difference_numb: 80", shown.Split("> tap " + Item)[0]);
                Assert.Contains(Left + "btn_red_small_right/lbl_label: Unequip", shown);
                Assert.DoesNotContain(Item + "5/btn_item/lbl_item_name", shown);
            }
        }

        // Customize: the skin colours and genders listed from the reference data; choosing another
        // and equipping it sends both to the server.
        [Fact]
        public void SkinAndGenderAreSetFromCustomize()
        {
            const string Tabs = Inv + "NW_UI_ITEM_MENU_BASE/top_bar/";
            using (Game game = new Game { Login = "seed-hana" })
            {
                // In the skin tab, box 4 is Dark. In the gender tab, box 0 is Male. Each is chosen
                // and then equipped with the big red button.
                string shown = game.Play(FromHome("tap " + Home + "btn_g_inventory", "wait 2", "tap " + Tabs + "top_tabs/btn_customize", "wait 2",
                    "tap " + Tabs + "tabs_customize/btn_b_skin", "wait 2", "screen", "tap " + Item + "4", "wait 2", "tap " + Left + "btn_red_big", "wait 2",
                    "tap " + Tabs + "tabs_customize/btn_d_gender", "wait 2", "screen", "tap " + Item + "0", "wait 3", "tap " + Left + "btn_red_big", "wait 2"));

                Assert.Contains(Item + "4/btn_item/lbl_item_name: Dark", shown);
                Assert.Contains(Item + "0/btn_item/lbl_item_name: Male", shown);
                // Each equip is expected to send its own request, so two lines counted by prefix
                // across the newline-split log.
                Assert.Equal(2, game.ServerLog.Split('\n').Count(l => l.StartsWith("NWSETGENDERANDSKIN Hana SUCCESS")));
            }
        }

        // The hat costs 800 coins; the gi 150 gems, more than Hana has: the game's own refusal,
        // whose yes leads to the money shop, where nothing is bought (billing answers unpaid).
        [Fact]
        public void ShopSellsForCoinsAndRefusesWhatCannotBePaid()
        {
            using (Game game = new Game { Login = "seed-hana" })
            {
                // Box 0 is the Straw Hat, bought for coins and confirmed. Box 1 is the gi, which
                // costs more gems than Hana has. Its confirm is the game's own refusal, and Yes on
                // it leads to the money shop.
                string shown = game.Play(FromHome("tap " + Home + "btn_c_shop", "wait 2", "tap GameUI_BASE/Menus/NW_UI_SHOP/btn_avatar_part", "wait 2",
                    "tap " + Item + "0", "wait 2", "tap " + Left + "btn_red_big", "wait 1", "screen", "tap " + Yes, "wait 2", "screen",
                    "tap " + Item + "1", "wait 2", "tap " + Left + "btn_red_big", "wait 1", "screen", "tap " + Yes, "wait 2", "screen"));

                Assert.Contains(Item + "0/btn_item/lbl_item_name: Straw Hat", shown);
                Assert.Contains("lbl_body_message: Buy Straw Hat for :img_coin:800?", shown);
                Assert.Contains("NWACQUIREITEM Hana SUCCESS", game.ServerLog);
                // 5,200 − 800 = 4,400 coins after the hat.
                Assert.Contains(Top + "lbl_countCoin: 4,400", shown);
                Assert.Contains("lbl_body_message: You don't have enough to buy this. Visit the shop?", shown);
                // The refused gi sends no request, so exactly one acquire line appears.
                Assert.Single(game.ServerLog.Split('\n').Where(l => l.StartsWith("NWACQUIREITEM")));
                // The last segment after a Yes tap is the money shop. It still shows 130 gems, the
                // 120 plus the day's bonus of 10, and no receipt reaches the log.
                Assert.Contains(Top + "lbl_countGem: 130", shown.Split("> tap " + Yes).Last());
                Assert.DoesNotContain("RECEIPT", game.ServerLog);

                // The restart checks that the hat and the coin count were kept by the server and
                // not just drawn on screen.
                shown = game.Play("wait 20", "tap " + Home + "btn_g_inventory", "wait 2", "screen", "quit");

                Assert.Contains("btn_item/lbl_item_name: Straw Hat", shown);
                Assert.Contains(Top + "lbl_countCoin: 4,400", shown);
            }
        }

        // The spare shirt fed into the Headband: its XP fills a level, the coins are paid, the shirt is gone.
        [Fact]
        public void EnhanceFeedsTheSpareShirtIntoTheHeadband()
        {
            using (Game game = new Game { Login = "seed-hana" })
            {
                // Box 0 (the Headband) is the item being enhanced and box 5 (the spare shirt) is
                // what it is fed. The big red button and Yes then run the enhance.
                string shown = game.Play(FromHome("tap " + Home + "btn_h_enhance", "wait 2",
                    "tap " + Item + "0", "wait 2", "tap " + Item + "5", "wait 2", "screen",
                    "tap " + Left + "btn_red_big", "wait 2", "tap " + Yes, "wait 3", "screen"));

                Assert.Contains(Left + "btn_red_big/lbl_bottom: :img_coin:50", shown);
                Assert.Contains("NWENHANCE Hana SUCCESS", game.ServerLog);
                string after = shown.Split("> tap " + Yes).Last();
                // The part after the Yes tap is after the enhance: 5,200 − 50 = 5,150 coins, the
                // Headband at level 2, and no box 5.
                Assert.Contains(Top + "lbl_countCoin: 5,150", after);
                Assert.Contains(Left + "NW_UI_ITEM_BOX/btn_item/lvl_parent/lbl_Lv_num: 2", after);
                Assert.DoesNotContain(Item + "5/btn_item/lbl_item_name", after);
            }
        }

        // The Headband evolves for 1,000 coins into the Master Headband; its hour (shown as such
        // before) runs and is skipped for a gem a minute.
        [Fact]
        public void EvolveStartsItsTimerAndGemsFinishIt()
        {
            using (Game game = new Game { Login = "seed-hana" })
            {
                // The first big-red/Yes pair starts the evolve. The second pair asks to finish it
                // at once for gems, and its dump holds that price.
                string shown = game.Play(FromHome("tap " + Home + "btn_i_evolve", "wait 2",
                    "tap " + Item + "0", "wait 2", "screen", "tap " + Left + "btn_red_big", "wait 2", "tap " + Yes, "wait 3", "screen",
                    "tap " + Left + "btn_red_big", "wait 2", "screen", "tap " + Yes, "wait 3", "screen"));

                // The text before the first tap on the left box holds the dump taken before
                // evolving, where the hour still reads 1h 0m.
                Assert.Contains("evolve_time/lbl_time_required: 1h 0m", shown.Split("> tap " + Left)[0]);
                Assert.Contains("NWEVOLVE Hana SUCCESS", game.ServerLog);
                // 5,200 − 1,000 = 4,200 coins after the evolve is paid.
                Assert.Contains(Top + "lbl_countCoin: 4,200", shown);
                Assert.Contains(Left + "NW_UI_ITEM_BOX/btn_item/lbl_item_name: Master Headband", shown);
                // Depending on how many seconds pass before the dump, the running timer may still
                // read 1h 0m or already a value in the 59th minute.
                Assert.Matches(@"evolve_time/lbl_time_required: (1h 0m|59m \d+s)", shown);
                // At a gem a minute, the price read from the confirm is 59 or 60, depending on
                // when it was taken.
                int gems = int.Parse(Regex.Match(shown, @"lbl_body_message: Finish evolving now for (\d+) gems\?").Groups[1].Value);
                Assert.InRange(gems, 59, 60);
                Assert.Contains("NWEVOLVESKIP Hana SUCCESS", game.ServerLog);
                string after = shown.Split("> tap " + Yes).Last();
                // The gem count after the skip is 130 minus that price: with 60, 70 remain.
                Assert.Contains(Top + "lbl_countGem: " + (130 - gems), after);
                Assert.Contains(Left + "btn_red_big/lbl_mid: Max level", after);
            }
        }

        // Rules: the Tabi's ten hours cost more gems to skip than Hana has; with 200 coins left the
        // daily chance after the free one is refused too.
        [Fact]
        public void TooFewGemsToSkipAndTooFewCoinsForTheDailyChanceAreRefused()
        {
            using (Game game = new Game { Login = "seed-hana" })
            {
                // The Tabi (box 4) is evolved. Its skip is then offered and declined with No,
                // because its price is more than 130 gems. Next the daily chest is drawn once, the
                // chance menu is reopened, and daily is tapped again for a dump of the refusal.
                string shown = game.Play(FromHome("tap " + Home + "btn_i_evolve", "wait 2",
                    "tap " + Item + "4", "wait 2", "tap " + Left + "btn_red_big", "wait 2", "tap " + Yes, "wait 3",
                    "tap " + Left + "btn_red_big", "wait 2", "screen", "tap " + No, "wait 1",
                    "tap GameUI_BASE/NW_UI_TOP_BANNER/top_bar/btn_back", "wait 2", "tap " + Home + "btn_f_chance", "wait 2", "tap GameUI_BASE/Menus/NW_UI_CHANCE/btn_daily", "wait 2",
                    "tap " + Chest + "btn_chance_1", "wait 4", "tap " + Chest.TrimEnd('/'), "wait 1", "tap " + Chest.TrimEnd('/'), "wait 2",
                    "tap " + Home + "btn_f_chance", "wait 2", "tap GameUI_BASE/Menus/NW_UI_CHANCE/btn_daily", "wait 2", "screen"));

                Assert.Contains("NWEVOLVE Hana SUCCESS", game.ServerLog);
                Assert.Contains(Top + "lbl_countCoin: 200", shown);
                Assert.Contains("lbl_body_message: You don't have enough to buy this. Visit the shop?", shown);
                // No skip request is sent, because No answered the not-enough prompt.
                Assert.DoesNotContain("NWEVOLVESKIP", game.ServerLog);
                // Only the first draw reaches the server, since the second daily chance is refused
                // on screen for lack of coins.
                Assert.Single(game.ServerLog.Split('\n').Where(l => l.StartsWith("NWGETGACHAREWARD Hana SUCCESS")));
                Assert.Contains("lbl_body_message: You don't have enough coins!", shown);
            }
        }

        // From the reminder after the login bonus: the free chance; then the daily chance for the
        // globals' 500 coins and the rare one for 20 gems, each reward shown; each screen's fixed labels.
        [Fact]
        public void ChanceDrawsPayTheGlobalsPricesAndShowTheReward()
        {
            using (Game game = new Game { Login = "seed-hana" })
            {
                // This test starts with a plain wait and not FromHome. It taps the login bonus box
                // and the reward's OK itself, so it can reach the chance reminder and its free
                // draw.
                string shown = game.Play("wait 20", "tap " + Box, "wait 2", "tap GameUI_BASE/Menus/NW_UI_REWARD_POPUP/btn_ok", "wait 1", "screen",
                    "tap GameUI_BASE/Menus/NW_UI_CHANCE_REMINDER/btn_daily_chance", "wait 2", "tap " + Chest + "btn_chance_0", "wait 4", "screen",
                    "tap " + Chest.TrimEnd('/'), "wait 1", "tap " + Chest.TrimEnd('/'), "wait 2",
                    "tap " + Home + "btn_f_chance", "wait 2", "screen", "tap GameUI_BASE/Menus/NW_UI_CHANCE/btn_daily", "wait 2",
                    "tap " + Chest + "btn_chance_1", "wait 4", "screen", "tap " + Chest.TrimEnd('/'), "wait 1", "tap " + Chest.TrimEnd('/'), "wait 2",
                    "tap " + Home + "btn_f_chance", "wait 2", "tap GameUI_BASE/Menus/NW_UI_CHANCE/btn_rare", "wait 2",
                    "tap " + Chest + "btn_chance_2", "wait 4", "screen", "quit");

                // Split on "> screen", segment 1 is the reminder, 2 the free draw, 3 the chance
                // menu, 4 the daily draw, and 5 the rare draw. Segment 0 holds only what came
                // before the first dump.
                string[] draws = shown.Split("> screen");
                // Three draws in all: free, daily and rare, each logged once.
                Assert.Equal(3, game.ServerLog.Split('\n').Count(l => l.StartsWith("NWGETGACHAREWARD Hana SUCCESS")));
                Assert.Contains("NW_UI_CHANCE_REMINDER/lbl_reminder: Your free daily chance is waiting!", draws[1]);
                Assert.Contains("NW_UI_CHANCE_REMINDER/btn_home/lbl_home: HOME", draws[1]);
                Assert.Contains("NW_UI_CHANCE_REMINDER/btn_daily_chance/lbl_daily_chance: DAILY CHANCE", draws[1]);
                Assert.Contains(Chest + "result/lbl_reward: ", draws[2]);
                Assert.Contains(Chest + "result/lbl_received: RECEIVED!", draws[2]);
                Assert.Contains("NW_UI_CHANCE/btn_daily/lbl_free_daily_chance: DAILY CHANCE", draws[3]);
                Assert.Contains("NW_UI_CHANCE/btn_daily/lbl_cost: COST", draws[3]);
                Assert.Contains("NW_UI_CHANCE/btn_daily/lbl_coins_num: 500", draws[3]);
                Assert.Contains("NW_UI_CHANCE/btn_rare/lbl_rare_chance: RARE CHANCE", draws[3]);
                Assert.Contains("NW_UI_CHANCE/btn_rare/lbl_gem_num: 20", draws[3]);
                Assert.Contains(Chest + "result/lbl_reward: ", draws[4]);
                Assert.Contains(Chest + "result/lbl_reward: ", draws[5]);
            }
        }
    }
}
