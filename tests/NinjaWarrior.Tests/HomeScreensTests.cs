using Xunit;

namespace NinjaWarrior.Tests
{
    // Issue 16: the information screens of the home menu, as the seeded player Hana.
    public class HomeScreensTests
    {
        const string Box = "GameUI_BASE/Menus/NW_UI_LOGIN_BONUS/center_box/scrn_login_bonus_screen/tbl_calendar_boxes/NW_UI_LOGIN_BONUS_BOX_";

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
                Assert.Single(System.Text.RegularExpressions.Regex.Matches(game.ServerLog, "NWAWARDLOGINITEM"));
            }
        }
    }
}
