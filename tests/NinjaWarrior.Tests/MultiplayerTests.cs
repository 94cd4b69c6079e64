/*
 * Each test plays as Hana through Game.ToHome, then menu taps and the scripted Run course, and
 * checks what the race and its ghost left in the dumps and the server log. Label reads one "path:
 * value" line from a dump, and Ms turns a shown time into milliseconds so that two times can be
 * compared. Several tests then switch Login to the opponent and start again on the same Game to
 * read that player's battle log. Play joins the script parts and ends them with "quit".
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace NinjaWarrior.Tests
{
    // Races against the seeded players' ghosts, each from the menus as Hana (seed-hana) plays it.
    public class MultiplayerTests
    {
        const string Home = "GameUI_BASE/Menus/NW_UI_HOME/tbl_mainmenutable/tbl_draggable_panel/";
        const string Go = "GameUI_BASE/Menus/NW_UI_ITEM_INVENTORY/NW_UI_ITEM_MENU_LEFT_BOX/left_box/btn_red_big";
        const string Wall = "GameUI_BASE/Menus/NW_UI_HOME/NW_UI_MESSAGE_WALL/tbl_message_wall";
        const string Result = "GameUI_BASE/Menus/NW_UI_INGAME_STAGE_RESULT_2/";

        // The course from the boost screen's Go: the intro, the run, up again after the hazard, the finish.
        static readonly string[] Run =
        {
            "tap " + Go, "wait 12", "tap", "wait 1", "swipe right", "wait 13.2", "swipe right", "wait 6", "screen",
        };

        static string Play(Game game, params string[][] parts)
        {
            // Flattens the parts in order and appends "quit", so callers pass only the command
            // lines.
            return game.Play(parts.SelectMany(p => p).Concat(new[] { "quit" }).ToArray());
        }

        static string Label(string shown, string path)
        {
            // The path is escaped because paths hold "(Clone)" and "#", which would otherwise act
            // as regex syntax. Since "." stops at a newline, the value is the rest of that line,
            // and only the first match is used.
            Match m = Regex.Match(shown, Regex.Escape(path) + ": (.*)");
            Assert.True(m.Success, path + " not shown");
            return m.Groups[1].Value;
        }

        static long Ms(string time)
        {
            string[] p = time.Split(':');
            // Reads "m:ss:mmm" with the third field taken as milliseconds: "0:52:000" gives (0 ×
            // 60 + 52) × 1000 + 0 = 52,000. A string with fewer than three colon-separated fields
            // throws.
            return (long.Parse(p[0]) * 60 + long.Parse(p[1])) * 1000 + long.Parse(p[2]);
        }

        [Fact]
        public void ARandomOpponentsGhostIsRacedAndThePointsComeFromBothTimes()
        {
            using (Game game = new Game { Login = "seed-hana" })
            {
                // The first opponent is replaced once with btn_another_opp before the challenge,
                // so the ghost raced is the second opponent offered.
                string shown = Play(game, Game.ToHome, new[]
                {
                    "tap " + Home + "btn_b_multiplayer", "wait 2",
                    "tap GameUI_BASE/Menus/NW_UI_MULTIPLAYER/center_box/btn_random_opp", "wait 3",
                    "tap GameUI_BASE/Menus/NW_UI_RANDOM_OPPONENT/opponent_box/right_box/btn_another_opp", "wait 3", "screen",
                    "tap GameUI_BASE/Menus/NW_UI_RANDOM_OPPONENT/opponent_box/right_box/btn_challenge", "wait 3",
                }, Run);

                Assert.Contains("NWGETRANDOMOPPONENT Hana SUCCESS", game.ServerLog);
                // The ghost's replay is fetched from the file store with status 200. The pattern
                // allows any of the seeded opponents.
                Assert.Matches("FILES GET /replays/10000000000000000000000[2-5]f1000000000000000000000[1-3] 200", game.ServerLog);
                Assert.Contains("NWADDLEADERBOARDENTRY Hana SUCCESS", game.ServerLog);
                Assert.Contains("mp_youwin_lose/lbl_you_win: YOU WIN", shown);
                // The opponent's best against this run: the stat step's points and a point per second ahead.
                long mine = Ms(Label(shown, Result + "center_box/lbl_countTimepassed"));
                long theirs = Ms(Label(shown, Result + "center_box/lbl_best_time"));
                string win = Label(shown, "opponent_box/right_box/lbl_np_win_#");
                // The expected text is the opponent screen's win points plus one per whole second
                // ahead. With a best of 58,000 ms and a run of 52,500 ms, integer division gives
                // 5, so it reads "N (+5 Time Bonus)".
                Assert.Equal(win + " (+" + (theirs - mine) / 1000 + " Time Bonus)", Label(shown, Result + "mp_rewards/bar_ninja_points/lbl_countNinjaPoint"));
            }
        }

        // Seven in a row after the first opponent: no player twice until all four are shown. The last
        // one's name and picture open their profile.
        [Fact]
        public void FindAnotherSkipsTheOpponentsSeenAndLoadsTheirPicturesAndProfiles()
        {
            using (Game game = new Game { Login = "seed-hana" })
            {
                // One dump for the first opponent and seven after each btn_another_opp give eight
                // opponent dumps. A last dump follows after opening the profile.
                string shown = Play(game, Game.ToHome, new[] { "tap " + Home + "btn_b_multiplayer", "wait 2", "tap GameUI_BASE/Menus/NW_UI_MULTIPLAYER/center_box/btn_random_opp", "wait 3", "screen" },
                    Enumerable.Repeat(new[] { "tap GameUI_BASE/Menus/NW_UI_RANDOM_OPPONENT/opponent_box/right_box/btn_another_opp", "wait 3", "screen" }, 7).SelectMany(x => x).ToArray(),
                    new[] { "tap GameUI_BASE/Menus/NW_UI_RANDOM_OPPONENT/opponent_box/left_box/btn_profile", "wait 3", "screen" });

                // Collects every shown opponent name in order. Exactly eight is expected, one per
                // opponent dump.
                string[] names = Regex.Matches(shown, "lbl_opp_name: (.*)").Select(m => m.Groups[1].Value).ToArray();
                Assert.Equal(8, names.Length);
                // The first four names are all different, so no player repeats until all four
                // seeded opponents have been shown.
                Assert.Equal(4, names.Take(4).Distinct().Count());
                // Kenji's picture is in the file store.
                Assert.Contains("FILES GET /profilepics/100000000000000000000002 200", game.ServerLog);
                // The profile dump is the last one. It must name the eighth opponent and carry the
                // level from the last "LVL." label.
                string profile = shown.Substring(shown.LastIndexOf("> screen"));
                Assert.Contains(Social.Profile + "lbl_username: " + names[7], profile);
                Assert.Contains(Social.Profile + "lbl_user_lvl: " + Regex.Matches(shown, "lbl_opp_lvl: LVL. (.*)").Last().Groups[1].Value, profile);
            }
        }

        // The points the confirm priced leave Hana's count, and the opponent's battle log shows the win of them.
        [Fact]
        public void AForfeitTakesThePointsItsConfirmShowedAndTellsTheOpponent()
        {
            using (Game game = new Game { Login = "seed-hana" })
            {
                const string Menus = "GameUI_BASE/Menus/";
                // The run is paused a second into the course and left through "back to home". The
                // popup's first choice confirms the forfeit, and the wait lets the result reach
                // the home screen's dump.
                string shown = Play(game, Game.ToHome, new[]
                {
                    "tap " + Home + "btn_b_multiplayer", "wait 2", "tap GameUI_BASE/Menus/NW_UI_MULTIPLAYER/center_box/btn_random_opp", "wait 3",
                    "tap GameUI_BASE/Menus/NW_UI_RANDOM_OPPONENT/opponent_box/right_box/btn_another_opp", "wait 3", "screen",
                    "tap GameUI_BASE/Menus/NW_UI_RANDOM_OPPONENT/opponent_box/right_box/btn_challenge", "wait 3",
                    "tap " + Go, "wait 12", "tap", "wait 1", "swipe right", "wait 1", "tap " + Menus + "NW_UI_INGAME_ALLINONE/NW_UI_INGAME_TOP/btn_pause", "wait 1",
                    "tap " + Menus + "NW_UI_INGAME_PAUSE/pause_menu/btn_go_back_to_home", "wait 1", "screen", "tap NW_UI_POPUP(Clone)/center_box/btn_choice_1", "wait 15", "screen",
                });

                // The price is read from the confirm's message and must equal the opponent
                // screen's loss price. Hana's 340 points then drop by that amount.
                string loss = Regex.Match(Label(shown, "NW_UI_POPUP(Clone)/center_box/lbl_body_message"), @"You will lose (\d+) ninja points").Groups[1].Value;
                Assert.Equal(Label(shown, "opponent_box/right_box/lbl_np_lose_#"), loss);
                Assert.Contains("ninja_point/lbl_countNinjaPoint: " + (340 - int.Parse(loss)), shown.Substring(shown.LastIndexOf("> screen")));

                // The opponent's seed login is built from the shown name: "Kenji" gives
                // "seed-kenji". This depends on the seeded logins following that pattern.
                game.Login = "seed-" + Label(shown, "btn_profile/lbl_opp_name").ToLowerInvariant();
                string theirs = Play(game, Game.ToHome, new[] { "tap " + Wall, "wait 3", "tap " + Wall + "/btn_tab_battle_log", "wait 3", "screen" });
                // Hana's row in the opponent's battle log is found by regex. If no row is found
                // the index is empty, and the next check fails.
                string hana = Regex.Match(theirs, @"tbl_messages/(\d+)/lbl_name: Hana").Groups[1].Value;
                Assert.Contains("tbl_messages/" + hana + "/lbl_np#_win: +" + loss, theirs);
            }
        }

        // Retaliated and lost (the player waits at the respawn): the points taken are those the
        // opponent screen priced for a loss, and Taro's battle log shows his win of them.
        [Fact]
        public void ABattleOnTheWallIsRetaliatedAndALostRaceTellsTaro()
        {
            using (Game game = new Game { Login = "seed-hana" })
            {
                // This first session only reads Hana's battle log, to find the row whose challenge
                // is on Forest 2.
                string wall = Play(game, Game.ToHome, new[] { "tap " + Wall, "wait 3", "tap " + Wall + "/btn_tab_battle_log", "wait 3", "screen" });
                string row = Regex.Match(wall, @"tbl_messages/(\d+)/btn_challenge/lbl_stage_name: Forest 2").Groups[1].Value;
                Assert.NotEqual("", row);

                // The same Game starts again without Game.ToHome. In the run, a tap five seconds
                // in and the long wait keep the player at the respawn, so Taro's 52-second ghost
                // wins.
                string shown = Play(game, new[]
                {
                    "wait 15", "tap " + Wall, "wait 3", "tap " + Wall + "/btn_tab_battle_log", "wait 3",
                    "tap " + Wall + "/pnl_wall_messages/tbl_messages/" + row + "/btn_challenge", "wait 3", "screen",
                    "tap GameUI_BASE/Menus/NW_UI_RANDOM_OPPONENT/opponent_box/right_box/btn_challenge", "wait 3",
                    "tap " + Go, "wait 12", "tap", "wait 1", "swipe right", "wait 5", "tap", "wait 48", "swipe right", "wait 1", "tap", "wait 3", "screen",
                });

                Assert.Contains("NW_UI_RANDOM_OPPONENT/opponent_box/left_box/btn_profile/lbl_opp_name: Taro", shown);
                Assert.Contains("NWGETRETALIATEOPPONENT", game.ServerLog);
                Assert.Contains("NWRETALIATE Hana SUCCESS", game.ServerLog);
                // Taro's replay for this stage is fetched from the file store.
                Assert.Contains("FILES GET /replays/100000000000000000000004f10000000000000000000002 200", game.ServerLog);
                Assert.Contains("lbl_best_time: 0:52:000", shown);
                Assert.Contains("mp_youwin_lose/lbl_you_lose: YOU LOSE", shown);
                string lose = Label(shown, "opponent_box/right_box/lbl_np_lose_#");
                // The result screen shows the loss as a minus of the opponent screen's loss price.
                // Hana's count drops from 340 by the same amount.
                Assert.Equal("-" + lose, Label(shown, Result + "mp_rewards/bar_ninja_points/lbl_countNinjaPoint"));
                Assert.Contains("ninja_point/lbl_countNinjaPoint: " + (340 - int.Parse(lose)), shown.Substring(shown.LastIndexOf("> screen")));

                game.Login = "seed-taro";
                string taro = Play(game, Game.ToHome, new[] { "tap " + Wall, "wait 3", "tap " + Wall + "/btn_tab_battle_log", "wait 3", "screen" });
                string hana = Regex.Match(taro, @"tbl_messages/(\d+)/lbl_name: Hana").Groups[1].Value;
                Assert.Contains("tbl_messages/" + hana + "/lbl_np#_win: +" + lose, taro);
                // Taro starts from 210 points, and his count rises by exactly what Hana lost.
                Assert.Contains("ninja_point/lbl_countNinjaPoint: " + (210 + int.Parse(lose)), taro);
            }
        }

        // Kenji's runs wear his Ninja Gi at its top level (5): his ghost is practised from the friend
        // ranking, then raced from his profile, whose stage builds the ghost's outfit from those parts.
        [Fact]
        public void AFriendsGhostIsPractisedFromTheFriendRankingAndRacedFromTheirProfile()
        {
            using (Game game = new Game { Login = "seed-hana" })
            {
                // Row 01 of Stage 1's friend ranking is Kenji, and its practice button runs the
                // Run course against his ghost.
                string shown = Play(game, Game.ToHome, new[]
                {
                    "tap " + Home + "btn_a_single_player", "wait 3",
                    "tap GameUI_BASE/Menus/NW_UI_MAP/tbl_stage_selection/tbl_parent/tbl_moveable_table/NW_UI_STAGE_SELECT_STAGE_01/btn_stage/btn_friends_dojo_ranking", "wait 3", "screen",
                    "tap GameUI_BASE/Menus/NW_UI_FRIENDS_DOJO_RANKING_2/parent_rankings/pnl_rankings/tbl_rankings/01/btn_practice", "wait 3",
                }, Run);

                Assert.Contains("tbl_rankings/01/lbl_player1_firstname: Kenji", shown);
                Assert.Contains("FILES GET /replays/100000000000000000000002f10000000000000000000002 200", game.ServerLog);
                Assert.Contains("lbl_best_time: 0:58:000", shown);
                Assert.Contains("NWADDLEADERBOARDENTRY Hana SUCCESS", game.ServerLog);

                // A second start on the same Game opens Kenji's profile from the friends list and
                // challenges him on Stage 1. He has the same 0:58:000 best, which the result
                // screen must show again.
                string raced = Play(game, new[]
                {
                    Social.Boot, "tap " + Home + "btn_k_friend", "wait 2", "tap " + Social.Friends + "btn_tabs/btn_your_friend", "wait 2",
                    "tap " + Social.FriendRows + Social.Kenji + "_NW_UI_FRIENDS_BOX", "wait 3", "tap " + Social.Profile + "btn_challenge_practice", "wait 3",
                    "tap GameUI_BASE/Menus/NW_UI_MAP/tbl_stage_selection/tbl_parent/tbl_moveable_table/NW_UI_STAGE_SELECT_STAGE_01/btn_stage", "wait 3",
                }, Run);

                Assert.Contains(Result + "center_box/lbl_best_time: 0:58:000", raced);
                Assert.Contains("mp_youwin_lose/lbl_you_win: YOU WIN", raced);
            }
        }

        [Fact]
        public void TheSpecialCompetitionIsJoinedAndARunIsRanked()
        {
            using (Game game = new Game { Login = "seed-hana" })
            {
                // The special competition's two popups are both confirmed with the first choice.
                // Stage 00 of the special map is then raced.
                string shown = Play(game, Game.ToHome, new[]
                {
                    "tap " + Home + "btn_o_special", "wait 1",
                    "tap NW_UI_POPUP(Clone)/center_box/btn_choice_1", "wait 2",
                    "tap NW_UI_POPUP(Clone)/center_box/btn_choice_1", "wait 2",
                    "tap GameUI_BASE/Menus/NW_UI_MAP_SPECIAL_COMP/tbl_stage_selection/tbl_parent/tbl_moveable_table/NW_UI_STAGE_SELECT_STAGE_00/btn_stage", "wait 3",
                }, Run);

                Assert.Contains("NWJOINSPECIALCOMP Hana SUCCESS", game.ServerLog);
                Assert.Contains("NWADDLEADERBOARDENTRY Hana SUCCESS", game.ServerLog);
                // One participant's buy-in of 10 gems; first place takes half the pool.
                Assert.Contains("sc_rewards/bar_gem_pool/lbl_countGem: 10", shown);
                Assert.Contains("sc_rewards/bar_total_participants/lbl_countTotalParticipants: 1", shown);
                Assert.Contains("sc_current_rank/lbl_your_current_rank_number: 1", shown);
                // Half of the 10-gem pool: 5.
                Assert.Contains("sc_rewards/bar_potential_winning/lbl_countGem: 5", shown);
            }
        }

        [Fact]
        public void MidoriyamaOpensAtItsStarLockAndItsLootIsSaved()
        {
            using (Game game = new Game { Login = "seed-hana" })
            {
                // Stage 04 of the single-player map is raced with the same Run course.
                string shown = Play(game, Game.ToHome, new[]
                {
                    "tap " + Home + "btn_a_single_player", "wait 3",
                    "tap GameUI_BASE/Menus/NW_UI_MAP/tbl_stage_selection/tbl_parent/tbl_moveable_table/NW_UI_STAGE_SELECT_STAGE_04/btn_stage", "wait 3",
                }, Run);

                Assert.Contains("NWSAVEMIDORIYAMAREWARDS Hana SUCCESS", game.ServerLog);
                // The course's three chests and its twenty coins at 5 each.
                Assert.Contains("NW_UI_INGAME_MIDORIYAMA_RESULT/center_box/bar_loot/lbl_countLootBox: 3/3", shown);
                Assert.Contains("NW_UI_INGAME_MIDORIYAMA_RESULT/center_box/bar_coins/lbl_countCoin: 100", shown);
                // At least one loot result row is created from its prefab clone.
                Assert.Contains("NW_UI_INGAME_MIDORIYAMA_RESULT_LOOT(Clone)/lbl_item_name", shown);
            }
        }
    }
}
