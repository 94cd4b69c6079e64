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
        static void Reach(Game game, int runs, int step, params int[] saved)
        {
            game.Play("wait 20", "quit");
            NWPlayerData player = Send<NWPlayerData>("NWLOGIN", new NWLoginData { mobileID = Crypto.Hash.Encrypt(UnityEngine.SystemInfo.deviceUniqueIdentifier) });
            for (int i = 1; i <= runs; i++)
            {
                NWAddLeaderboardEntryPracticeData run = new NWAddLeaderboardEntryPracticeData { accountID = player._id, tutorialStep = step, mode = Mode.SinglePlayer };
                run.leaderboardEntry.accountID = player._id;
                run.leaderboardEntry.challengeID = ObjectId.Parse("f1000000000000000000000" + i);
                run.leaderboardEntry.courseTime = 600000000;
                Send<ReplyBase>("NWADDLEADERBOARDENTRY", run);
            }
            Send<ReplyBase>(ServerConnSettings.NWAwardLoginItem, player);
            foreach (int done in saved)
                Send<ReplyBase>("NWSAVETUTORIALPROGRESS", new NWTutorialProgressData(player._id, done));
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

        [Fact]
        public void MultiplayerMatch()
        {
            using (Game game = new Game())
            {
                Reach(game, 3, 4);
                string shown = game.Play("wait 20", "screen",
                    "tap " + Home + "btn_b_multiplayer", "wait 3", "screen",
                    "tap GameUI_BASE/Menus/NW_UI_MULTIPLAYER/center_box/btn_random_opp", "wait 3", "screen", "tap", "wait 1", "screen",
                    "tap GameUI_BASE/Menus/NW_UI_RANDOM_OPPONENT/opponent_box/right_box/btn_challenge", "wait 3", "screen",
                    "tap GameUI_BASE/Menus/NW_UI_ITEM_INVENTORY/NW_UI_ITEM_MENU_LEFT_BOX/left_box/btn_red_big", "wait 20", "screen", "swipe right", "wait 30", "screen", "wait 30", "screen",
                    "quit");
                System.Console.Error.WriteLine(shown);
                System.Console.Error.WriteLine(game.ServerLog);
            }
        }
    }
}
