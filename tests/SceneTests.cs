/*
 * Builds side scenes in this process with only a web service, and drives them with the imported
 * Type. It also runs throw scenes on the full OnlineScene. WaitingThrow hooks the scored moment to
 * capture the thrower's x, its particles and the Next target's text, which the tests check after
 * the throw.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.WebServiceScene;

namespace Tests
{
    /// <summary>C23-C25: the splash, effects test and account manager test scenes, as the host builds them.</summary>
    public class SideSceneTests : IDisposable
    {
        readonly WebServiceScene web = new WebServiceScene();

        public void Dispose() => web.Dispose();

        [Fact]
        public void Splash_StopsTime_AndAClickSavesAScreenshot()
        {
            NewPlayerProcess();
            // The persistent data path points at the web service's data folder, so the screenshot
            // is expected to land there.
            Application.persistentDataPath = Directory.CreateDirectory(web.Data).FullName;
            Host.Scenes.BuildSplash();
            Type("wait 1");
            // The splash sets the time scale to zero, and a screenshot exists only after the
            // click.
            Assert.Equal(0f, Time.timeScale);
            Assert.False(File.Exists(Path.Combine(web.Data, "screenshot.png")));

            Type("click");
            Assert.True(File.Exists(Path.Combine(web.Data, "screenshot.png")));
        }

        [Fact]
        public void Effects_ToggleCyclesBloomVignettingAndNone()
        {
            NewPlayerProcess();
            Host.Scenes.BuildEffects();
            var bloom = Camera.main.GetComponent<FastBloom>();
            var vignetting = Camera.main.GetComponent<Vignetting>();

            // Each click moves one step through bloom, vignetting and none; intensities are
            // checked after a wait, not at the click.
            Type("click ToggleEffect", "wait 0.5");
            Assert.True(bloom.enabled && !vignetting.enabled);
            Assert.InRange(bloom.intensity, 0.1f, 0.45f);
            Type("click ToggleEffect", "wait 0.6");
            Assert.True(!bloom.enabled && vignetting.enabled);
            Assert.InRange(vignetting.intensity, 0.5f, 4.9f);
            Type("click ToggleEffect");
            Assert.False(bloom.enabled || vignetting.enabled);
        }

        [Fact]
        public void AccountManagerTest_CopiesAndDestroysThePrefab_WithoutAnError()
        {
            NewPlayerProcess();
            Application.persistentDataPath = web.Data;
            var errors = new StringWriter();
            TextWriter stderr = Console.Error;
            // Standard error is captured while the scene is built and runs for a second; it must
            // stay empty.
            Console.SetError(errors);
            try
            {
                Host.Scenes.BuildAccountTest(new Host.Settings { WebService = web.EndPoint, AppKey = AppKey });
                Type("wait 1");
            }
            finally
            {
                Console.SetError(stderr);
            }
            Assert.Equal("", errors.ToString());
            // After the prefab is copied and destroyed, exactly one account manager remains.
            Assert.Single(UnityEngine.Object.FindObjectsOfType<OurAccountManager>());
        }
    }

    /// <summary>C20 and C21: the grandstand and the small scene parts during throws, on the real server.</summary>
    public class SceneAtThrowTests : IDisposable
    {
        readonly OnlineScene scene = new OnlineScene();

        public void Dispose() => scene.Dispose();

        /// <summary>The thrower's x, its super-skill particles and the Next target's text when the last waiting throw was scored.</summary>
        (float x, ParticleSystem.Particle[] particles, string nextText) atScore;

        /// <summary>The local player's next throw, thrown while waiting alone for a match; gives its score.</summary>
        float WaitingThrow(int tapPairs)
        {
            // Scores are zero or more, so -1 marks that no throw has been scored yet for the wait
            // below.
            float score = -1;
            Dir.rules.FinalScoreCallbacks += () =>
            {
                score = Dir.rules.FinalScore;
                var particles = new ParticleSystem.Particle[100];
                // GetParticles fills at most the 100-slot buffer and returns how many it copied;
                // only those are kept.
                int count = Dir.thrower.GetComponentInChildren<SuperSkillParticleController>().GetComponent<ParticleSystem>().GetParticles(particles);
                atScore = (Dir.thrower.transform.position.x, particles.Take(count).ToArray(), Dir.hsm.throwTargets[0].TranslatedText);
            };
            scene.Until(() => Dir.rules.Phase == ThrowPhase.Starting && Math.Abs(Dir.javelin.LocalAngle - 45f) < 3f);
            scene.Local(OnlineScene.Taps(tapPairs));
            scene.Until(() => score >= 0);
            return score;
        }

        [Fact]
        public void Grandstand_TheStadiumCrowdFollowsAThrowsResult_WithItsCrowdSound()
        {
            scene.Local("wait 3", "click GoOnline", "wait 2", "click StarterGame", "wait 1", "click Enter");
            var stand = Dir.lev.GetComponentInChildren<GrandStandController>();
            Assert.Equal("stadium", Dir.lev.levelId);
            // Before any throw the crowd size ranges from the minimum to one below the minimum
            // plus the largest change per round.
            Assert.InRange(stand.spectators.Count, stand.minSpectators, stand.minSpectators + stand.maxCrowdChangePerRound - 1);
            Assert.Contains(stand.activeBgAudio.clip, stand.smallCrowdBackgrounds);
            Assert.True(stand.activeBgAudio.isPlaying);

            int before = stand.spectators.Count, throws = Dir.gm.Throws;
            float score = WaitingThrow(4);
            scene.Until(() => Dir.gm.Throws > throws);
            // A throw over 70 may only grow the crowd, by up to the per-round change; a weaker
            // throw may only shrink it, by up to a third of that change, using integer division
            // (10 gives 3).
            if (score > 70) Assert.InRange(stand.spectators.Count, before, before + stand.maxCrowdChangePerRound);
            else Assert.InRange(stand.spectators.Count, before - stand.maxCrowdChangePerRound / 3, before);
        }

        [Fact]
        public void SceneParts_TheHintMoves_TheHUDItemFadesAtTheRun_AndAfterACompetitionPassingAnotherPlayerProgressesATarget_WithTheParticlesAtTheThrower()
        {
            JavelinEquipment drink = Dir.gm.GetEquipment("energy_drink");
            Dir.acco.AddOwnedEquipment(drink);
            Dir.acco.EnableNonConsumable(drink);
            var hand = UnityEngine.Object.FindObjectOfType<ThrowHandController>();
            // The hint hand rests one screen height below the throw button, with the released
            // sprite.
            scene.Until(() => hand.transform.position == Dir.hud.throwButton.transform.position - new Vector3(0, Screen.height, 0));
            Assert.Same(hand.releasedHandSprite, hand.handVisu.sprite);

            scene.EnterStarter(localDelay: 6);
            scene.Until(() => scene.LocalsTurn && Dir.rules.Phase == ThrowPhase.Starting);
            var item = Dir.hud.consumableItems.GetComponentInChildren<HUDConsumableItemController>();
            Assert.Same(drink, item.Equipment);
            Assert.Equal(1f, item.equipmentVisu.color.a);
            // During each local run the consumable item is fully faded; six tap pairs make the
            // local runs longer than the other player's four.
            scene.PlayToTheEnd((local, result) => { if (local) Assert.Equal(0f, Dir.hud.consumableItems.GetComponentInChildren<HUDConsumableItemController>().equipmentVisu.color.a); }, localTapPairs: new[] { 6, 6, 6 }, otherTapPairs: 4);

            // Escape is pressed up to ten times, until the online start menu shows.
            for (int tries = 0; !Dir.mm.IsMenuEnabled(Dir.mm.onlineStartMenu) && tries < 10; tries++) scene.Local("key Escape", "wait 1");
            scene.Local("click StarterGame", "wait 1", "click Enter");
            // The Next target is captured before throwing, because passing it changes the targets.
            ThrowTarget next = Dir.hsm.throwTargets.Single(t => t.targetType == ThrowTarget.TargetType.Next);
            float score = WaitingThrow(4);
            // Up to three more waiting throws are made until one beats the target; a result menu
            // in between is dismissed first.
            for (int tries = 0; score <= next.Entry.score && tries < 3; tries++)
            {
                scene.Local("wait 1");
                if (Dir.mm.IsMenuEnabled(Dir.mm.throwResultMenu)) scene.Local("click Continue", "wait 1");
                score = WaitingThrow(4);
            }
            Assert.NotEqual(Dir.acco.PublicId, next.Entry.playerId);
            Assert.True(score > next.Entry.score && Dir.hsm.TargetsProgressed, $"{score} {next.Entry.score}");
            Assert.StartsWith("You passed " + next.Entry.playerName, atScore.nextText);
            // At scoring time the thrower is past x 20, and every super-skill particle lies within
            // 6 units of it.
            Assert.True(atScore.x > 20 && atScore.particles.Length > 0, $"{atScore.x} {atScore.particles.Length}");
            Assert.All(atScore.particles, p => Assert.InRange(p.position.x, atScore.x - 6, atScore.x + 6));
            scene.Until(() => Dir.mm.IsMenuEnabled(Dir.mm.throwResultMenu));
            Assert.Equal("You passed " + next.Entry.playerName + "! Now 1.", ((ThrowResultMenuController)Dir.mm.throwResultMenu).targetText.text);
        }
    }
}
