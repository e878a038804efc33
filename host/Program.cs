/*
 * Parses the command line, points the engine's persistent data and PlayerPrefs at a data
 * directory, and starts a local lobby server process unless `--server` names one. It then loads
 * the first scene and drives the engine loop for a number of frames at real-time pace. `Start`
 * must follow the setting of `Lobby`, because the ad reward callback URL is built from it at that
 * moment. `Main` saves PlayerPrefs and stops the server it started in a `finally` block, so both
 * happen even when a frame throws.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Program
    {
        public const string FirstScene = "Splash";
        const string Usage = "usage: Host [frames] [--server 127.0.0.1:PORT] [--data DIR] [--play]";

        /// <summary>The lobby proxy's address (host:port) that the scenes' ClientSession asks.</summary>
        public static string Lobby { get; set; }

        /// <summary>Whether the player presses the war lobby's casual PLAY button once the main menu is loaded.</summary>
        public static bool Play { get; set; }

        public static int Main(string[] args)
        {
            // Used when no numeric argument is given; a later number overrides an earlier one.
            int frames = 600;
            string data = "host-data";
            // Any argument that is not a known flag must parse as an integer, or the usage is
            // printed and 2 is returned. A flag given as the last argument without its value also
            // ends there: for "--server" alone, the first test fails and
            // `int.TryParse("--server")` fails.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--server" && i + 1 < args.Length) Lobby = args[++i];
                else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else if (args[i] == "--play") Play = true;
                else if (!int.TryParse(args[i], out frames))
                {
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
            }
            // An absolute path keeps the PlayerPrefs file and the server's data folder under the
            // same directory, whatever the working directory is.
            data = Path.GetFullPath(data);
            Application.persistentDataPath = data;
            PlayerPrefs.Load(Path.Combine(data, "PlayerPrefs.txt"));
            // `StartServer` sets `Lobby` from the server's own output. With `--server`, `Lobby` is
            // already set and no process is started.
            Process server = Lobby == null ? StartServer(Path.Combine(data, "server")) : null;
            try
            {
                Start();
                Run(frames, null);
            }
            finally
            {
                PlayerPrefs.Save();
                if (server != null) StopServer(server);
            }
            return 0;
        }

        public static void Start()
        {
            EngineLoop.Reset();
            UnityEngine.Advertisements.Advertisement.rewardCallback = "http://" + Lobby + "/" + LanesServer.GameServer.AdReward;
            Scenes.RegisterAll();
            SceneManager.LoadScene(FirstScene);
        }

        /// <summary>
        /// Runs frames at the pace of real time, so the game's timeouts measure the same time as the network does
        /// (after a stall it catches up at most Time.maximumDeltaTime, as Unity does), until the frame limit, the game
        /// quits or until() holds; then the game is told it quits.
        /// </summary>
        public static int Run(int frames, Func<bool> until)
        {
            Stopwatch clock = Stopwatch.StartNew();
            double due = 0;
            int frame = 0;
            while (frame < frames && !EngineLoop.QuitRequested && (until == null || !until()))
            {
                EngineLoop.RunFrame();
                frame++;
                // `due` is the clock time, in ms, at which the next frame may start. With a step
                // of 0.02 s, it moves 20 ms per frame. After a stall, it is pulled up to `elapsed
                // - maximumDeltaTime`, so the missed time is run off without sleeping only up to
                // that limit.
                due = Math.Max(due + Time.Step * 1000, clock.ElapsedMilliseconds - Time.maximumDeltaTime * 1000);
                // A result of zero or less means the loop is on time or behind, so it does not
                // sleep.
                int ahead = (int)(due - clock.ElapsedMilliseconds);
                if (ahead > 0) Thread.Sleep(ahead);
            }
            // Sent whichever of the loop's conditions ended it.
            EngineLoop.BroadcastToAll("OnApplicationQuit", null);
            return frame;
        }

        static Process StartServer(string data)
        {
            // Standard input is redirected so that `StopServer` can close it. Standard output is
            // redirected so that the lobby address can be read from it.
            ProcessStartInfo info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Server.dll"));
            info.ArgumentList.Add("--data");
            info.ArgumentList.Add(data);
            Process server = Process.Start(info);
            string line;
            while ((line = server.StandardOutput.ReadLine()) != null && !line.StartsWith("LOBBY "))
            {
                Console.WriteLine(line);
            }
            // Output ended before any "LOBBY " line.
            if (line == null) throw new InvalidOperationException("the server stand-in did not start");
            Lobby = line.Substring("LOBBY ".Length);
            // Keeps draining the server's output so it cannot block on a full pipe. As a
            // background thread, it does not keep the host alive.
            new Thread(() =>
            {
                string more;
                while ((more = server.StandardOutput.ReadLine()) != null) Console.WriteLine(more);
            }) { IsBackground = true }.Start();
            return server;
        }

        static void StopServer(Process server)
        {
            // Closing stdin is how the server is asked to stop. If it has not exited within 5
            // seconds, it is killed.
            server.StandardInput.Close();
            if (!server.WaitForExit(5000)) server.Kill();
        }
    }
}
