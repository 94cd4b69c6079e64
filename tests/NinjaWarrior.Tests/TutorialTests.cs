using System.IO;
using System.Net.Sockets;
using System.Text;
using LitJson;
using MongoDB.Bson;
using NinjaWarriorClassLib;
using Xunit;

namespace NinjaWarrior.Tests
{
    // The new player's walkthrough after the first course (TutorialManager's parts), each part
    // started from the server's state as the game leaves it after the parts before it.
    public class TutorialTests
    {
        const string Girl = "NW_UI_TUTORIAL_GIRL(Clone)/tutorial_girl/spr_txt_lbl: ";
        const string Home = "GameUI_BASE/Menus/NW_UI_HOME/tbl_mainmenutable/tbl_draggable_panel/";

        // The device's player as the game has left it: a first start, then the runs of the first
        // stages of the forest (each carrying the tutorial step), the day's login bonus taken and
        // the steps saved since, as the game sends them.
        static NWPlayerData Reach(Game game, int runs, int step, params int[] saved)
        {
            game.Play("wait 20", "quit");
            NWPlayerData player = Device();
            Runs(player, "f1", runs, step);
            Send<ReplyBase>(ServerConnSettings.NWAwardLoginItem, player);
            foreach (int done in saved)
                Send<ReplyBase>("NWSAVETUTORIALPROGRESS", new NWTutorialProgressData(player._id, done));
            return player;
        }

        // That many runs of a theme's first stages (its level ids begin with the theme's two characters), each carrying the
        // tutorial step, as the game sends them.
        static void Runs(NWPlayerData player, string theme, int count, int step)
        {
            for (int i = 1; i <= count; i++)
            {
                NWAddLeaderboardEntryPracticeData run = new NWAddLeaderboardEntryPracticeData { accountID = player._id, tutorialStep = step, mode = Mode.SinglePlayer };
                run.leaderboardEntry.accountID = player._id;
                run.leaderboardEntry.challengeID = ObjectId.Parse(theme + "000000000000000000000" + i);
                run.leaderboardEntry.courseTime = 600000000;
                Send<ReplyBase>("NWADDLEADERBOARDENTRY", run);
            }
        }

        // The device's player as the server keeps it.
        static NWPlayerData Device()
        {
            return Send<NWPlayerData>("NWLOGIN", new NWLoginData { mobileID = Crypto.Hash.Encrypt(UnityEngine.SystemInfo.deviceUniqueIdentifier) });
        }

        // What the server keeps for the device's player: coins, gems, avatar parts, boosts.
        static string Held()
        {
            NWPlayerData player = Device();
            NWInvAllItems inv = Send<NWInvAllItems>("NWGETPLAYERINVENTORY", new SentBase { accountID = player._id });
            return player.countCoins + "/" + player.countGems + "/" + inv.avatarParts.Count + "/" + System.Linq.Enumerable.Sum(inv.boosts, b => b.levelOrCount);
        }

        // One request on the wire, as ClientConnection sends it.
        static T Send<T>(string command, object sent)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", 3150))
            {
                NetworkStream stream = client.GetStream();
                byte[] request = Encoding.UTF8.GetBytes(command + " " + Crypto.TripleDES.Encrypt(JsonMapper.ToJson(sent), false) + "\r\n");
                stream.Write(request, 0, request.Length);
                string reply = new StreamReader(stream).ReadToEnd();
                return JsonMapper.ToObject<T>(Crypto.TripleDES.Decrypt(reply, false));
            }
        }

