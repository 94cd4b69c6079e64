/*
 * Two menu tests share one Game and play each seeded player's session through Social.As, then
 * check the dumps and the server log. The gift test runs Hana's session first, then two of
 * Kenji's. Kenji's first dump gives the wall row index that his second session taps. ItemMenu
 * holds the inventory paths that both tests reuse.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace NinjaWarrior.Tests
{
    // Gifts to a friend and buying a set, as the seeded players do them from their menus.
    internal static class ItemMenu
    {
        public const string Inv = "GameUI_BASE/Menus/NW_UI_ITEM_INVENTORY/";
        /// <summary>
        /// Ends in "NW_UI_ITEM_BOX_0" so that a digit can be appended: Item + "5" gives
        /// ".../NW_UI_ITEM_BOX_05", the sixth box.
        /// </summary>
        public const string Item = Inv + "NW_UI_ITEM_MENU_BASE/parent_Cycler/pnl_Cycler/tbl_Cycler/NW_UI_ITEM_BOX_0";
        /// <summary>
        /// Already a full "tap" command, so callers pass it as a script line with no prefix.
        /// </summary>
        public const string Big = "tap " + Inv + "NW_UI_ITEM_MENU_LEFT_BOX/left_box/btn_red_big";
    }

    public class GiftTests
    {
        // Hana opens Kenji's profile from her friends, gives him her spare shirt from the inventory in gift mode; the
        // gift's message on Kenji's wall leads to his gift inbox, where he claims it into his inventory.
        [Fact]
        public void A_gift_given_from_a_friends_profile_is_claimed_from_the_friends_wall()
        {
            using (Game game = new Game())
            {
                Social.Home(game, "seed-hana", "seed-kenji");
                // Box 5 is Hana's spare Training Shirt. Big then offers it as a gift, and
                // Social.Yes confirms the popup that the checks below read.
                string hana = Social.As(game, "seed-hana", Social.Boot, "tap " + Social.HomeMenu + "btn_k_friend", "wait 2",
                    "tap " + Social.Friends + "btn_tabs/btn_your_friend", "wait 2",
                    "tap " + Social.FriendRows + Social.Kenji + "_NW_UI_FRIENDS_BOX", "wait 3", "screen",
                    "tap " + Social.Profile + "btn_send_gift", "wait 2", "tap " + ItemMenu.Item + "5", "wait 1", ItemMenu.Big, "wait 1", "screen",
                    Social.Yes, "wait 2", "screen", "quit");
                Assert.Contains(Social.Profile + "lbl_username: Kenji", hana);
                Assert.Contains(Social.Profile + "lbl_user_lvl: 8", hana);
                Assert.Contains("lbl_body_message: Give Training Shirt to Kenji?", hana);
                Assert.Contains("NWSENDWALLMESSAGE Hana SUCCESS", game.ServerLog);
                // The text after the last "> screen" is the dump taken after confirming. So the
                // slot count is read once the shirt has left Hana's six items, giving 5/20.
                string after = hana.Substring(hana.LastIndexOf("> screen"));
                Assert.Contains("prnt_slot/lbl_slot_num: 5/20", after);
                // The trailing slash matches only child paths of box 05, so this checks that no
                // sixth box remains. A box 050 or similar is not matched.
                Assert.DoesNotContain(ItemMenu.Item + "5/", after);

                string wall = Social.As(game, "seed-kenji", Social.Boot, "tap " + Social.Wall, "wait 2", "screen", "quit");
                // The wall's row index is not fixed, so the CLAIM reply is found by regex. Its
                // number is then put into the tap path of Kenji's next session.
                Match row = Regex.Match(wall, "tbl_messages/(\\d+)/btn_reply/lbl_reply: CLAIM");
                // If no row is found, the whole wall dump is the failure message.
                Assert.True(row.Success, wall);
                string inbox = "GameUI_BASE/Menus/NW_UI_TEMP_INBOX/temp_items_parent/pnl_temp_items/tbl_temp_items/part/";
                // This is a fresh session as Kenji. It claims from the gift inbox, confirms, goes
                // home, and opens the inventory, so the last dump shows where the shirt landed.
                string kenji = Social.As(game, "seed-kenji", Social.Boot, "tap " + Social.Wall, "wait 2",
                    "tap " + Social.Wall + "/pnl_wall_messages/tbl_messages/" + row.Groups[1].Value + "/btn_reply", "wait 3", "screen",
                    "tap " + inbox + "btn_collect", "wait 2", Social.Yes, "wait 1",
                    "tap GameUI_BASE/NW_UI_TOP_BANNER/top_bar/btn_home", "wait 2", "tap " + Social.HomeMenu + "btn_g_inventory", "wait 2", "screen", "quit");
                Assert.Contains(inbox + "lbl_avatar_part_name: Training Shirt", kenji);
                Assert.Contains("NWCLAIMGIFTITEM Kenji SUCCESS", game.ServerLog);
                Assert.Contains(ItemMenu.Item + "1/btn_item/lbl_item_name: Training Shirt", kenji);
                Assert.Contains("prnt_slot/lbl_slot_num: 2/20", kenji);
            }
        }
    }

    public class SetTests
    {
        // The shop's categories and its set tab, which lists the ninja set by its name; Hana buys it for its coins.
        [Fact]
        public void The_ninja_set_is_bought_from_the_shops_set_tab()
        {
            using (Game game = new Game())
            {
                Social.Home(game, "seed-hana");
                string hana = Social.As(game, "seed-hana", Social.Boot, "tap " + Social.HomeMenu + "btn_c_shop", "wait 2", "screen",
                    "tap GameUI_BASE/Menus/NW_UI_SHOP/btn_avatar_part", "wait 2",
                    "tap " + ItemMenu.Inv + "NW_UI_ITEM_MENU_BASE/top_bar/tabs_avatar_part/btn_g_set", "wait 2",
                    "tap " + ItemMenu.Item + "0", "wait 2", ItemMenu.Big, "wait 1", "screen", Social.Yes, "wait 2", "screen", "quit");
                Assert.Contains("NW_UI_SHOP/btn_avatar_part/lbl_avatar_part: Avatar Parts", hana);
                Assert.Contains("NW_UI_SHOP/btn_boost/lbl_boost: Boosts", hana);
                Assert.Contains("NW_UI_SHOP/btn_inventory_slots/lbl_inventory_slots: Inventory Slots", hana);
                Assert.Contains("NW_UI_SHOP/btn_shield/lbl_shield: Shields", hana);
                Assert.Contains("tabs_avatar_part/btn_g_set/lbl_tab: Sets", hana);
                Assert.Contains(ItemMenu.Item + "0/btn_item/lbl_item_name: Ninja Set", hana);
                Assert.Contains("lbl_body_message: Buy Ninja Set for :img_coin:500?", hana);
                Assert.Contains("NWPURCHASESET Hana SUCCESS", game.ServerLog);
                // The count is read only after the last "> screen", so the count from before the
                // purchase cannot satisfy the check: 5,200 − 500 = 4,700.
                Assert.Contains("coin_and_gems/lbl_countCoin: 4,700", hana.Substring(hana.LastIndexOf("> screen")));
            }
        }
    }
}
