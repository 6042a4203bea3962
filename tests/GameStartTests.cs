/*
 * Starts the game's programs and checks how they come up: the client in-process up to its start
 * menu, and the server as a separate mono process of Host.exe, given the scene's web-service
 * endpoint, app key and data path. The server tests run against the real executable, so both wait
 * with limits and kill the process if it is still running. The listening test gathers the server's
 * output as it runs, so that a timeout can report what the server printed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ElriNex;
using UnityEngine;
using Xunit;
using static Tests.WebServiceScene;

namespace Tests
{
    /// <summary>The programs' starts: the client scene to its start menu, the server scene listening and published.</summary>
    public class GameStartTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own web service, released in Dispose.
        /// </summary>
        readonly WebServiceScene web = new WebServiceScene();

        public void Dispose() => web.Dispose();

        [Fact]
        public void Client_StartsToTheStartMenu_WithItsTexts()
        {
            web.StartClient();

            // The start menu must be active, with its welcome, target, level and shop texts
            // filled.
            var menu = (StartMenuController)Dir.mm.startMenu;
            Assert.True(menu.welcomeText.gameObject.activeInHierarchy);
            Assert.Equal("Pick a stadium and start throwing", menu.targetText.text);
            Assert.Equal(new[] { "Stadium", "Beach" }, menu.levelItems.Select(i => i.nameText.text));
            Assert.Equal("Shop: new items available!", menu.shopButtonText.text);
            // After starting, the client already holds an account id from the web service.
            Assert.False(string.IsNullOrEmpty(Dir.acco.PublicId));
        }

        [Fact]
        public void Server_WithoutNetAddress_Quits()
        {
            string host = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Host.exe");
            // The arguments leave out -netaddress, which the server needs before it can listen.
            var server = Process.Start(new ProcessStartInfo("mono", $"\"{host}\" server --webservice {web.EndPoint} --appkey {AppKey} --data \"{web.Data}\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            });
            bool exited = server.WaitForExit(30000);
            // Kills a server that hangs so it does not outlive the test, then fails on exited.
            if (!exited) server.Kill();
            Assert.True(exited);
            Assert.Contains("netaddress parameter not given", server.StandardError.ReadToEnd());
        }

        [Fact]
        public void Server_ListensAndPublishesItsInfo()
        {
            // Gets a free port so the server can bind it without clashing with others.
            int port = FreePort();
            string host = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Host.exe");
            var server = Process.Start(new ProcessStartInfo("mono", $"\"{host}\" server -netaddress 127.0.0.1 -netport {port} --webservice {web.EndPoint} --appkey {AppKey} --data \"{web.Data}\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            });
            var output = new System.Text.StringBuilder();
            // Output and error lines arrive on separate threads, so the shared StringBuilder is
            // locked for every append.
            server.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            server.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            try
            {
                // A separate account gives this test a session for querying the published objects.
                Session session = Run(web.Accounts.CreateAccount(new WebAccountCore { PublicName = "Client" }, SecretKeyCredential.Randomized)).Session;
                var filter = new WebObjectFilter { objectTypes = new List<string> { ServerWebObject.ObjectType } };
                ServerWebObject info = null;
                // Polls for up to 60 until the server has published its info object.
                Until(() =>
                {
                    List<WebObject> found = Run(web.Objects.FetchObjects(filter, session)).Objects;
                    info = found.Count > 0 ? new ServerWebObject(found[0]) : null;
                    return info != null;
                }, 60);

                // The published info must carry the given address and port, version 3.0.0, and a
                // server accepting connections.
                Assert.Equal(("127.0.0.1", port, "3.0.0", true), (info.NetAddress, info.Port, info.GameVersion, info.AcceptingConnections));
                Assert.Equal(0, info.ActiveConnections);
                using (var tcp = new System.Net.Sockets.TcpClient())
                {
                    // A plain TCP connect checks that the server is really listening on that port.
                    tcp.Connect("127.0.0.1", port);
                    Assert.True(tcp.Connected);
                }
            }
            catch (TimeoutException)
            {
                // Rethrows with everything the server printed, so a server that failed to start
                // can be diagnosed.
                throw new TimeoutException("server printed: " + output);
            }
            finally
            {
                // Kills the server if it is still running and waits until it exits.
                if (!server.HasExited) server.Kill();
                server.WaitForExit();
            }
        }
    }
}