        // The saved step is where a new start resumes: the enhance walkthrough opens on the home
        // menu with the other buttons locked, saves its step at its end, and the next start shows
        // no walkthrough until the dojo's stage is cleared.
        [Fact]
        public void ANewStartResumesAtTheSavedStep()
        {
            using (Game game = new Game())
            {
                Reach(game, 5, 5, 5);
                string shown = game.Play("wait 20", "screen", "tap " + Home + "btn_j_dojo", "tap " + Home + "btn_h_enhance", "wait 3", "screen",
                    "tap", "wait 1", "screen", "tap", "wait 1", "screen", "tap", "wait 1", "quit");

                Assert.Contains(Girl + "Tap Enhance.", shown);
                Assert.Contains("NW_UI_TUTORIAL_HAND(Clone)/spr_img_hand", shown);
                Assert.Contains("no active object " + Home + "btn_j_dojo", shown);
                Assert.Contains(Girl + "Pick the item you want to make stronger.", shown);
                Assert.Contains(Girl + "The materials are used up and the item levels up.", shown);
                Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(game.ServerLog, "NWSAVETUTORIALPROGRESS Ninja1 SUCCESS").Count);

                shown = game.Play("wait 20", "screen", "quit");

                Assert.Contains("NW_UI_HOME/prnt_bars_rankings", shown);
                Assert.DoesNotContain("NW_UI_TUTORIAL_GIRL", shown);
            }
        }

        // After the first course: the free rare chance, the only button open on the home menu and
        // then on the chance selection, draws from the server.
        [Fact]
        public void FirstChanceLeadsToTheFreeRareChance()
        {
            using (Game game = new Game())
            {
                Reach(game, 1, 1, 1);
                string shown = game.Play("wait 20", "screen", "tap " + Home + "btn_f_chance", "wait 3", "screen",
                    "tap GameUI_BASE/Menus/NW_UI_CHANCE/btn_daily", "tap GameUI_BASE/Menus/NW_UI_CHANCE/btn_rare", "wait 3", "screen", "quit");

                Assert.Contains(Girl + "Tap Chance to try your luck.", shown);
                Assert.Contains(Girl + "Your first premium chance is free. Tap it!", shown);
                Assert.Contains("no active object GameUI_BASE/Menus/NW_UI_CHANCE/btn_daily", shown);
                Assert.Contains("NW_UI_CHANCE_DAILY/center_box/lbl_tap_any_box_to_win", shown);
                Assert.Contains("NWGETGACHAREWARD Ninja1 SUCCESS", game.ServerLog);
                Assert.Contains("coin_and_gems/lbl_countGem: 50", shown);
            }
        }

        // After the third stage: multiplayer, random opponent (the tutorial's slow guy), challenge
        // and the race against the tutorial ghost.
        [Fact]
        public void MultiplayerMatchRacesTheTutorialGhost()
        {
            using (Game game = new Game())
            {
                Reach(game, 3, 4);
                string shown = game.Play("wait 20", "screen", "tap " + Home + "btn_b_multiplayer", "wait 3", "screen",
                    "tap GameUI_BASE/Menus/NW_UI_MULTIPLAYER/center_box/btn_random_opp", "wait 3", "screen", "tap", "wait 1",
                    "tap GameUI_BASE/Menus/NW_UI_RANDOM_OPPONENT/opponent_box/right_box/btn_challenge", "wait 3",
                    "tap GameUI_BASE/Menus/NW_UI_ITEM_INVENTORY/NW_UI_ITEM_MENU_LEFT_BOX/left_box/btn_red_big", "wait 20", "screen", "quit");

                Assert.Contains(Girl + "Tap Multiplayer.", shown);
                Assert.Contains(Girl + "Tap Random Opponent to find a rival.", shown);
                Assert.Contains("btn_profile/lbl_opp_name: Slow Guy", shown);
                Assert.Contains("FromBytes: After  - 2226 bytes", shown);
                Assert.Contains("mp_opponents_time/lbl_opponents_time: 3:00:000", shown);
            }
        }

        // The free draw (after the first course's run, as the game sends it): a chest opened shows its reward, and closing it
        // takes the walkthrough on to the avatar part; a quit there, and the next start resumes at it, with no second draw.
        [Fact]
        public void FirstChanceShowsAndKeepsItsReward()
        {
            using (Game game = new Game())
            {
                Reach(game, 1, 1);
                string before = Held();
                string chest = "GameUI_BASE/Menus/NW_UI_CHANCE_DAILY/center_box";
                string shown = game.Play("wait 20", "tap " + Home + "btn_f_chance", "wait 3", "tap GameUI_BASE/Menus/NW_UI_CHANCE/btn_rare", "wait 3",
                    "tap " + chest + "/btn_chance_1", "wait 4", "screen", "tap " + chest, "wait 1", "tap " + chest, "wait 3", "screen", "quit");

                Assert.Matches(chest + @"/result/lbl_reward: \S", shown);
                Assert.NotEqual(before, Held());
                Assert.Contains(Girl + "Tap Customize to change your ninja's look.", shown.Substring(shown.LastIndexOf("> screen")));

                shown = game.Play("wait 20", "screen", "quit");

                Assert.Contains(Girl + "Tap Customize to change your ninja's look.", shown);
                Assert.Single(System.Text.RegularExpressions.Regex.Matches(game.ServerLog, "NWGETGACHAREWARD"));
            }
        }

        // Gender and skin stay as they are; the walkthrough leads to the first part and its
        // equip button, and its last text waits for a tap.
        [Fact]
        public void SettingAvatarEquipsAFirstPart()
        {
            using (Game game = new Game())
            {
                Reach(game, 1, 1, 1, 2);
                string inv = "GameUI_BASE/Menus/NW_UI_ITEM_INVENTORY/";
                string shown = game.Play("wait 20", "screen", "tap " + Home + "btn_g_inventory", "wait 3", "screen",
                    "tap " + inv + "NW_UI_ITEM_MENU_BASE/parent_Cycler/pnl_Cycler/tbl_Cycler/NW_UI_ITEM_BOX_00", "wait 2", "screen",
                    "tap " + inv + "NW_UI_ITEM_MENU_LEFT_BOX/left_box/btn_red_small_right", "wait 3", "screen", "tap", "wait 1", "screen", "quit");

                Assert.Contains(Girl + "Tap Customize to change your ninja's look.", shown);
                Assert.Contains(Girl + "Pick a category.", shown);
                Assert.Contains("NWSETAVATARPART Ninja1 SUCCESS", game.ServerLog);
                Assert.Contains(Girl + "Looking good! Better gear makes your ninja stronger.", shown);
                Assert.DoesNotContain("NW_UI_TUTORIAL", shown.Substring(shown.LastIndexOf("> screen")));
            }
        }

        // The race against the tutorial ghost played to its finish: the step saved at the finish
        // line, the multiplayer result, then home and the walkthrough's last text.
        [Fact]
        public void MultiplayerMatchIsRacedToItsResult()
        {
            using (Game game = new Game())
            {
                Reach(game, 3, 4);
                string shown = game.Play("wait 20", "tap " + Home + "btn_b_multiplayer", "wait 3",
                    "tap GameUI_BASE/Menus/NW_UI_MULTIPLAYER/center_box/btn_random_opp", "wait 3", "tap", "wait 1",
                    "tap GameUI_BASE/Menus/NW_UI_RANDOM_OPPONENT/opponent_box/right_box/btn_challenge", "wait 3",
                    "tap GameUI_BASE/Menus/NW_UI_ITEM_INVENTORY/NW_UI_ITEM_MENU_LEFT_BOX/left_box/btn_red_big", "wait 12", "tap", "wait 1", "swipe right", "wait 13.8", "swipe right", "wait 6",
                    "tap GameUI_BASE/Menus/NW_UI_LEVEL_UP_POPUP/center_box/btn_ok", "wait 2", "screen", "tap", "wait 1",
                    "tap GameUI_BASE/Menus/NW_UI_INGAME_STAGE_RESULT_2/btn_bottom/btn_home", "wait 15", "screen", "quit");

                Assert.Contains("NWSAVETUTORIALPROGRESS Ninja1 SUCCESS", game.ServerLog);
                Assert.Contains("NW_UI_INGAME_STAGE_RESULT_2/mp_youwin_lose/lbl_you_win: YOU WIN", shown);
                Assert.Contains("NW_UI_INGAME_STAGE_RESULT_2/center_box/lbl_best_time: 3:00:000", shown);
                Assert.Contains(Girl + "Well done! Keep winning to climb the rankings.", shown);
            }
        }

        // After the eighth stage: the dojo walkthrough from the home menu to the dojo screen.
        [Fact]
        public void DojoTutorialLeadsToTheDojoScreen()
        {
            using (Game game = new Game())
            {
                Reach(game, 7, 6, 6);
                string shown = game.Play("wait 20", "screen", "tap " + Home + "btn_j_dojo", "wait 3", "screen", "tap", "wait 1", "quit");

                Assert.Contains(Girl + "Tap Dojo.", shown);
                Assert.Contains(Girl + "Join a dojo or create your own, and train together.", shown);
                Assert.Contains("NW_UI_DOJO_PROFILE/pnl_search_dojo", shown);
                Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(game.ServerLog, "NWSAVETUTORIALPROGRESS Ninja1 SUCCESS").Count);
            }
        }

        // After the ninth stage: the evolve walkthrough's pages on the evolve screen, then its
        // step saved and counted on: the next start is at the desert stage's tip, not here.
        [Fact]
        public void EvolveTutorialSavesItsStep()
        {
            using (Game game = new Game())
            {
                Reach(game, 9, 7, 7);
                string shown = game.Play("wait 20", "screen", "tap " + Home + "btn_i_evolve", "wait 3", "screen",
                    "tap", "wait 1", "screen", "tap", "wait 1", "screen", "tap", "wait 1", "quit");

                Assert.Contains(Girl + "Tap Evolve.", shown);
                Assert.Contains(Girl + "Pick a fully enhanced item to evolve.", shown);
                Assert.Contains(Girl + "An evolved item is much stronger.", shown);

                shown = game.Play("wait 20", "screen", "quit");

                Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(game.ServerLog, "NWSAVETUTORIALPROGRESS Ninja1 SUCCESS").Count);
                Assert.DoesNotContain("NW_UI_TUTORIAL_GIRL", shown);
            }
        }

        // A new player whose walkthrough has reached forest 4's tips (three stages run, as the game sends them): each tip stops
        // the run at its obstacle (the rope, the bar, the run-up to the rope slide) until the swipe it asks, which then does
        // that move; the finish saves the step.
        [Fact]
        public void TheForestFourTipsStopTheRunAtTheirObstaclesAndTheFinishSavesTheStep()
        {
            using (Game game = new Game())
            {
                Reach(game, 3, 5);
                // as the fourth stage's run up to the rope; then a jump to the bar past the wall jump, and a run to the rope slide
                string shown = game.Play("wait 20", "tap " + Home + "btn_a_single_player", "wait 3",
                    "tap GameUI_BASE/Menus/NW_UI_MAP/tbl_stage_selection/tbl_parent/tbl_moveable_table/NW_UI_STAGE_SELECT_STAGE_03/btn_stage", "wait 3",
                    "tap GameUI_BASE/Menus/NW_UI_ITEM_INVENTORY/NW_UI_ITEM_MENU_LEFT_BOX/left_box/btn_red_big", "wait 10", "swipe right", "wait 13.8", "swipe right",
                    "wait 7.8", "swipe up", "wait 17.3", "swipe up", "wait 1.5", "swipe up", "wait 7.3", "swipe up", "wait 2", "swipe right",
                    "wait 8.6", "screen", "swipe right", "wait 10.6", "swipe up", "wait 1.3", "screen", "swipe right", "wait 11.6", "screen", "swipe up", "wait 24", "screen", "quit");

                string[] tips = { "Swipe right to let go of the rope at the right moment.", "Swipe right to swing from bar to bar.", "Swipe up to jump onto the rope slide." };
                string[] screens = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Skip(shown.Split("> screen"), 1));
                for (int i = 0; i < tips.Length; i++)
                {
                    Assert.Contains(Girl + tips[i], screens[i]);
                    Assert.Contains("NW_UI_TUTORIAL_ARROW(Clone)/spr_img_arrow: (pointer)", screens[i]);
                    Assert.Contains("NW_UI_TUTORIAL_HAND(Clone)/spr_img_hand_tap: (pointer)", screens[i]);
                    Assert.DoesNotContain(tips[i], screens[i + 1]);
                }
                Assert.Single(System.Text.RegularExpressions.Regex.Matches(game.ServerLog, "NWSAVETUTORIALPROGRESS Ninja1 SUCCESS"));
                // the next start's step: the enhance walkthrough's, which waits for forest 5
                Assert.Equal(6, Device().tutorialProgress);
            }
        }

        // Before the desert's sixth stage (the forest and desert 1 to 5 run, the loot of the forest's Midoriyama 2 and the desert's
        // Midoriyama 1 found): the stage select paged on to the desert, its sixth stage run to the beam, where the tip stops the run
        // until the swipe it asks; the finish saves the last step, and the next start shows no walkthrough.
        [Fact]
        public void DesertSixTipKeepsTheBalanceAndEndsTheWalkthrough()
        {
            using (Game game = new Game())
            {
                NWPlayerData player = Reach(game, 9, 9);
                foreach (string midoriyama in new[] { "f1000000000000000000000a", "f20000000000000000000005" })
                    Send<ReplyBase>("NWSAVEMIDORIYAMAREWARDS", new NWSaveMidoriyamaRewardsSent { accountID = player._id, levelID = ObjectId.Parse(midoriyama) });
                Runs(player, "f2", 5, 9);
                // the course's swipes as the fourth stage's test asks them, at a new player's speed, to the beam
                string shown = game.Play("wait 20", "tap " + Home + "btn_a_single_player", "wait 3", "swipe left", "wait 2",
                    "tap GameUI_BASE/Menus/NW_UI_MAP/tbl_stage_selection/tbl_parent/tbl_moveable_table/NW_UI_STAGE_SELECT_STAGE_05/btn_stage", "wait 3",
                    "tap GameUI_BASE/Menus/NW_UI_ITEM_INVENTORY/NW_UI_ITEM_MENU_LEFT_BOX/left_box/btn_red_big", "wait 10", "swipe right", "wait 13.8", "swipe right",
                    "wait 7.8", "swipe up", "wait 17.3", "swipe up", "wait 1.5", "swipe up", "wait 7.3", "swipe up", "wait 2", "swipe right",
                    "wait 8.7", "tap", "wait 2.6", "swipe up", "wait 1.3", "swipe right", "wait 2.3", "swipe right",
                    "wait 6.2", "swipe up", "wait 1", "swipe up", "wait 3.8", "swipe right",
                    "wait 6.1", "swipe up", "wait 1.9", "swipe right", "wait 11.7", "swipe up", "wait 10.7", "screen", "swipe right", "wait 0.8", "screen", "wait 13", "quit");

                int answered = shown.LastIndexOf("> screen");
                Assert.Contains(Girl + "Swipe right to keep your balance on the log.", shown.Substring(0, answered));
                Assert.Contains("NW_UI_TUTORIAL_ARROW(Clone)/spr_img_arrow", shown.Substring(0, answered));
                Assert.DoesNotContain("NW_UI_TUTORIAL", shown.Substring(answered));
                Assert.Single(System.Text.RegularExpressions.Regex.Matches(game.ServerLog, "NWSAVETUTORIALPROGRESS Ninja1 SUCCESS"));

                shown = game.Play("wait 20", "screen", "quit");

                Assert.Contains("NW_UI_HOME/prnt_bars_rankings", shown);
                Assert.DoesNotContain("NW_UI_TUTORIAL_GIRL", shown);
            }
        }
    }
}
