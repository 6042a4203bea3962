using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using static Tests.WebServiceScene;

namespace Tests
{
    /// <summary>
    /// An online game as the README starts it: the web service, the dedicated server and one client
    /// as host processes, and the local client's scene built in this process, typed into as the host does.
    /// </summary>
    public class OnlineScene : IDisposable
    {
        public readonly WebServiceScene Web = new WebServiceScene();
        readonly string data = Path.Combine(Path.GetTempPath(), "javelin-online-" + Guid.NewGuid().ToString("N"));
        readonly Process other;
        Process server;
        readonly string serverArguments;
        public readonly StringBuilder Output = new StringBuilder();

        /// <param name="otherAccount">whether the local player plays with the other's account</param>
        public OnlineScene(bool otherAccount = false)
        {
            string settings = $"--webservice {Web.EndPoint} --appkey {AppKey}";
            serverArguments = $"server -netaddress 127.0.0.1 -netport {FreePort()} -minpoolsize 2 -goodpoolsize 2 -minmatchsize 2 {settings} --data \"{data}/server\"";
            server = Start(serverArguments);
            other = Start($"client {settings} --data \"{data}/other\"");
            for (int tries = 0; !Printed("[StartMenuController]"); tries++)
            {
                if (tries == 60) throw new TimeoutException("the programs printed: " + Output);
                Other("show");
                Thread.Sleep(500);
            }
            if (otherAccount)
            {
                Directory.CreateDirectory(Path.Combine(data, "local"));
                for (int tries = 0; !File.Exists(Path.Combine(data, "other", "player.json")) && tries < 60; tries++) Thread.Sleep(500);
                File.Copy(Path.Combine(data, "other", "player.json"), Path.Combine(data, "local", "player.json"));
            }

            NewPlayerProcess();
            Application.persistentDataPath = Path.Combine(data, "local");
            PlayerPrefs.Reload();
            Resources.Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");
            Host.Scenes.BuildClient(new Host.Settings { WebService = Web.EndPoint, AppKey = AppKey });
            Until(() => Dir.mm.IsMenuEnabled(Dir.mm.startMenu) && Dir.acco.ActiveSession != null);
            // Players going online find the server once its info is published.
            var servers = new ElriNex.WebObjectFilter { objectTypes = new System.Collections.Generic.List<string> { ElriNex.ServerWebObject.ObjectType } };
            Until(() => Run(Web.Objects.FetchObjects(servers, Dir.acco.ActiveSession)).Objects.Count > 0);
        }

        /// <summary>The dedicated server killed, and started again on its port.</summary>
        public void KillServer() => server.Kill();

        /// <summary>The other client's process killed, as a player drops.</summary>
        public void KillOther() => other.Kill();

        public void RestartServer() => server = Start(serverArguments);

        public bool Printed(string text)
        {
            lock (Output) return Output.ToString().Contains(text);
        }

        Process Start(string arguments)
        {
            string host = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Host.exe");
            var p = Process.Start(new ProcessStartInfo("mono", $"\"{host}\" {arguments}")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            });
            p.OutputDataReceived += (s, e) => { lock (Output) Output.AppendLine(e.Data); };
            p.ErrorDataReceived += (s, e) => { lock (Output) Output.AppendLine(e.Data); };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            return p;
        }

        /// <summary>Types the lines into the other client.</summary>
        public void Other(params string[] lines)
        {
            foreach (string line in lines) other.StandardInput.WriteLine(line);
            other.StandardInput.Flush();
        }

        /// <summary>Types the lines into the local client, running the frames each one waits for.</summary>
        public void Local(params string[] lines)
        {
            foreach (string line in lines)
            {
                double wait = Host.Program.Run(line), end = Time.unscaledTime + wait;
                Until(() => Time.unscaledTime >= end);
            }
        }

