using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

// The server and the game share port 3150 and the console: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NinjaWarrior.Tests
{
    // The stand-in server in-process on loopback, and the game started as a player starts it
    // (stubs/Player): typed lines in, what it shows out. Each Play is a fresh start of the game
    // on the same device (the same data folder).
    public sealed class Game : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "nw-test-" + Guid.NewGuid().ToString("N"));
        private readonly GameServer.Server server = new GameServer.Server();
        private readonly StringWriter log = new StringWriter();
        private readonly TextWriter console = Console.Out;
        private readonly string serverVersion;

        public Game(bool serverUp = true, string serverVersion = null)
        {
            this.serverVersion = serverVersion;
            Console.SetOut(TextWriter.Synchronized(log));
            if (serverUp)
                StartServer();
        }

        public void StartServer()
        {
            server.Start(3150, FreePort(), Path.Combine(Dir, "files"), serverVersion);
        }

        // The server's log: one line per command ("COMMAND player errorCode").
        public string ServerLog { get { return log.ToString(); } }

        // The engine's log (the game's standard error) of every start.
        public readonly StringWriter EngineLog = new StringWriter();

        // A seeded player's first start of the day, to the home menu: today's box on the login bonus
        // calendar, its reward, the chance reminder, the event banner.
        public static readonly string[] ToHome =
        {
            "wait 22", "tap GameUI_BASE/Menus/NW_UI_LOGIN_BONUS/center_box/scrn_login_bonus_screen/tbl_calendar_boxes/NW_UI_LOGIN_BONUS_BOX_13", "wait 2",
            "tap GameUI_BASE/Menus/NW_UI_REWARD_POPUP/btn_ok", "wait 2", "tap GameUI_BASE/Menus/NW_UI_CHANCE_REMINDER/btn_home", "wait 2",
            "tap GameUI_BASE/Menus/NW_UI_EVENT_MENU/Container/go_home/NW_EVENT_BUTTON(Clone)", "wait 2"
        };

        // The device to log in as (stubs/Player --login, one of GameData.json's seeded players; each its own data folder), or null for this device's own player.
        public string Login;

        public string Play(params string[] lines)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Player.dll"), "--server", "127.0.0.1", "--data", Path.Combine(Dir, "device" + Login) })
                start.ArgumentList.Add(arg);
            if (Login != null)
            {
                start.ArgumentList.Add("--login");
                start.ArgumentList.Add(Login);
            }
            using (Process player = Process.Start(start))
            {
                player.ErrorDataReceived += (o, e) => { lock (EngineLog) EngineLog.WriteLine(e.Data); };
                player.BeginErrorReadLine();
                foreach (string line in lines)
                    player.StandardInput.WriteLine(line);
                player.StandardInput.Close();
                string shown = player.StandardOutput.ReadToEnd();
                Assert.True(player.WaitForExit(120000));
                // the untimed wait also takes in the engine log's last lines
                player.WaitForExit();
                return shown;
            }
        }

        public void Dispose()
        {
            server.Stop();
            Console.SetOut(console);
            Directory.Delete(Dir, true);
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
