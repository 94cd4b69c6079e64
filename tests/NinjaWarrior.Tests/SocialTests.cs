/*
 * Scripts several seeded players in turn against one Game, checking friends, the message wall,
 * dojos, the dojo leaderboard and Facebook through screen dumps and the server log. The Social
 * helper holds the UI paths, the seeded player ids and two drivers. Home runs each login once so
 * that its first-start bonus is spent, and As switches the login and plays a script. One Game and
 * its ServerLog live through all of a test's As calls, so a later player sees what an earlier one
 * did, and log asserts match any line written so far. Tests whose players never went through Home
 * start with Game.ToHome instead of Boot.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace NinjaWarrior.Tests
{
    // Friends, the message wall, dojos and Facebook, as the seeded players do them from their menus, one
    // player after another on the same server. A seeded player's first start shows the day's login
    // bonus, which is claimed then: Home starts each player once so that the next start shows home.
    internal static class Social
    {
        /// <summary>
        /// Every As script begins with this wait so the menus exist before the first tap; it leads
        /// straight to home only for logins already passed through Home.
        /// </summary>
        public const string Boot = "wait 18";
        public const string HomeMenu = "GameUI_BASE/Menus/NW_UI_HOME/tbl_mainmenutable/tbl_draggable_panel/";
        public const string Friends = "GameUI_BASE/Menus/NW_UI_FRIENDS/";
        public const string FriendRows = Friends + "white_box/pnl_friends_panels_parent/pnl_friends_panels/grd_friends_grid/";
        public const string Search = Friends + "white_box/search_box/";
        public const string Profile = "GameUI_BASE/Menus/NW_UI_PROFILE/profile_box/";
        /// <summary>
        /// Unlike the other prefixes, Wall has no trailing slash: it is tapped as is to open the
        /// wall, and sub-paths add their own "/".
        /// </summary>
        public const string Wall = "GameUI_BASE/Menus/NW_UI_HOME/NW_UI_MESSAGE_WALL/tbl_message_wall";
        public const string Dojo = "GameUI_BASE/Menus/NW_UI_DOJO_PROFILE/";
        public const string DojoForm = Dojo + "pnl_create_edit_dojo/create_dojo/";
        /// <summary>
        /// Member rows are named by a two-digit index; in the dojo Yuki creates, row 00 holds the
        /// Master.
        /// </summary>
        public const string Members = Dojo + "pnl_dojo_profile/pnl_members_parent/pnl_members/tbl_dojo_members/";
        public const string Board = "GameUI_BASE/Menus/NW_UI_LEADERBOARDS/";
        public const string BoardRows = Board + "leaderboard_backboard/NW_UI_LEADERBOARD_RANKING_BOX_2/parent_ranking_table/pnl_ranking_table/tbl_rankings/tbl_rankings_main/";
        public const string Yes = "tap NW_UI_POPUP(Clone)/center_box/btn_choice_1";
        /// <summary>
        /// Used to build row names (id + "_NW_UI_FRIENDS_BOX", id + "_NW_UI_SEARCH_FRIENDS_BOX")
        /// and file store paths (/profilepics/ + id), always matched as whole strings.
        /// </summary>
        public const string Hana = "100000000000000000000001", Kenji = "100000000000000000000002", Yuki = "100000000000000000000003", Mei = "100000000000000000000005";

        /// <summary>
        /// Gives each login a full Boot then quit, in the order given, so that a later As for that
        /// login can tap the home menu right after Boot.
        /// </summary>
        public static void Home(Game game, params string[] logins)
        {
            foreach (string login in logins)
            {
                game.Login = login;
                game.Play(Boot, "quit");
            }
        }

        /// <summary>
        /// Sets the Game's login before playing, so the run starts as that player; the login stays
        /// set for any later Play on the same Game.
        /// </summary>
        public static string As(Game game, string login, params string[] lines)
        {
            game.Login = login;
            return game.Play(lines);
        }
    }

    public class FriendTests
    {
        [Fact]
        public void A_request_is_accepted_by_the_other_player_then_listed_and_removed()
        {
            using (Game game = new Game())
            {
                Social.Home(game, "seed-yuki", "seed-mei");
                // On another player's profile, the friend/unfriend button sends a request. The
                // same button on Mei's profile of her new friend later removes Yuki.
                string yuki = Social.As(game, "seed-yuki", Social.Boot, "tap " + Social.HomeMenu + "btn_k_friend", "wait 2",
                    "tap " + Social.Friends + "btn_tabs/btn_search_for_friend", "wait 1",
                    "type " + Social.Search + "search_box Nobody", "tap " + Social.Search + "btn_search_button", "wait 2", "screen",
                    "type " + Social.Search + "search_box Mei", "tap " + Social.Search + "btn_search_button", "wait 2", "screen",
                    "tap " + Social.Search + "pnl_search_friends_panels_parent/pnl_search_friends_panels/grd_search_friends_grid/" + Social.Mei + "_NW_UI_SEARCH_FRIENDS_BOX", "wait 2",
                    "tap " + Social.Profile + "btn_top_friend_unfriend", "wait 2", "quit");
                // The "Nobody" search must show the empty-result label, and the "Mei" search must
                // draw a result row built from Mei's id.
                Assert.Contains("white_box/lbl_no_friends: No ninjas found", yuki);
                Assert.Contains(Social.Mei + "_NW_UI_SEARCH_FRIENDS_BOX/btn_link_to_profile/lbl_friends_name: Mei", yuki);
                // Checked in the shared log, where the line stays while the later player runs.
                Assert.Contains("NWADDFRIEND Yuki SUCCESS", game.ServerLog);

                // The request waits on Mei's requests tab; accepting it lists Yuki beside Kenji, whose
                // picture is in the file store (Yuki has none: the placeholder stays).
                string mei = Social.As(game, "seed-mei", Social.Boot, "tap " + Social.HomeMenu + "btn_k_friend", "wait 2", "screen",
                    "tap " + Social.FriendRows + Social.Yuki + "_NW_UI_FRIENDS_BOX", "wait 1", "screen", Social.Yes,
                    "tap " + Social.Friends + "btn_tabs/btn_your_friend", "wait 2", "screen",
                    "tap " + Social.FriendRows + Social.Yuki + "_NW_UI_FRIENDS_BOX", "wait 2",
                    "tap " + Social.Profile + "btn_top_friend_unfriend", "wait 2", "quit");
                // Mei's first screen shows the requests tab, the second the ACCEPTED popup before
                // Yes closes it, and the third the friends tab with both names.
                Assert.Contains(Social.Yuki + "_NW_UI_FRIENDS_BOX/btn_link_to_profile/lbl_friends_name: Yuki", mei);
                Assert.Contains("lbl_body_message: FRIEND REQUEST ACCEPTED", mei);
                Assert.Contains(Social.Kenji + "_NW_UI_FRIENDS_BOX/btn_link_to_profile/lbl_friends_name: Kenji", mei);
                Assert.Contains("NWRESPONDFRIENDREQUEST Mei SUCCESS", game.ServerLog);
                // Each friend row fetches its picture by id. Both requests appear, so a player
                // with no picture is still asked for.
                Assert.Contains("FILES GET /profilepics/" + Social.Kenji + " 200", game.ServerLog);
                Assert.Contains("FILES GET /profilepics/" + Social.Yuki + " 404", game.ServerLog);
                // The script ends with no screen after the unfriend tap, so only the log shows the
                // removal.
                Assert.Contains("NWREMOVEFRIEND Mei SUCCESS", game.ServerLog);
            }
        }

        [Fact]
        public void A_request_is_declined_and_an_invite_carries_the_code()
        {
            using (Game game = new Game())
            {
                Social.Home(game, "seed-hana");
                // Cancel on a request row declines it. Yes closes the DENIED popup before the
                // script switches to the invite tab.
                string hana = Social.As(game, "seed-hana", Social.Boot, "tap " + Social.HomeMenu + "btn_k_friend", "wait 2",
                    "tap " + Social.FriendRows + Social.Yuki + "_NW_UI_FRIENDS_BOX/btn_cancel_friend_request", "wait 1", "screen", Social.Yes,
                    "tap " + Social.Friends + "btn_tabs/btn_invite_friends", "wait 2", "quit");
                Assert.Contains("lbl_body_message: FRIEND REQUEST DENIED", hana);
                Assert.Contains("NWRESPONDFRIENDREQUEST Hana SUCCESS", game.ServerLog);
                // The invite mail is written into the output, with the address between "to:" and
                // "subject:" left blank.
                Assert.Contains("[e-mail] to:  subject: Come Play Ninja Warrior!", hana);
                Assert.Contains("HANA0001", hana);
            }
        }

        // A too-short search, an empty one ('|' is trimmed away) and the suggested tab draw nothing;
        // the screen still takes a search and the friends tab after them.
        [Fact]
        public void After_a_too_short_search_a_search_and_the_friends_tab_still_work()
        {
            using (Game game = new Game { Login = "seed-hana" })
            {
                // Play takes one array, so the Game.ToHome start steps are concatenated in front.
                // The empty search has no wait and no screen: it and the suggested tab only have
                // to leave the screen usable for the Mei search that follows.
                string hana = game.Play(Game.ToHome.Concat(new[] { "tap " + Social.HomeMenu + "btn_k_friend", "wait 2",
                    "tap " + Social.Friends + "btn_tabs/btn_search_for_friend", "wait 1",
                    "type " + Social.Search + "search_box ab", "tap " + Social.Search + "btn_search_button", "wait 1", "screen", Social.Yes,
                    "type " + Social.Search + "search_box |", "tap " + Social.Search + "btn_search_button",
                    "tap " + Social.Friends + "btn_tabs/btn_suggested_friend", "wait 1", "tap " + Social.Friends + "btn_tabs/btn_search_for_friend", "wait 1",
                    "type " + Social.Search + "search_box Mei", "tap " + Social.Search + "btn_search_button", "wait 2", "screen",
                    "tap " + Social.Friends + "btn_tabs/btn_your_friend", "wait 2", "screen", "quit" }).ToArray());
                // The popup for "ab" is captured by the first screen and then closed by Yes.
                Assert.Contains("lbl_body_message: Search Must be at Least 3 letters", hana);
                Assert.Contains(Social.Mei + "_NW_UI_SEARCH_FRIENDS_BOX/btn_link_to_profile/lbl_friends_name: Mei", hana);
                // Uses the full FriendRows path, so Kenji must appear inside the friends grid, not
                // just anywhere in the output.
                Assert.Contains(Social.FriendRows + Social.Kenji + "_NW_UI_FRIENDS_BOX/btn_link_to_profile/lbl_friends_name: Kenji", hana);
            }
        }
    }

    public class WallTests
    {
        [Fact]
        public void The_wall_shows_its_new_count_then_reads_with_its_filters()
        {
            using (Game game = new Game())
            {
                Social.Home(game, "seed-hana");
                // The first screen is taken on home before the wall opens, so 3 is the unread
                // badge. The next two screens show the wall and its message tab, and the last
                // shows the news filter.
                string hana = Social.As(game, "seed-hana", Social.Boot, "screen", "tap " + Social.Wall, "wait 2", "screen",
                    "tap " + Social.Wall + "/btn_tab_message_wall", "wait 1", "screen",
                    "tap " + Social.Wall + "/wall_personal/sort_btns/btn_sort_news", "wait 1", "screen", "quit");
                Assert.Contains("btn_mail_tab/spr_notification/lbl_countNotification: 3", hana);
                // These seeded message details are searched across the whole output, so any of the
                // earlier wall screens may hold them.
                Assert.Contains("lbl_name: Taro", hana);
                Assert.Contains("lbl_np#_lost: -15", hana);
                Assert.Contains("btn_challenge/lbl_stage_name: Forest 2", hana);
                Assert.Contains("lbl_message: Nice run on forest 2!", hana);
                Assert.Contains("btn_reply/lbl_reply: CLAIM", hana);
                // From the last "> screen" on, only the news-filtered view is searched, so the
                // earlier lbl_message lines are cut off.
                string news = hana.Substring(hana.LastIndexOf("> screen"));
                Assert.Contains("lbl_no_messages/lbl_no_messages: No messages", news);
                Assert.DoesNotContain("lbl_message:", news);
            }
        }

        [Fact]
        public void A_message_written_on_a_friends_wall_is_filtered_and_read_by_the_friend()
        {
            using (Game game = new Game())
            {
                Social.Home(game, "seed-mei", "seed-kenji");
                // The wall's text input is reached through a friend's wall: Mei opens Kenji's row
                // first, then the wall.
                string input = Social.Wall + "/wall_friends/input_message_input";
                // The first post tap has an empty field and draws nothing; "a" draws the
                // two-character popup, which Yes closes; the next two posts go through.
                string mei = Social.As(game, "seed-mei", Social.Boot, "tap " + Social.HomeMenu + "btn_k_friend", "wait 2",
                    "tap " + Social.FriendRows + Social.Kenji + "_NW_UI_FRIENDS_BOX", "wait 2", "tap " + Social.Wall, "wait 2",
                    "tap " + Social.Wall + "/wall_friends/btn_post", "wait 1",
                    "type " + input + " a", "tap " + Social.Wall + "/wall_friends/btn_post", "wait 1", "screen", Social.Yes,
                    "type " + input + " Race me, damn fast ninja", "tap " + Social.Wall + "/wall_friends/btn_post", "wait 2",
                    "type " + input + " Forest 3 at noon", "tap " + Social.Wall + "/wall_friends/btn_post", "wait 2", "screen", "quit");
                Assert.Contains("lbl_body_message: A post needs at least two characters.", mei);
                // Only two sends reach the server: neither the empty post nor "a" is sent.
                Assert.Equal(2, game.ServerLog.Split('\n').Count(l => l.StartsWith("NWSENDWALLMESSAGE")));
                // The poster's view holds each post once, dated by the server.
                string posted = mei.Substring(mei.LastIndexOf("> screen"));
                // The typed text holds "damn", but the wall shows "kittens" in its place, both
                // here and on Kenji's wall. Single also fails if a post is drawn twice.
                Assert.Single(Regex.Matches(posted, "lbl_message: Race me, kittens fast ninja"));
                Assert.Single(Regex.Matches(posted, "lbl_message: Forest 3 at noon"));
                // 01/01/0001 is how a default DateTime prints, so its absence means every posted
                // row got a date.
                Assert.DoesNotContain("lbl_date: 01/01/0001", posted);

                string kenji = Social.As(game, "seed-kenji", Social.Boot, "screen", "tap " + Social.Wall, "wait 2", "screen", "quit");
                // The badge count of 2 matches the two posts that reached the server.
                Assert.Contains("btn_mail_tab/spr_notification/lbl_countNotification: 2", kenji);
                Assert.Contains("lbl_name_receipient: Mei", kenji);
                Assert.Contains("lbl_message: Race me, kittens fast ninja", kenji);
                Assert.Contains("lbl_message: Forest 3 at noon", kenji);
            }
        }
    }

    public class DojoTests
    {
        [Fact]
        public void An_empty_or_taken_name_is_refused_then_a_dojo_is_made_and_edited()
        {
            using (Game game = new Game())
            {
                Social.Home(game, "seed-yuki");
                // The first create tap has an empty name and draws the three-character popup. The
                // "Lotus Dojo" attempt draws no screen, so the create tab is opened again for
                // Crane Dojo, this time with a description.
                string yuki = Social.As(game, "seed-yuki", Social.Boot, "tap " + Social.HomeMenu + "btn_j_dojo", "wait 2",
                    "tap " + Social.Dojo + "tabs_no_dojo/btn_tab_create_dojo", "tap " + Social.DojoForm + "btn_create_edit", "wait 1", "screen", Social.Yes,
                    "type " + Social.DojoForm + "name_input_box Lotus Dojo", "tap " + Social.DojoForm + "btn_create_edit", "wait 2",
                    "tap " + Social.Dojo + "tabs_no_dojo/btn_tab_create_dojo", "type " + Social.DojoForm + "name_input_box Crane Dojo",
                    "type " + Social.DojoForm + "description_input_box Fly high", "tap " + Social.DojoForm + "btn_create_edit", "wait 2", "screen",
                    "tap " + Social.Dojo + "tabs_dojo/btn_tab_edit_dojo_info", "type " + Social.DojoForm + "description_input_box Fly higher",
                    "tap " + Social.DojoForm + "btn_create_edit", "wait 1", "screen", Social.Yes, "wait 2", "screen", "quit");
                Assert.Contains("lbl_body_message: A dojo name needs at least three characters.", yuki);
                // The refused Lotus Dojo name is checked only in the log; a dojo of that name is
                // found by the next test's search.
                Assert.Contains("NWDOJOCREATE Yuki ERROR", game.ServerLog);
                Assert.Contains("pnl_dojo_info_box/lbl_dojo_title: Crane Dojo", yuki);
                // The creator is listed at member row 00 with the Master title.
                Assert.Contains(Social.Members + "00/lbl_dojo_title: Master", yuki);
                // Editing reuses the same form and button: the popup confirms before Yes, and the
                // last screen shows the new description.
                Assert.Contains("lbl_body_message: Your dojo has been updated.", yuki);
                Assert.Contains("pnl_dojo_info_box/lbl_dojo_description: Fly higher", yuki);
            }
        }

        [Fact]
        public void A_player_joins_is_promoted_by_the_master_and_leaves()
        {
            using (Game game = new Game())
            {
                Social.Home(game, "seed-yuki", "seed-mei");
                // Search result rows are named by the dojo's name, so this path holds the space in
                // "Lotus Dojo".
                string results = Social.Dojo + "pnl_search_dojo/pnl_dojos_parent/pnl_dojos/tbl_dojos_list/Lotus Dojo/";
                string info = Social.Dojo + "pnl_dojo_profile/pnl_dojo_info_box/";
                // The typed search is lowercase and is still expected to list Lotus Dojo.
                string yuki = Social.As(game, "seed-yuki", Social.Boot, "tap " + Social.HomeMenu + "btn_j_dojo", "wait 2",
                    "type " + Social.Dojo + "pnl_search_dojo/search_dojo/search_box lotus", "tap " + Social.Dojo + "pnl_search_dojo/search_dojo/btn_search_button", "wait 2", "screen",
                    "tap " + results + "btn_view_dojo_profile", "wait 2", "tap " + info + "btn_join", "wait 1", Social.Yes, "wait 2", "screen", "quit");
                // Taken before joining: one member of 50, zero-padded to two digits.
                Assert.Contains(results + "lbl_members_number: 01/50", yuki);
                Assert.Contains(Social.Members + "01/lbl_username: Yuki", yuki);
                // The newcomer appears at row 01 as Initiate.
                Assert.Contains(Social.Members + "01/lbl_dojo_title: Initiate", yuki);

                // Mei's dojo button opens her dojo's profile directly, where row 01 is Yuki, and
                // promote lifts Initiate to Ninja.
                string mei = Social.As(game, "seed-mei", Social.Boot, "tap " + Social.HomeMenu + "btn_j_dojo", "wait 2",
                    "tap " + Social.Members + "01/btn_promote", "wait 1", Social.Yes, "wait 2", "screen", "quit");
                Assert.Contains("NWDOJOCHANGERANK Mei SUCCESS", game.ServerLog);
                Assert.Contains(Social.Members + "01/lbl_dojo_title: Ninja", mei);

                string left = Social.As(game, "seed-yuki", Social.Boot, "tap " + Social.HomeMenu + "btn_j_dojo", "wait 2",
                    "tap " + info + "btn_leave", "wait 1", Social.Yes, "wait 2", "screen", "quit");
                Assert.Contains("NWDOJOLEAVE Yuki SUCCESS", game.ServerLog);
                // Only the view after leaving is searched, and it must no longer show Lotus Dojo
                // as a dojo title.
                Assert.DoesNotContain("lbl_dojo_title: Lotus Dojo", left.Substring(left.LastIndexOf("> screen")));
            }
        }
    }

    public class DojoBoardTests
    {
        // Top Dojos lists the dojos by their members' points; a row opens that dojo's profile, which
        // shows the same points and each member's.
        [Fact]
        public void Top_dojos_list_the_dojos_and_a_row_opens_its_profile_with_its_points()
        {
            using (Game game = new Game { Login = "seed-hana" })
            {
                // The multiplayer tab, then the dojo sort; rows are indexed with two digits, 00
                // being the first listed.
                string hana = game.Play(Game.ToHome.Concat(new[] { "tap " + Social.HomeMenu + "btn_d_leaderboard", "wait 3",
                    "tap " + Social.Board + "leaderboard_tabs/tabs_leaderboard/btn_tab_multiplayer", "wait 3",
                    "tap " + Social.Board + "leaderboard_tabs/sort_btns_multiplayer/btn_sort_dojo", "wait 3", "screen",
                    "tap " + Social.BoardRows + "00/btn_view_profile", "wait 3", "screen", "quit" }).ToArray());
                Assert.Contains(Social.BoardRows + "00/lbl_display_name: Shadow Dojo", hana);
                Assert.Contains(Social.BoardRows + "00/lbl_display_np: 1070", hana);
                // The board pads the member count (03/50), while the dojo profile in the next test
                // does not (2/50).
                Assert.Contains(Social.BoardRows + "00/lbl_dojo1_member_number: MEMBERS: 03/50", hana);
                Assert.Contains(Social.BoardRows + "01/lbl_display_name: Lotus Dojo", hana);
                // The profile's points equal the board's 1070 for the same dojo.
                Assert.Contains(Social.Dojo + "pnl_dojo_profile/pnl_dojo_info_box/lbl_ninja_point_#: 1070", hana);
                Assert.Contains(Social.Members + "00/lbl_username: Kenji", hana);
                Assert.Contains(Social.Members + "00/lbl_ninja_point_#: 520", hana);
            }
        }

        // The master's kick (demoting an initiate) takes Taro out of Shadow Dojo: gone from its list,
        // and his next start shows no dojo rank.
        [Fact]
        public void A_master_kicks_an_initiate_whose_next_start_shows_no_dojo()
        {
            using (Game game = new Game { Login = "seed-hana" })
            {
                // Row 02 is the initiate the demote tap acts on; the last screen is taken after
                // Yes confirms it.
                string hana = game.Play(Game.ToHome.Concat(new[] { "tap " + Social.HomeMenu + "btn_j_dojo", "wait 2",
                    "tap " + Social.Members + "02/btn_demote", "wait 1", Social.Yes, "wait 2", "screen", "quit" }).ToArray());
                Assert.Contains("NWDOJOCHANGERANK Hana SUCCESS", game.ServerLog);
                string after = hana.Substring(hana.LastIndexOf("> screen"));
                // The member count drops from the board's 03 to 2.
                Assert.Contains("pnl_dojo_info_box/lbl_members_#: 2/50", after);
                Assert.DoesNotContain("lbl_username: Taro", after);

                // Taro never ran Home, so his script starts with Game.ToHome; his home screen's
                // dojo rank reads "-".
                string taro = Social.As(game, "seed-taro", Game.ToHome.Concat(new[] { "screen", "quit" }).ToArray());
                Assert.Contains("NW_UI_HOME/prnt_bars_rankings/ranking/lbl_countDojoRanking: -", taro);
            }
        }
    }

    public class FacebookTests
    {
        // The Facebook stand-in is never signed in: connecting waits for a session that never comes, and no
        // friends are sent to the server.
        [Fact]
        public void Connecting_Facebook_from_the_settings_connects_nothing()
        {
            using (Game game = new Game())
            {
                Social.Home(game, "seed-yuki");
                // Only absences are checked: the screen and log after the wait following the
                // connect tap must lack both strings.
                string yuki = Social.As(game, "seed-yuki", Social.Boot, "tap " + Social.HomeMenu + "btn_l_setting", "wait 2",
                    "tap GameUI_BASE/Menus/NW_UI_SETTING/setting_box/setting_buttons/btn_facebook_connect", "wait 3", "screen", "quit");
                Assert.DoesNotContain("Facebook Connected!", yuki);
                Assert.DoesNotContain("NWCONNECTFRIENDSFB", game.ServerLog);
            }
        }
    }
}