        /// <summary>Runs the frames in real time until done.</summary>
        public void Until(Func<bool> done, double seconds = 30)
        {
            var clock = Stopwatch.StartNew();
            double last = 0;
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds > seconds) throw new TimeoutException($"local: {Dir.ogc.CurrentState}, menus {string.Join(", ", Dir.mm.ActiveMenus ?? new System.Collections.Generic.List<MenuController>())}; the programs printed: " + Output);
                Thread.Sleep(10);
                double now = clock.Elapsed.TotalSeconds;
                EngineLoop.Step((float)Math.Min(now - last, 0.1));
                last = now;
            }
        }

        /// <summary>Both players enter the starter competition from the start menu (or the online start menu), the local one after a delay, and are matched.</summary>
        public void EnterStarter(bool fromOnlineStart = false, double localDelay = 0)
        {
            // The other player's new account is made while its start menu shows.
            string[] enter = (fromOnlineStart ? new string[0] : new[] { "wait 3", "click GoOnline", "wait 2" }).Concat(new[] { "click StarterGame", "wait 1", "click Enter" }).ToArray();
            Other(enter);
            Local("wait " + localDelay);
            Local(enter);
            Until(() => Dir.ncs != null && Dir.ogc.CurrentState == OnlineGameState.Playing, 60);
        }

        /// <summary>The step taps of a run (pairs of right and left), then the throw button pressed and released.</summary>
        public static string[] Taps(int tapPairs, bool thrown = true) =>
            Enumerable.Repeat(new[] { "click rightStepButton", "wait 0.3", "click leftStepButton", "wait 0.3" }, tapPairs).SelectMany(l => l)
                .Concat(thrown ? new[] { "press throwButton", "wait 0.3", "release throwButton" } : new string[0]).ToArray();

        /// <summary>The local throw's phase, score and the javelin tip's x when it was scored.</summary>
        public (ThrowPhase phase, float score, float tipX) Scored;

        /// <summary>Plays the turn: the local player through its HUD, the other through its typed input; waits for the server's result.</summary>
        public float PlayTurn(int tapPairs, bool thrown = true)
        {
            int turn = Dir.ncs.turnState.turnNum;
            if (LocalsTurn)
            {
                Dir.rules.FinalScoreCallbacks += () => Scored = (Dir.rules.Phase, Dir.rules.FinalScore,
                    Dir.javelin.transform.position.x + Dir.javelin.transform.right.x * Dir.javelin.TipX);
                // The run starts when the swinging javelin points at 45 degrees.
                Until(() => Dir.rules.Phase == ThrowPhase.Starting && Math.Abs(Dir.javelin.LocalAngle - 45f) < 3f);
                Local(Taps(tapPairs, thrown));
            }
            else Other(Taps(tapPairs, thrown));
            Until(() => Dir.ncs.throwResults.Count > turn);
            return Dir.ncs.throwResults[turn].result;
        }

        /// <summary>
        /// Plays the three rounds (by default the local player's runs, 4 tap pairs, are longer; or the pairs of each local run) to the
        /// finished menu, or the achievements menu before it; each turn played is told whose it was and its result.
        /// </summary>
        public void PlayToTheEnd(Action<bool, float> turnPlayed = null, int[] localTapPairs = null, int otherTapPairs = 3)
        {
            for (int localRuns = 0; Dir.ncs.throwResults.Count < Dir.ncs.players.Count * 3;)
            {
                bool local = LocalsTurn;
                float result = PlayTurn(local ? localTapPairs?[localRuns++] ?? 4 : otherTapPairs);
                turnPlayed?.Invoke(local, result);
                if (Dir.mm.IsMenuEnabled(Dir.mm.onlineStandingsMenu)) Local("click Continue");
            }
            Until(() => Dir.mm.IsMenuEnabled(Dir.mm.onlineGameFinishedMenu) || Dir.mm.IsMenuEnabled(Dir.mm.achievementsMenu));
        }

        public bool LocalsTurn => Dir.ncs.TurnActivePlayer == Dir.acco.PublicId;

        public void Dispose()
        {
            foreach (var p in new[] { other, server }.Where(p => p != null))
            {
                if (!p.HasExited) p.Kill();
                p.WaitForExit();
            }
            UnityEngine.Networking.NetworkManager.singleton?.client?.Shutdown();
            Web.Dispose();
            if (Directory.Exists(data)) Directory.Delete(data, true);
        }
    }
}
