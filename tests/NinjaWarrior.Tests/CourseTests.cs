using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace NinjaWarrior.Tests
{
    // A single-player course from the stage select to its results, its pause, and the swipe tutorial's course.
    public class CourseTests
    {
        const string Menus = "GameUI_BASE/Menus/";
        const string Stage = Menus + "NW_UI_MAP/tbl_stage_selection/tbl_parent/tbl_moveable_table/NW_UI_STAGE_SELECT_STAGE_";
        const string Go = "tap " + Menus + "NW_UI_ITEM_INVENTORY/NW_UI_ITEM_MENU_LEFT_BOX/left_box/btn_red_big";
        const string Results = Menus + "NW_UI_INGAME_STAGE_RESULT_2/";
        const string Boost = Menus + "NW_UI_ITEM_INVENTORY/NW_UI_ITEM_MENU_BASE/parent_Cycler/pnl_Cycler/tbl_Cycler/NW_UI_ITEM_BOX_00";
        const string Pause = "tap " + Menus + "NW_UI_INGAME_ALLINONE/NW_UI_INGAME_TOP/btn_pause";

        // Hana's start of the day (login bonus and its screens), then her stage select, then the lines.
        static string[] AsHana(params string[] lines)
        {
            return Game.ToHome.Concat(new[] { "tap " + Menus + "NW_UI_HOME/tbl_mainmenutable/tbl_draggable_panel/btn_a_single_player", "wait 3" })
                .Concat(lines).Concat(new[] { "quit" }).ToArray();
        }

        [Fact]
        public void AFinishedRunIsReadOnTheResultsAndThenOnTheStageSelect()
        {
            using (Game game = new Game { Login = "seed-hana" })
            {
                // the run with a Speed Tea picked: off at a right swipe, down at the hazard, back at the respawn, a right swipe on to
                // the finish; then from the stage select Midoriyama 1 in the same session, its boost screen showing the tea used
                string shown = game.Play(AsHana("tap " + Stage + "01/btn_stage", "wait 3", "tap " + Boost, "wait 1", Go, "wait 10", "swipe right",
                    "wait 12.43", "swipe right", "wait 6", "screen",
                    "tap " + Results + "btn_bottom/btn_select_stage", "wait 15", "screen",
                    "tap " + Stage + "04/btn_stage", "wait 3", "screen", Go, "wait 12", "tap", "wait 1", "swipe right", "wait 13.2", "swipe right", "wait 6", "screen"));

                Assert.Contains("NWUSEBOOST Hana SUCCESS", game.ServerLog);
                Assert.Contains("PLAYER,USEBOOST,OUT,b00000000000000000000001 Hana", game.ServerLog);
                Assert.Contains("NW_UI_ITEM_BOX_00/btn_item/lbl_boost_count: x2", shown);
                // the tea's tenth more speed still meets the hazard, and sooner: the second swipe comes when only a runner with
                // the tea is up again (without it the runner meets the hazard and gets up half a second later, and the swipe is lost)
                Assert.Contains("PLAYER,DEATH,SinglePlayer,f10000000000000000000002", game.ServerLog);
                Assert.Contains("NWADDLEADERBOARDENTRY Hana SUCCESS", game.ServerLog);
                string time = Regex.Match(shown, Results + @"center_box/lbl_countTimepassed: (\S+)").Groups[1].Value;
                Assert.Matches(@"^0:14:\d{3}$", time);
                Assert.Contains(Results + "center_box/lbl_best_time: 0:55:000", shown);
                Assert.Contains(Results + "center_box/spr_stamp_new_record: NEW RECORD", shown);
                Assert.Contains(Results + "center_box/sp_stars/star_3/spr_star: STAR", shown);
                Assert.Contains(Results + "sp_rewards/bar_coins/lbl_countCoin: 80", shown);
                Assert.Contains(Stage + "01/btn_stage/lbl_countBestScore: " + time, shown);
                Assert.Contains(Stage + "00/btn_stage/lbl_countBestScore: 0:44:000", shown);
                // below its 18 stars, Midoriyama 2's lock shows the count; a theme's eight stages give 24
                Assert.Contains(Stage + "09/btn_stage/locked/lbl_star_count: 08/18", shown);
                Assert.Contains("NW_UI_MAP/theme_title/lbl_countStar: 08/24", shown);
                // Midoriyama after the regular course: its three chests, coins and XP
                Assert.Contains("NWSAVEMIDORIYAMAREWARDS Hana SUCCESS", game.ServerLog);
                Assert.Contains("NW_UI_INGAME_MIDORIYAMA_RESULT/center_box/bar_loot/lbl_countLootBox: 3/3", shown);
                Assert.Contains("NW_UI_INGAME_MIDORIYAMA_RESULT/center_box/bar_coins/lbl_countCoin: 100", shown);
                Assert.Contains("NW_UI_INGAME_MIDORIYAMA_RESULT/center_box/bar_exp/lbl_countExp: 20", shown);
            }
        }

        [Fact]
        public void TheFourthStagesObstaclesAreCrossedWithTheSwipesTheyAsk()
        {
            using (Game game = new Game { Login = "seed-hana" })
            {
                // off, down at the hazard, on again; then the wall (climb up), the trampoline and the surf stretch (by themselves), a jump
                // to the ledge and up over it, a jump to the bar and off it, the rope (a tap to climb, up, back to swinging, let go),
                // a jump to the wall, off it backwards and turned round; a jump to a bar and off it, a jump to the rope slide, the beam kept
                // in balance with a right swipe, to the finish
                string shown = game.Play(AsHana("tap " + Stage + "03/btn_stage", "wait 3", Go, "wait 10", "swipe right", "wait 13.2", "swipe right",
                    "wait 7.5", "swipe up", "wait 16.6", "swipe up", "wait 1.6", "swipe up", "wait 6.9", "swipe up", "wait 2", "swipe right",
                    "wait 8.5", "tap", "wait 2.6", "swipe up", "wait 1.4", "swipe right", "wait 2.4", "swipe right",
                    "wait 5.9", "swipe up", "wait 1.1", "swipe up", "wait 3.9", "swipe right",
                    "wait 5.8", "swipe up", "wait 2", "swipe right", "wait 11.3", "swipe up", "wait 9.4", "swipe right", "wait 16", "screen"));

                Assert.Contains("NWADDLEADERBOARDENTRY Hana SUCCESS", game.ServerLog);
                // the rope swung from again after its climb
                Assert.DoesNotContain("Exception", game.EngineLog.ToString());
                // the jumps to the ledge, the bars, the wall and the rope slide; the beam crossed without a fall
                Assert.Contains("ACHIEVEMENT,OUT,ach_jump,40", game.ServerLog);
                Assert.Single(Regex.Matches(game.ServerLog, "PLAYER,DEATH"));
                Match time = Regex.Match(shown, Results + @"center_box/lbl_countTimepassed: (\d):(\d\d):");
                // the holds on the wall, ledge, bars, ropes, wall jump and beam take about 45 seconds beyond the plain run's 70
                Assert.InRange(60 * int.Parse(time.Groups[1].Value) + int.Parse(time.Groups[2].Value), 105, 125);
            }
        }

        [Fact]
        public void APausedRunResumesAndIsLeftForTheMenusWithoutAResult()
        {
            using (Game game = new Game { Login = "seed-hana" })
            {
                // forest 3, paused just after the vault's right swipe
                string shown = game.Play(AsHana("tap " + Stage + "02/btn_stage", "wait 3", Go, "wait 10", "swipe right", "wait 4.3", "swipe right", "wait 1",
                    Pause, "wait 1", "screen", "tap " + Menus + "NW_UI_INGAME_PAUSE/pause_menu/btn_resume", "wait 1", "screen",
                    Pause, "wait 1", "tap " + Menus + "NW_UI_INGAME_PAUSE/pause_menu/btn_go_back_to_home", "wait 15", "screen"));

                Assert.Contains(Menus + "NW_UI_INGAME_PAUSE/pause_menu/btn_go_back_to_home/lbl_go_back_to_home: GO BACK TO HOME", shown);
                Assert.DoesNotContain("NWADDLEADERBOARDENTRY", game.ServerLog);
                Assert.DoesNotContain(Results, shown);
                string home = shown.Substring(shown.LastIndexOf("> screen"));
                Assert.Contains(Menus + "NW_UI_HOME/prnt_bars_rankings/ranking/lbl_countGlobalRanking", home);
                Assert.DoesNotContain("NW_UI_INGAME_PAUSE", home);
                Assert.DoesNotContain("Exception", game.EngineLog.ToString());
            }
        }

        [Fact]
        public void ANewPlayersFirstCourseIsTheSwipeTutorialPlayedToItsEnd()
        {
            using (Game game = new Game())
            {
                string shown = game.Play("wait 25", "tap " + Menus + "NW_UI_HOME/tbl_mainmenutable/tbl_draggable_panel/btn_a_single_player", "wait 3",
                    "tap", "wait 1", "tap " + Stage + "00/btn_stage", "wait 3", "tap", "wait 1", Go, "wait 10",
                    "screen", "swipe right", "wait 1.6", "screen", "swipe up", "wait 4.2", "screen", "swipe right", "wait 2.5", "screen",
                    "swipe down", "wait 1.8", "screen", "swipe down", "wait 9.9", "swipe right", "wait 6",
                    "tap " + Menus + "NW_UI_LEVEL_UP_POPUP/center_box/btn_ok", "wait 2", "screen",
                    "tap " + Results + "btn_bottom/btn_home", "wait 20", "screen", "quit");

                foreach (string step in new[] { "Run! The course starts as soon as you move.", "Swipe up to jump.", "Swipe right to vault over the obstacle.", "Swipe down to slide.", "Swipe down to tuck and roll." })
                    Assert.Contains("tutorial_girl/spr_txt_lbl: " + step, shown);
                Assert.Contains("NWSAVETUTORIALPROGRESS Ninja1 SUCCESS", game.ServerLog);
                Assert.Contains("NWADDLEADERBOARDENTRY Ninja1 SUCCESS", game.ServerLog);
                Assert.Matches(Results.Replace("(", @"\(") + @"center_box/lbl_countTimepassed: 0:\d\d:\d{3}", shown);
                // home again, as the course's home button leads
                string home = shown.Substring(shown.LastIndexOf("> screen"));
                Assert.Contains(Menus + "NW_UI_HOME/prnt_bars_rankings/ranking/lbl_countGlobalRanking", home);
                Assert.Contains("level_bar/lbl_countLevel: 2", home);
            }
        }
    }
}
