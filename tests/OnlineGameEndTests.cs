/*
 * Plays online competitions to their end against the web service, the dedicated server and the
 * other client, and checks the menus and the account afterwards. Each test drives the local client
 * with Local, types into the other client with Other and polls with Until. It reads game state
 * through the static Dir members. Texts and Synced are the shared probes: Synced is used after
 * account changes to wait until they are stored.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>C16, S6, C17, C22 and the menus of the game's flow: the end of a competition played on the real server.</summary>
    public class OnlineGameEndTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts its own processes and
        /// Dispose stops them.
        /// </summary>
        readonly OnlineScene scene = new OnlineScene();

        public void Dispose() => scene.Dispose();

        /// <summary>
        /// Only active TMP_Text components are collected, in hierarchy order, so assertions using
        /// Single or an exact array depend on which texts are shown.
        /// </summary>
        static string[] Texts(MenuController menu) => menu.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text).ToArray();

        /// <summary>
        /// True once a sync state exists and ChangesTo finds no difference from the current
        /// account, meaning every local change has been synced.
        /// </summary>
        bool Synced => Dir.acco.lastSyncState != null && Dir.acco.lastSyncState.ChangesTo(Dir.acco) == null;

        [Fact]
        public void FinishedMenu_ShowsThePodium_AndItsContinuePaysThePrizeAndTheBonus_WhichTheOnlineStartMenuAnnounces()
        {
            scene.EnterStarter();
            scene.PlayToTheEnd();
            int coins = Dir.acco.SafeCoins;
            float superSkill = Dir.acco.SuperSkill;
            // The prize follows the local player's rank in the current online top; Value assumes
            // the player is ranked.
            int prize = Dir.ogc.Prize(Dir.hsm.CurrentOnlineTop.GetRank(Dir.acco.PublicId).Value);

            var podium = ((OnlineGameFinishedMenuController)Dir.mm.onlineGameFinishedMenu).podiumTexts.Select(t => t.text).ToArray();
            // The first podium line is the winner's name, then the score with two decimals and "
            // m". For example, 61.5 gives "name, 61.50 m".
            Assert.Equal(Dir.hsm.CurrentOnlineTop.GetBestEntryByRank(0).playerName + ", " + Dir.hsm.CurrentOnlineTop.GetScore(0).Value.ToString("F2") + " m", podium[0]);
            Assert.StartsWith(Dir.hsm.CurrentOnlineTop.GetBestEntryByRank(1).playerName + ", ", podium[1]);
            // Continue on the finished menu pays out: coins rise by exactly the prize, and super
            // skill grows.
            scene.Local("click Continue");

            Assert.Equal(coins + prize, Dir.acco.SafeCoins);
            Assert.True(Dir.acco.SuperSkill > superSkill);
            scene.Until(() => Synced);

            scene.Local("wait 1", "key Escape");
            scene.Until(() => Dir.mm.IsMenuEnabled(Dir.mm.onlineStartMenu));
            scene.Local("wait 2");
            var online = (OnlineStartMenuController)Dir.mm.onlineStartMenu;
            // One tuple checks three things: the coin counter shows the new total, the earnings
            // text reads "+" and the prize (200 gives "+200"), and the earnings animation is
            // running.
            Assert.Equal((Dir.acco.SafeCoins.ToString(), "+" + prize, "OnlineEarningsTextAnimation"),
                (online.GetComponentInChildren<PlayerCoinsCounterField>().text.text, online.earningsText.text, online.earningsText.GetComponent<Animator>().CurrentState));
        }

        [Fact]
        public void Flow_GoesThroughItsMenusToTheOnlineStartMenu_WithTheAchievementsAndTheNewLeaguesNoticeOnce_AndTheStartMenuShowsTheDaysTotalAndStandings_AndTheNextCompetitionStartsClean()
        {
            // The 6-second delay makes the local player enter after the other, so it is last in
            // the players list.
            scene.EnterStarter(localDelay: 6);
            Assert.Equal(Dir.acco.PublicId, Dir.ncs.players.Last());
            NetworkCompetitionState first = Dir.ncs;
            // These values are set before the end so that the abuse notice, the league change and
            // the super skill achievements appear in the menus that follow.
            Dir.acco.ABPoints = 3;
            Dir.acco.RankingLeague = 2;
            Dir.acco.SetSuperSkillBonus(Dir.gm.Now.AddDays(-1), 2000f, true);
            scene.PlayToTheEnd();

            Assert.True(Dir.mm.IsMenuEnabled(Dir.mm.achievementsMenu));
            Assert.StartsWith("Super skill 100: 100 %\nSuper skill 1,000: 100 %\nSuper skill 5,000: ", Texts(Dir.mm.achievementsMenu).Single());
            scene.Local("click Continue");
            Assert.True(Dir.mm.IsMenuEnabled(Dir.mm.onlineGameFinishedMenu));
            // With a threshold of one throw, Continue leads to the rating prompt; choosing Later
            // leads to the tops menu, and the rating is not asked again afterwards.
            Dir.gm.askRatingAfterThrows = 1;
            scene.Local("click Continue");
            Assert.True(Dir.mm.IsMenuEnabled(Dir.mm.askRatingMenu));
            scene.Local("click Later");
            Assert.True(Dir.mm.IsMenuEnabled(Dir.mm.topsMenu));
            Assert.Contains(Dir.acco.PublicName, Texts(Dir.mm.topsMenu));
            scene.Local("key Escape");
            // Menus after Escape open over several frames, so the test waits for them instead of
            // asserting at once.
            scene.Until(() => Dir.mm.IsMenuEnabled(Dir.mm.abuseNotifyMenu));
            scene.Local("click Continue");
            Assert.Equal(3, Dir.acco.NotifiedABPoints);
            scene.Until(() => Dir.mm.IsMenuEnabled(Dir.mm.leagueChangedMenu));
            Assert.Equal("Silver league", Texts(Dir.mm.leagueChangedMenu).Single());
            scene.Local("click Continue", "wait 2");
            Assert.True(Dir.mm.IsMenuEnabled(Dir.mm.onlineStartMenu));
            // The league shown is recorded as informed, so the notice appears only once.
            Assert.Equal(2, Dir.acco.InformedRankingLeague);
            Assert.False(Dir.gm.ShouldAskRating());

            scene.Local("click Cancel", "wait 2");
            var start = (StartMenuController)Dir.mm.startMenu;
            Assert.True(Dir.mm.IsMenuEnabled(start) && start.totalText.gameObject.activeSelf);
            // The start menu's total equals this entry's best score in the league's daily top.
            Assert.Equal((Dir.hsm.LeagueDailyTop.GetBestScore(Dir.hsm.EntryId).Value, "Best total this week!"), (start.totalCounter.TargetValue, start.targetText.text));
            Assert.True(start.totalCounter.TargetValue > 0);
            scene.Local("click LeagueStandings", "wait 1");
            // An exact three-text array means the local player is the only standings row, ranked
            // 1, with the total to two decimals.
            Assert.Equal(new[] { "1", Dir.acco.PublicName, start.totalCounter.TargetValue.ToString("F2") }, Texts(Dir.mm.leagueStandingsMenu));
            scene.Local("key Escape", "wait 1");
            // The other client clicks through its own end menus so that both players can enter a
            // new competition, which must have a new state, two players and no results.
            scene.Other("click Continue", "wait 1", "click Continue", "wait 2");
            scene.EnterStarter();
            Assert.NotSame(first, Dir.ncs);
            Assert.Equal(2, Dir.ncs.players.Count);
            Assert.Empty(Dir.ncs.throwResults);
        }

        [Fact]
        public void ProfileMenu_SavesOnlyAValidName_AndGoesBackToTheSettings()
        {
            // The name "x" is rejected: the profile menu stays open and the public name is
            // unchanged.
            scene.Local("click Settings", "wait 1", "click PlayerProfile", "wait 1", "type nameInputField x", "click Save");
            Assert.True(Dir.mm.IsMenuEnabled(Dir.mm.profileMenu));
            Assert.NotEqual("x", Dir.acco.PublicName);

            scene.Local("type nameInputField Javelin Joe", "click Save");
            Assert.Equal("Javelin Joe", Dir.acco.PublicName);
            Assert.True(Dir.mm.IsMenuEnabled(Dir.mm.settingsMenu));
            scene.Until(() => Synced);
        }

        [Fact]
        public void Chat_ShowsOnBothConsoles_ThenExpires_AndAnEmptyLineSendsNothing_AndAReportedOlderLineIsSentInItsContext()
        {
            scene.EnterStarter();
            scene.PlayToTheEnd();
            // Console messages from the match must expire before the chat checks, so the counts
            // start at zero.
            scene.Until(() => Dir.ncs.consoleMessages.Count == 0, 40);

            // An empty chat input adds no console message.
            scene.Local("click OnChatButtonPressed", "type chatInputField ", "click OnChatInputDone", "wait 1");
            Assert.Empty(Dir.ncs.consoleMessages);
            scene.Local("click OnChatButtonPressed", "type chatInputField well thrown", "click OnChatInputDone");
            scene.Until(() => Texts(Dir.mm.onlineGameFinishedMenu).Contains("well thrown"));
            // "show" makes the other client print its screen, so the line's arrival there is read
            // from its output.
            scene.Other("show");
            scene.Until(() => scene.Printed("chatMessage: well thrown"));

            scene.Until(() => !Texts(Dir.mm.onlineGameFinishedMenu).Contains("well thrown"), 40);

            // A reported line with five newer ones after it is sent in its context.
            for (int i = 1; i <= 6; i++) scene.Local("click OnChatButtonPressed", "type chatInputField line " + i, "click OnChatInputDone");
            scene.Until(() => Dir.ncs.consoleMessages.Count == 6);
            Dir.mm.ShowReportAbuseMenu(Dir.ncs.consoleMessages[0]);
            scene.Local("wait 0.1", "click Report");
            // Reports are kept in the account's data as a list of dictionaries; the first one is
            // the report just made.
            var report = (System.Collections.Generic.Dictionary<string, object>)((System.Collections.IList)Dir.acco.Data["abuseReports"])[0];
            Assert.Equal(Enumerable.Range(1, 5).Select(i => Dir.acco.PublicId + ": line " + i), ((System.Collections.IEnumerable)report["context"]).Cast<string>());
        }

        [Fact]
        public void Share_SavesTheScreenshot_AndHandsItToThePlatformsShare()
        {
            scene.EnterStarter();
            scene.PlayToTheEnd();
            // Standard output and error are redirected so that the log line from the platform
            // share call can be read.
            var log = new StringWriter();
            TextWriter stdout = Console.Out;
            Console.SetOut(log);
            Console.SetError(log);
            try
            {
                scene.Local("click Share", "wait 1");
            }
            finally
            {
                Console.SetOut(stdout);
                // The original error writer was not saved, so a new auto-flushing writer on
                // standard error replaces it.
                Console.SetError(new StreamWriter(Console.OpenStandardError()) { AutoFlush = true });
            }

            // The screenshot is expected under the persistent data path, using the share's file
            // name.
            string path = Application.persistentDataPath + "/" + Dir.share.shareFilename;
            Assert.True(File.Exists(path));
            Assert.Contains("LaunchShare(" + OurTools.Translate("Share_Share Results") + ", Javelin Masters 3 Competition Results, " + path, log.ToString());
        }

        [Fact]
        public void ReportAbuse_ShowsTheMessageInItsContextAndTheMirroredPrompt_AndKeepsTheReportOnTheAccount()
        {
            scene.EnterStarter();
            // The first console message present after entering is the one reported.
            ConsoleMessage message = Dir.ncs.consoleMessages[0];

            Dir.mm.ShowReportAbuseMenu(message);
            scene.Local("wait 0.1");
            // The prompt is mirrored through SyncTMProText, so its target text must equal the
            // translated placeholder.
            Assert.Equal(OurTools.Translate("Input_Tap to enter comment"), Dir.mm.reportAbuseMenu.GetComponentInChildren<SyncTMProText>().targetText.text);
            scene.Local("type commentInputField rude", "click Report");

            Assert.False(Dir.mm.IsMenuEnabled(Dir.mm.reportAbuseMenu));
            var report = (System.Collections.Generic.Dictionary<string, object>)((System.Collections.IList)Dir.acco.Data["abuseReports"])[0];
            // The stored report keeps the sender and text of the reported message together with
            // the typed comment.
            Assert.Equal((message.sender, message.message, "rude"), ((string)report["sender"], (string)report["message"], (string)report["comment"]));
            scene.Until(() => Synced);
        }
    }
}
