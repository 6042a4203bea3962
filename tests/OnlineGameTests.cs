using System;
using System.Linq;
using Xunit;
using static Tests.OnlineScene;

namespace Tests
{
    /// <summary>S3, C15/S5, C19: a matched competition on the real server over loopback, entered from the menus and played through the HUD.</summary>
    public class OnlineGameTests : IDisposable
    {
        readonly OnlineScene scene = new OnlineScene();

        public void Dispose() => scene.Dispose();

        /// <summary>The local throw's phase, score and the javelin tip's x when it was scored.</summary>
        (ThrowPhase phase, float score, float tipX) scored;

        /// <summary>Plays the turn: the local player through its HUD, the other through its typed input; waits for the server's result.</summary>
        float PlayTurn(int tapPairs, bool thrown = true)
        {
            int turn = Dir.ncs.turnState.turnNum;
            if (scene.LocalsTurn)
            {
                Dir.rules.FinalScoreCallbacks += () => scored = (Dir.rules.Phase, Dir.rules.FinalScore,
                    Dir.javelin.transform.position.x + Dir.javelin.transform.right.x * Dir.javelin.TipX);
                // The run starts when the swinging javelin points at 45 degrees.
                scene.Until(() => Dir.rules.Phase == ThrowPhase.Starting && Math.Abs(Dir.javelin.LocalAngle - 45f) < 3f);
                scene.Local(Taps(tapPairs, thrown));
            }
            else scene.Other(Taps(tapPairs, thrown));
            scene.Until(() => Dir.ncs.throwResults.Count > turn);
            return Dir.ncs.throwResults[turn].result;
        }

        [Fact]
        public void WaitingPlayers_AreMatchedIntoOneCompetition()
        {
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
            for (int turn = 0; turn < 6; turn++)
            {
                bool local = scene.LocalsTurn;
                if (!local) Dir.rules.ThrownCallbacks += () => replayed = true;
                float result = PlayTurn(local ? 4 : 3);
                if (local) Assert.True(result > 0f && result == scored.score, "turn " + turn);
                if (Dir.mm.IsMenuEnabled(Dir.mm.onlineStandingsMenu)) scene.Local("click Continue");
            }
            Assert.True(replayed);
            scene.Until(() => Dir.mm.IsMenuEnabled(Dir.mm.onlineGameFinishedMenu));
            Assert.Equal(6, Dir.ncs.throwResults.Count);
        }

        [Fact]
        public void Throw_ScoresWhereTheJavelinTipLands_PastTheLine()
        {
            scene.EnterStarter();
            if (!scene.LocalsTurn) PlayTurn(3);

            float result = PlayTurn(4);

            Assert.Equal(ThrowPhase.Landed, scored.phase);
            Assert.Equal(scored.tipX - Dir.lev.throwLineX, scored.score, 3);
            Assert.Equal(scored.score, result);
        }

        [Fact]
        public void RunningPastTheLine_IsAnOverstep_ScoringZero()
        {
            scene.EnterStarter();
            if (!scene.LocalsTurn) PlayTurn(3);

            float result = PlayTurn(8, false);

            Assert.Equal(ThrowPhase.Overstepped, scored.phase);
            Assert.Equal(0f, result);
        }

        [Fact]
        public void PlayerWhoDoesNothing_TimesOut_ScoringZero()
        {
            scene.EnterStarter();
            string idle = Dir.ncs.TurnActivePlayer;

            scene.Until(() => Dir.ncs.throwResults.Count > 0, 40);

            Assert.Equal(0f, Dir.ncs.throwResults[0].result);
            scene.Until(() => Dir.ncs.turnState.turnNum == 1);
            Assert.NotEqual(idle, Dir.ncs.TurnActivePlayer);
        }
    }
}
