/*
 * Each test starts the game through the Game harness, feeds Play a script of command lines, and
 * checks the text Play returns together with the harness's ServerLog. Tests that call Play more
 * than once on one Game see the device folder and the log carry over between calls. That lets them
 * restart the game against the same cache and separate each start's requests by the log's length
 * before that start. The retry test starts with the server down and brings it up from another task
 * while the script is still running.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace NinjaWarrior.Tests
{
    // The first job: start the game and reach the home menu as a new player.
    public class BootTests
    {
        [Fact]
        public void NewPlayerReachesTheHomeMenuWithTheServersValues()
        {
            using (Game game = new Game())
            {
                // Every check below searches this returned text, so a label counts as shown only
                // if its "path: value" line appears in it.
                string shown = game.Play("wait 20", "screen", "quit");

                Assert.Contains("NWLOGIN Ninja1 SUCCESS", game.ServerLog);
                Assert.Contains("NW_UI_HOME", shown);
                Assert.Contains("top_bar/lbl_player_firstname: Ninja1", shown);
                Assert.Contains("level_bar/lbl_countLevel: 1", shown);
                Assert.Contains("coin_and_gems/lbl_countCoin: 1,000", shown);
                Assert.Contains("coin_and_gems/lbl_countGem: 50", shown);
                // The loading label must be gone, so the twenty seconds have to cover the whole
                // boot and not just the login request.
                Assert.DoesNotContain("NW_LOADING_UI/lbl_loading", shown);
            }
        }

        [Fact]
        public void ASeededPlayerLogsInAsAnotherDevice()
        {
            // Login is set before the first Play, so this start uses the seeded account from the
            // very first request.
            using (Game game = new Game { Login = "seed-hana" })
            {
                string shown = game.Play("wait 20", "screen", "quit");

                Assert.Contains("NWLOGIN Hana SUCCESS", game.ServerLog);
                // No Ninja1 anywhere in the log shows that no new player was also created on the
                // way to Hana.
                Assert.DoesNotContain("Ninja1", game.ServerLog);
                Assert.Contains("top_bar/lbl_player_firstname: Hana", shown);
                Assert.Contains("level_bar/lbl_countLevel: 6", shown);
                Assert.Contains("ninja_point/lbl_countNinjaPoint: 340", shown);
                Assert.Contains("coin_and_gems/lbl_countCoin: 5,200", shown);
                Assert.DoesNotContain("NW_UI_TUTORIAL_GIRL", shown);
            }
        }

        [Fact]
        public void ASecondStartUsesTheCacheUntilAHashOrTheClientVersionChanges()
        {
            using (Game game = new Game())
            {
                game.Play("wait 20", "quit");
                // ServerLog only grows across Play calls on the same Game. Keeping its length
                // before the next start and taking Substring from there isolates that start's
                // lines: if the first start left 1,200 characters, Substring(1200) holds only the
                // second.
                int first = game.ServerLog.Length;
                string shown = game.Play("wait 20", "screen", "quit");
                string second = game.ServerLog.Substring(first);

                Assert.Contains("NWLOGIN Ninja1 SUCCESS", second);
                // A warm start still asks for the hashes, but it skips the item and theme
                // reference data and the Android.zip bundle.
                Assert.Contains("NWGETREFHASHES", second);
                Assert.DoesNotContain("NWGETITEMREFDATA", second);
                Assert.DoesNotContain("NWGETTHEMEREFS", second);
                Assert.DoesNotContain("Android.zip", second);
                Assert.Contains("top_bar/lbl_player_firstname: Ninja1", shown);

                string hashes = Path.Combine(game.Dir, "device", "RefHashes.data");
                // Inserts "stale" at the start of the nw_ref_boosts crc value in the cached JSON,
                // so that one hash no longer matches. The Replace depends on the exact text of
                // that file; if the pattern is not found, nothing changes and the next check on
                // NWGETITEMREFDATA fails.
                File.WriteAllText(hashes, File.ReadAllText(hashes).Replace("\"nw_ref_boosts\",\"crc\":\"", "\"nw_ref_boosts\",\"crc\":\"stale"));
                int third = game.ServerLog.Length;
                shown = game.Play("wait 20", "screen", "quit");

                // A single stale hash brings back only the item reference data. The theme
                // references are not fetched again.
                Assert.Contains("NWGETITEMREFDATA", game.ServerLog.Substring(third));
                Assert.DoesNotContain("NWGETTHEMEREFS", game.ServerLog.Substring(third));
                Assert.Contains("top_bar/lbl_player_firstname: Ninja1", shown);

                // A cache written by another client version is not trusted, whatever the hashes say.
                File.WriteAllText(Path.Combine(game.Dir, "device", "version.bytes"), "0.9\n");
                int fourth = game.ServerLog.Length;
                game.Play("wait 20", "quit");

                // After the version file is rewritten, the theme references are requested again
                // even though no hash was touched.
                Assert.Contains("NWGETTHEMEREFS", game.ServerLog.Substring(fourth));
            }
        }

        [Fact]
        public async Task WithoutTheServerTheGameOffersARetryThatThenLogsIn()
        {
            using (Game game = new Game(serverUp: false))
            {
                // StartServer runs on the thread pool four seconds in, while Play is still going.
                // Because this falls inside the first six-second wait, the "alert Retry" line taps
                // Retry on the connection error against a server that is by then running.
                Task later = Task.Delay(4000).ContinueWith(t => game.StartServer());
                string shown = game.Play("wait 6", "alert Retry", "wait 20", "screen", "quit");
                // Awaiting after Play and before Dispose raises any exception captured by the
                // continuation. It also keeps the game from being disposed before the server start
                // has run.
                await later;

                Assert.Contains("Connection error", shown);
                Assert.Contains("NWLOGIN Ninja1 SUCCESS", game.ServerLog);
                Assert.Contains("top_bar/lbl_player_firstname: Ninja1", shown);
            }
        }
    }
}
