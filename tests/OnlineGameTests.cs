/*
 * Checks matching, turn order and scoring in a two-player competition against the real server
 * processes. Each test owns an OnlineScene. Turns are played through PlayTurn or PlayToTheEnd,
 * which wait for the server's results in Dir.ncs.throwResults.
 */
using System;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>S3, C15/S5, C19: a matched competition on the real server over loopback, entered from the menus and played through the HUD.</summary>
    public class OnlineGameTests : IDisposable
    {
        readonly OnlineScene scene = new OnlineScene();

        public void Dispose() => scene.Dispose();

        [Fact]
        public void WaitingPlayers_AreMatchedIntoOneCompetition()
        {
            // Coins are read before entering so that the starter buy-in deduction can be checked.
            int coins = Dir.acco.SafeCoins;
            scene.EnterStarter();

            Assert.Equal(2, Dir.ncs.players.Count);
            Assert.Contains(Dir.acco.PublicId, Dir.ncs.players);
            Assert.Equal(coins - Dir.ogc.StarterGameBuyIn, Dir.acco.SafeCoins);
            scene.Until(() => Dir.mm.IsMenuEnabled(Dir.mm.onlineGameStartsMenu));
            var texts = Dir.mm.onlineGameStartsMenu.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text).ToList();
            Assert.Contains("200 for the winner, 80 for the second.", texts);
            Assert.Equal(2, texts.Count(t => t.StartsWith("Player ")));
        }

        [Fact]
        public void Competition_RunsThreeRoundsToTheFinishedMenu()
        {
            scene.EnterStarter();
            bool replayed = false;
            // Records whether any throw completes while it is the competitor's turn, which shows
            // that the other player's throw is replayed locally.
            Dir.rules.ThrownCallbacks += () => replayed |= Dir.ogc.IsCompetitorsTurn;
            // Each local result must be positive and equal to the score the local rules computed.
            scene.PlayToTheEnd((local, result) => Assert.True(!local || (result > 0f && result == scene.Scored.score)));
            Assert.True(replayed);
            // Two players times three rounds gives six results.
            Assert.Equal(6, Dir.ncs.throwResults.Count);
        }

        [Fact]
        public void ThrowTargets_ABetterOwnThrowProgresses_AWorseOneDoesNot()
        {
            scene.EnterStarter();
            var progress = new System.Collections.Generic.List<bool>();
            // Local runs use 3, 4 and 3 tap pairs. Skip(1) drops the first throw, so the longer
            // second throw must progress a target and the shorter third one must not.
            scene.PlayToTheEnd((local, result) => { if (local) progress.Add(Dir.hsm.TargetsProgressed || Dir.hsm.TargetsImproved); }, localTapPairs: new[] { 3, 4, 3 });

            Assert.Equal(new[] { true, false }, progress.Skip(1));
            // The current online top has one entry for each player.
            Assert.Equal(Dir.ncs.players.Count, Dir.hsm.CurrentOnlineTop.Count);
        }

        [Fact]
        public void Throw_ScoresWhereTheJavelinTipLands_PastTheLine()
        {
            scene.EnterStarter();
            // If the other player moves first, that turn is played so the next turn belongs to the
            // local player.
            if (!scene.LocalsTurn) scene.PlayTurn(3);

            float result = scene.PlayTurn(4);

            Assert.Equal(ThrowPhase.Landed, scene.Scored.phase);
            // The score is the tip's x minus the throw line's x, compared to three decimals.
            Assert.Equal(scene.Scored.tipX - Dir.lev.throwLineX, scene.Scored.score, 3);
            Assert.Equal(scene.Scored.score, result);
        }

        [Fact]
        public void RunningPastTheLine_IsAnOverstep_ScoringZero()
        {
            scene.EnterStarter();
            if (!scene.LocalsTurn) scene.PlayTurn(3);

            // Eight tap pairs without a throw carry the thrower over the line.
            float result = scene.PlayTurn(8, false);

            Assert.Equal(ThrowPhase.Overstepped, scene.Scored.phase);
            Assert.Equal(0f, result);
        }

        [Fact]
        public void DroppedPlayersTurn_IsScoredZero_ForThatPlayer()
        {
            scene.EnterStarter();
            if (!scene.LocalsTurn) scene.PlayTurn(3);
            int turn = Dir.ncs.turnState.turnNum;
            // After the other client is killed, the test waits for the Dropped message and then
            // some more time before the local turn.
            scene.KillOther();
            scene.Until(() => Dir.ncs.consoleMessages.Any(m => m.msgType == ConsoleMessageType.Dropped));
            scene.Local("wait 5.5");

            scene.PlayTurn(4);
            scene.Until(() => Dir.ncs.throwResults.Count > turn + 1, 20);

            // Players alternate, so the turn after the local one belongs to player (turn + 1) % 2;
            // for example, local turn 1 leaves turn 2 to player 0, scored zero.
            Assert.Equal((0f, (turn + 1) % 2), (Dir.ncs.throwResults[turn + 1].result, (int)Dir.ncs.throwResults[turn + 1].playerNum));
        }

        [Fact]
        public void PlayerWhoDoesNothing_TimesOut_ScoringZero()
        {
            scene.EnterStarter();
            string idle = Dir.ncs.TurnActivePlayer;

            // No one gives input, so the first result comes from the turn timing out; the turn
            // then passes to the other player.
            scene.Until(() => Dir.ncs.throwResults.Count > 0, 40);

            Assert.Equal(0f, Dir.ncs.throwResults[0].result);
            scene.Until(() => Dir.ncs.turnState.turnNum == 1);
            Assert.NotEqual(idle, Dir.ncs.TurnActivePlayer);
        }
    }
}
