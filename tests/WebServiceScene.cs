using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ElriNex;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A fresh engine with the web-service stand-in on loopback and a scene holding the ElriNex APIs.</summary>
    public class WebServiceScene : IDisposable
    {
        public const string AppKey = "test-app-key";
        public readonly WebService.WebService Service;
        public readonly WebAccounts Accounts;
        public readonly WebObjects Objects;
        public readonly WebScores Scores;
        public readonly string EndPoint;

        /// <summary>A persistent data folder for a client of this test, deleted with the scene.</summary>
        public readonly string Data = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "javelin-test-" + Guid.NewGuid().ToString("N"));

        public WebServiceScene()
        {
            EngineLoop.Reset();
            int port = FreePort();
            EndPoint = "http://127.0.0.1:" + port + "/";
            Service = new WebService.WebService(port, AppKey);
            Service.Start();
            var go = new GameObject("Api");
            Accounts = Configure(go.AddComponent<WebAccounts>());
            Objects = Configure(go.AddComponent<WebObjects>());
            Scores = Configure(go.AddComponent<WebScores>());
        }

        /// <summary>As a new player process starts: the game's statics as its type initializers leave them, and a new engine.</summary>
        public static void NewPlayerProcess()
        {
            foreach (Type t in typeof(GameManager).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsLiteral && !f.IsInitOnly))
                    f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                t.TypeInitializer?.Invoke(null, null);
            }
            EngineLoop.Reset();
        }

        /// <summary>The client scene started on the data folder as a new process would, run to its start menu (and its session).</summary>
        public void StartClient(bool session = true)
        {
            NewPlayerProcess();
            Application.persistentDataPath = Data;
            PlayerPrefs.Reload();
            Resources.Folder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");
            Host.Scenes.BuildClient(new Host.Settings { WebService = EndPoint, AppKey = AppKey });
            Until(() => Dir.mm.IsMenuEnabled(Dir.mm.startMenu) && (!session || Dir.acco.ActiveSession != null));
        }

        /// <summary>Types the lines into the client as the host does, running the frames each one waits for.</summary>
        public static void Type(params string[] lines)
        {
            foreach (string line in lines)
            {
                double end = Time.unscaledTime + Host.Program.Run(line);
                Until(() => Time.unscaledTime >= end);
            }
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        T Configure<T>(T api) where T : WebApi
        {
            api.serverEndPoint = EndPoint;
            api.appKey = AppKey;
            api.appId = "javelin";
            api.appVersion = "1.0.0";
            return api;
        }

        /// <summary>Steps frames until the request has an answer.</summary>
        public static T Run<T>(T request) where T : WebApiRequest
        {
            Until(() => request.Result != WebApiRequest.RequestResult.Undetermined);
            return request;
        }

        public static void Until(Func<bool> done, double seconds = 20)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds > seconds) throw new TimeoutException();
                EngineLoop.Step(0.02f);
                Thread.Sleep(1);
            }
        }

        public void Dispose()
        {
            Service.Stop();
            if (System.IO.Directory.Exists(Data)) System.IO.Directory.Delete(Data, true);
        }
    }
}
