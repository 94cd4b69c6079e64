using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace NinjaWarrior.Tests
{
    // The information screens of the home menu, as the seeded player Hana.
    public class HomeScreensTests
    {
        const string Box = "GameUI_BASE/Menus/NW_UI_LOGIN_BONUS/center_box/scrn_login_bonus_screen/tbl_calendar_boxes/NW_UI_LOGIN_BONUS_BOX_";
        const string Home = "GameUI_BASE/Menus/NW_UI_HOME/tbl_mainmenutable/tbl_draggable_panel/";
        const string Top = "GameUI_BASE/NW_UI_TOP_BANNER/top_bar/";

        // Hana's first start of the day: the login bonus, then on to the home menu, then the lines.
        static string[] FromHome(params string[] lines)
        {
            return Game.ToHome.Concat(lines).Concat(new[] { "quit" }).ToArray();
        }

        // Hana's bonus is due: the calendar, today's box (her 13th login), the reward, the chance
        // reminder, the event banner, then the home menu; a second start that day goes straight home.
        [Fact]
        public void TheDaysLoginBonusIsPaidOnceThenTheBannerLeadsHome()
        {
            using (Game game = new Game { Login = "seed-hana" })
            {
                string shown = game.Play("wait 20", "tap " + Box + "13", "wait 2", "screen",
                    "tap GameUI_BASE/Menus/NW_UI_REWARD_POPUP/btn_ok", "wait 1",
                    "tap GameUI_BASE/Menus/NW_UI_CHANCE_REMINDER/btn_home", "wait 2", "screen",
                    "tap GameUI_BASE/Menus/NW_UI_EVENT_MENU/Container/go_home/NW_EVENT_BUTTON(Clone)", "wait 2", "screen", "quit");

                Assert.Contains("NWAWARDLOGINITEM Hana SUCCESS", game.ServerLog);
                Assert.Contains("NW_UI_REWARD_POPUP/lbl_reward_label: 10 Gems", shown);
                Assert.Contains("coin_and_gems/lbl_countGem: 130", shown);
                Assert.Contains("NW_UI_EVENT_MENU/Container/welcome: Welcome to the dojo!", shown);
                Assert.Contains("NW_UI_HOME/prnt_bars_rankings/ranking/lbl_countGlobalRanking: 3", shown);

                shown = game.Play("wait 20", "screen", "quit");

                Assert.DoesNotContain("NW_UI_EVENT_MENU", shown);
                Assert.Contains("NW_UI_HOME/prnt_bars_rankings/ranking/lbl_countDojoRanking: 1", shown);
                Assert.Single(Regex.Matches(game.ServerLog, "NWAWARDLOGINITEM"));
            }
        }

        // The profile and its links to the achievements and the collection, and the leaderboards:
        // each shows what the server holds for Hana and goes back. A done achievement is claimed
        // and pays its reward; one not done shows no claim button to tap; the stage count the
        // screen sends at each visit is not added up. The collection holds her avatar parts only.
        // Top Players lists its rows, and a row opens that player's profile.
        [Fact]
        public void ProfileAchievementsCollectionAndLeaderboardsShowTheServersValues()
        {
            const string P = "GameUI_BASE/Menus/NW_UI_PROFILE/profile_box/";
            const string A = "GameUI_BASE/Menus/NW_UI_ACHIEVEMENT/pnl_achievement_drag/tbl_achievements_table/";
            using (Game game = new Game { Login = "seed-hana" })
            {
                string shown = game.Play(FromHome("tap " + Home + "btn_e_profile", "wait 3", "screen",
                    "tap " + P + "btn_achievements", "wait 3", "screen",
                    "tap " + A + "ach_jump/achievement_box/btn_claim", "tap " + A + "ach_coins/achievement_box/btn_claim", "wait 2", "screen",
                    "tap " + Top + "btn_back", "wait 2", "tap " + P + "btn_achievements", "wait 3", "tap " + Top + "btn_back", "wait 2",
                    "tap " + P + "btn_achievements", "wait 3", "screen",
                    "tap " + Top + "btn_back", "wait 2", "tap " + P + "btn_collection", "wait 3", "screen",
                    "tap " + Top + "btn_home", "wait 2", "tap " + Home + "btn_d_leaderboard", "wait 3", "screen",
                    "tap " + Social.Board + "leaderboard_tabs/tabs_leaderboard/btn_tab_multiplayer", "wait 3", "screen",
                    "tap " + Social.BoardRows + "01/btn_view_profile", "wait 3", "screen"));

                Assert.Contains("NW_UI_PROFILE/profile_box/lbl_username: Hana", shown);
                Assert.Contains("NW_UI_PROFILE/profile_box/lbl_user_lvl: 6", shown);
                Assert.Contains("NW_UI_PROFILE/profile_box/NW_UI_STATS_BARS/bar_a_jmp/lbl_difference_numb: 40", shown);
                Assert.Contains("ach_jump/achievement_box/lbl_progress_number: 35/50", shown);
                Assert.Contains("no active object " + A + "ach_jump/achievement_box/btn_claim", shown);
                Assert.Single(Regex.Matches(game.ServerLog, "NWCLAIMACHIEVEMENT Hana SUCCESS"));
                Assert.Contains("ach_coins/achievement_box/lbl_achievement_name: Savings", shown);
                Assert.Contains("coin_and_gems/lbl_countGem: 131", shown);
                string visits = shown.Substring(0, shown.IndexOf("> tap " + P + "btn_collection"));
                Assert.Contains("ach_levels/achievement_box/lbl_progress_number: 6/10", visits.Substring(visits.LastIndexOf("> screen")));
                Assert.Contains("NW_UI_PLAYER_COLLECTION/table_box/box_1/lbl_avatar_parts_name: Headband", shown);
                Assert.Contains("NW_UI_PLAYER_COLLECTION/footer_page/lbl_page_number: 1/1", shown);
                Assert.Contains("NW_UI_LEADERBOARD_RANKING_BOX_2/lbl_menu_header: Forest - 1", shown);
                Assert.Contains("tbl_rankings_main/02/lbl_player1_firstname: Hana", shown);
                Assert.Contains(Social.BoardRows + "00/lbl_display_name: Kenji", shown);
                Assert.Contains(Social.BoardRows + "01/lbl_player1_dojo_name: Lotus Dojo", shown);
                Assert.Contains("NW_UI_PROFILE/profile_box/lbl_username: Mei", shown);
            }
        }

        // The inventory's tabs (the boost tabs on the boost tab) and a profile's buttons: unfriend for
        // a friend (Kenji), add friend for another (Mei, found by search), practice for both.
        [Fact]
        public void TheItemTabsAndAProfilesButtonsShowTheirFixedTexts()
        {
            const string Tabs = "GameUI_BASE/Menus/NW_UI_ITEM_INVENTORY/NW_UI_ITEM_MENU_BASE/top_bar/";
            const string F = "GameUI_BASE/Menus/NW_UI_FRIENDS/";
            const string P = "GameUI_BASE/Menus/NW_UI_PROFILE/profile_box/";
            using (Game game = new Game { Login = "seed-hana" })
            {
                string shown = game.Play(FromHome("tap " + Home + "btn_g_inventory", "wait 2", "screen", "tap " + Tabs + "top_tabs/btn_boost", "wait 2", "screen",
                    "tap " + Top + "btn_home", "wait 2", "tap " + Home + "btn_k_friend", "wait 2", "tap " + F + "btn_tabs/btn_your_friend", "wait 2",
                    "tap " + F + "white_box/pnl_friends_panels_parent/pnl_friends_panels/grd_friends_grid/100000000000000000000002_NW_UI_FRIENDS_BOX", "wait 2", "screen",
                    "tap " + Top + "btn_back", "wait 2", "tap " + F + "btn_tabs/btn_search_for_friend", "wait 1",
                    "type " + F + "white_box/search_box/search_box Mei", "tap " + F + "white_box/search_box/btn_search_button", "wait 2",
                    "tap " + F + "white_box/search_box/pnl_search_friends_panels_parent/pnl_search_friends_panels/grd_search_friends_grid/100000000000000000000005_NW_UI_SEARCH_FRIENDS_BOX", "wait 2", "screen"));

                string[] screens = shown.Split("> screen");
                foreach (string tab in new[] { "btn_a_all/lbl_tab: Show all", "btn_b_hat/lbl_tab: Hats", "btn_c_shirt/lbl_tab: Shirts", "btn_d_pants/lbl_tab: Pants",
                    "btn_e_shoes/lbl_tab: Shoes", "btn_f_accessories/lbl_tab: Accessories" })
                    Assert.Contains(Tabs + "tabs_avatar_part/" + tab, screens[1]);
                foreach (string tab in new[] { "btn_a_all/lbl_tab: Show all", "btn_b_jmp/lbl_tab: Jump", "btn_c_end/lbl_tab: Endurance", "btn_d_str/lbl_tab: Strength",
                    "btn_e_dex/lbl_tab: Dexterity", "btn_f_spd/lbl_tab: Speed" })
                    Assert.Contains(Tabs + "tabs_boost/" + tab, screens[2]);
                Assert.Contains(P + "lbl_username: Kenji", screens[3]);
                Assert.Contains(P + "btn_top_friend_unfriend/lbl_unfriend_this_person: UNFRIEND", screens[3]);
                Assert.Contains(P + "btn_challenge_practice/lbl_practice: PRACTICE", screens[3]);
                Assert.Contains(P + "lbl_username: Mei", screens[4]);
                Assert.Contains(P + "btn_top_friend_unfriend/lbl_friend_this_person: ADD FRIEND", screens[4]);
                Assert.Contains(P + "btn_challenge_practice/lbl_practice: PRACTICE", screens[4]);
            }
        }

        // Settings: a rude name is changed by the swear-word filter, a one-letter name and a wrong
        // friend code are refused with the game's messages; music off and the new name are kept
        // at the next start.
        [Fact]
        public void SettingsChangeTheNameAndMusicAndRefuseShortNamesAndWrongCodes()
        {
            const string S = "GameUI_BASE/Menus/NW_UI_SETTING/";
            const string U = S + "setting_box/setting_buttons/";
            const string Ok = "tap NW_UI_POPUP(Clone)/center_box/btn_choice_1";
            using (Game game = new Game { Login = "seed-hana" })
            {
                string shown = game.Play(FromHome("tap " + Home + "btn_l_setting", "wait 2",
                    "tap " + U + "btn_music_off", "type " + U + "lbl_player_username x", "wait 1", "screen", Ok,
                    "type " + U + "lbl_player_username damn", "wait 1", "screen", Ok,
                    "tap " + U + "btn_redeem_friendcode", "type " + S + "pnl_redeem_friendcode/input_friendcode_field nope0000",
                    "tap " + S + "pnl_redeem_friendcode/btn_ok", "wait 1", "screen"));

                Assert.Contains("lbl_body_message: A name needs at least two characters.", shown);
                Assert.Contains("lbl_body_message: Your name is now kittens.", shown);
                Assert.Contains("NWREDEEMINVITEREWARDS kittens ERROR_ARGUMENTS", game.ServerLog);
                Assert.Contains("lbl_body_message: That friend code is not valid.", shown);

                shown = game.Play("wait 20", "tap " + Home + "btn_l_setting", "wait 2", "screen", "quit");

                Assert.Contains("top_bar/lbl_player_firstname: kittens", shown);
                Assert.Contains("btn_music_off/btn_on: OFF", shown);
                Assert.Contains("btn_sound_effect_on/btn_on: ON", shown);
            }
        }
    }
}
