/*
 * xUnit tests that start the game client against a local web service scene and walk its menus from
 * the start menu. Each test calls web.StartClient, then drives the client with step strings passed
 * to Type, such as "click Continue", "wait 1" or "key Escape", and waits on conditions with Until.
 * Service-side state is prepared through web.Service and web.Accounts before the client starts.
 * The asserts read menus through Dir.mm, account values through Dir.acco, and the texts of menus'
 * TMP_Text children.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElriNex;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static Tests.WebServiceScene;

namespace Tests
{
    /// <summary>C2-C10: the start menu's notices, settings, language, game info, shop, equipment, incentive offer, super skill and player info, from the client's start.</summary>
    public class ClientMenuTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of this class for each test and calls Dispose when the test
        /// ends, so every test gets its own scene and disposes it.
        /// </summary>
        readonly WebServiceScene web = new WebServiceScene();

        public void Dispose() => web.Dispose();

        static bool Open(MenuController menu) => Dir.mm.IsMenuEnabled(menu);

        /// <summary>
        /// Gives texts in the order GetComponentsInChildren returns them; the asserts compare whole
        /// arrays, so an extra, missing or reordered text in a menu fails them.
        /// </summary>
        static string[] Texts(MenuController menu) => menu.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text).ToArray();

        /// <summary>The player info menu opened over the open menu, which it keeps, and left back to it.</summary>
        static void ThroughThePlayerInfoMenu()
        {
            // Callers check a list before and after this trip and expect the same rows afterwards,
            // such as 11 language rows or 3 super skill rows.
            Dir.mm.ShowPlayerInfoMenu(Dir.acco.PublicId);
            Type("wait 1", "click Continue", "wait 1");
        }

        [Fact]
        public void UpdateNotice_OpensForAnObsoleteClient_OnceAndIsLeft()
        {
            // Requests whose ver parses below 3.1 are answered with error 100, so this test needs
            // a client version older than 3.1 for the update notice to open.
            web.Service.OldestClientVersion = new Version(3, 1);
            web.StartClient(session: false);
            Until(() => Open(Dir.mm.updateGameMenu));

            Type("click Continue", "wait 2");
            Assert.True(Open(Dir.mm.startMenu));
            Assert.False(Open(Dir.mm.updateGameMenu));
            Assert.Null(Dir.acco.ActiveSession);
        }

        [Fact]
        public void Settings_EachButtonOpensItsMenuAndComesBack_AndTheSliderSetsTheMusicVolume()
        {
            web.StartClient();
            Type("click Settings", "wait 1");
            // Each pair is a settings button name and the prefab of the menu it opens; only the
            // types are compared, not the objects.
            foreach (var (button, menu) in new (string, MenuController)[] { ("ControlsMenu", Dir.mm.adjustControlsMenuPrefab), ("LanguageMenu", Dir.mm.languageMenuPrefab), ("GameInfo", Dir.mm.gameInfoMenuPrefab), ("PlayerProfile", Dir.mm.profileMenuPrefab) })
            {
                Type("click " + button, "wait 1");
                Assert.Equal(menu.GetType(), Dir.mm.ActiveMenus.Single().GetType());
                Type("key Escape", "wait 1");
                Assert.True(Open(Dir.mm.settingsMenu), button);
            }

            // The first ToggleSounds mutes through AudioListener.volume; the second must bring it
            // back to 1, or the tuple below fails.
            Type("click ToggleSounds");
            Assert.Equal(0f, AudioListener.volume);
            Type("click ToggleSounds", "click EnableMusicAdjustment", "type musicVolumeSlider 0.25");
            Assert.Equal((1f, 0.25f, 0.25f), (AudioListener.volume, Dir.music.MusicVolume, Dir.music.backgroundMusic.volume));
            Type("click Continue", "wait 1");
            Assert.True(Open(Dir.mm.startMenu));
        }

        [Fact]
        public void Language_RowsShowTheirFlags_AndSuomiTurnsTheStartMenuFinnish()
        {
            web.StartClient();
            Type("click Settings", "wait 1", "click LanguageMenu", "wait 1");
            // Only rows active in the hierarchy count; the list must show 11 languages, each with
            // a flag sprite.
            LanguageSelector[] selectors = Dir.mm.languageMenu.GetComponentsInChildren<LanguageSelector>().Where(s => s.gameObject.activeInHierarchy).ToArray();
            Assert.Equal(11, selectors.Length);
            Assert.All(selectors, s => Assert.NotNull(s.flag.sprite));
            ThroughThePlayerInfoMenu();
            Assert.Equal(11, Dir.mm.languageMenu.GetComponentsInChildren<LanguageSelector>().Count(s => s.gameObject.activeInHierarchy));

            // The chosen row is expected to be Finnish: it stores fi as the Language pref, goes
            // back to settings and shows the fi flag there.
            Type("click ButtonPressed 2", "wait 1");
            Assert.True(Open(Dir.mm.settingsMenu));
            Assert.Equal("fi", PlayerPrefs.GetString("Language"));
            Assert.Equal("CountryFlag-fi", ((SettingsMenuController)Dir.mm.settingsMenu).languageFlag.sprite.name);
            Type("click Continue", "wait 2");
            var start = (StartMenuController)Dir.mm.startMenu;
            Assert.Equal(("Valitse stadion ja aloita heittäminen", "Stadion", "Kauppa"), (start.targetText.text, start.levelItems[0].nameText.text, start.shopButtonText.text));
        }

        [Fact]
        public void GameInfo_ShowsTheVersionAndItsTexts()
        {
            web.StartClient();
            Type("click Settings", "wait 1", "click GameInfo", "wait 1");
            // The version from Dir.gm.GameVersion comes first and two fixed labels follow; any
            // other text in the menu fails this.
            Assert.Equal(new[] { Dir.gm.GameVersion, "Game design:", "Created by" }, Texts(Dir.mm.gameInfoMenu));
        }

        [Fact]
        public void Shop_ListsTheThrowers_AndTheEquipmentByCostWithNames()
        {
            web.StartClient();
            Type("click Shop", "wait 1", "click Throwers", "wait 1");
            // One line per thrower, each ending in a newline, so the new account must list the
            // rookie thrower alone, as owned.
            Assert.Equal("thrower_rookie: Owned\n", ((ThrowersMenuController)Dir.mm.throwersMenu).throwersText.text);
            Type("key Escape", "wait 1", "click Equipment", "wait 1");
            // Names and prices alternate, cheapest first: 50, 300, 400.
            Assert.Equal(new[] { "Energy drink", "50", "Spike shoes", "300", "Carbon javelin", "400" }, Texts(Dir.mm.equipmentMenu));
            ThroughThePlayerInfoMenu();
            Assert.Equal(new[] { "Energy drink", "50", "Spike shoes", "300", "Carbon javelin", "400" }, Texts(Dir.mm.equipmentMenu));
        }

        [Fact]
        public void EquipmentInfo_AfterARestart_ATimeLimitedItemIsBoughtAndActivated_AndTooFewCoinsGoToTheBuyMenu()
        {
            web.StartClient();
            // Started twice so the purchases below run on a restarted client; no click comes
            // before ServerTime has a value.
            web.StartClient();
            Until(() => Dir.gm.ServerTime.HasValue);

            // Pressed 1 is the first row, shopEquipment[0], the energy drink at 50: the coins fall
            // from 500 to 450 and the item gets a valid-to time.
            Type("click Shop", "wait 1", "click Equipment", "wait 1", "click Pressed 1", "wait 1", "click Buy", "wait 1");
            Assert.True(Open(Dir.mm.superSkillInfoMenu));
            Assert.Equal(450, Dir.acco.SafeCoins);
            Assert.NotNull(Dir.acco.EquipmentValidTo(Dir.gm.shopEquipment[0]));
            Type("click Continue", "wait 1", "click Pressed 1", "wait 1", "click Activate", "wait 1");
            Assert.Contains("energy_drink", Dir.acco.EnabledEquipment);

            // Pressed 3 is the 400-coin carbon javelin: 450 - 400 leaves 50 coins, and the Coins
            // button then shown must open the buy menu.
            Type("click Pressed 3", "wait 1", "click Buy", "wait 1", "click Back", "wait 1", "click Pressed 3", "wait 1");
            Assert.Equal(50, Dir.acco.SafeCoins);
            Type("click Coins", "wait 1");
            Assert.True(Open(Dir.mm.buyMenu));
        }

        [Fact]
        public void IncentiveOffer_BuyingOrWatchingAnAd_DeliversTheItem()
        {
            web.StartClient();
            JavelinEquipment golden = Dir.gm.incentiveEquipment[0];
            // 2500 coins before buying and 500 after put the golden item's price at 2000.
            Dir.acco.Coins = 2500;
            Dir.mm.ShowIncentiveEquipmentMenu(golden);
            Type("wait 1", "click Buy", "wait 1");
            Assert.Equal(500, Dir.acco.SafeCoins);
            Assert.Contains(golden.equipmentId, Dir.acco.EnabledEquipment);
            Assert.True(Open(Dir.mm.superSkillInfoMenu));

            // player.json in web.Data is deleted before the second start; the asserts then expect
            // the golden item not to be owned.
            System.IO.File.Delete(System.IO.Path.Combine(web.Data, "player.json"));
            web.StartClient();
            golden = Dir.gm.incentiveEquipment[0];
            Assert.DoesNotContain(golden.equipmentId, Dir.acco.OwnedEquipment.Keys);
            int coins = Dir.acco.SafeCoins;
            Dir.mm.ShowIncentiveEquipmentMenu(golden);
            Type("wait 2", "click WatchAd", "wait 1");
            Assert.Equal(coins, Dir.acco.SafeCoins);
            Assert.Contains(golden.equipmentId, Dir.acco.EnabledEquipment);
        }

        [Fact]
        public void SuperSkillInfo_RowsOlderTotalAndSum_AgreeWithTheAccount()
        {
            web.StartClient();
            DateTime today = Dir.gm.Now;
            Dir.acco.SetSuperSkillDistance(Dir.gm.levels[0], today, 100f);
            Dir.acco.AddOwnedEquipment(Dir.gm.incentiveEquipment[0]);
            Dir.acco.SetSuperSkillDistance(Dir.gm.levels[1], today.AddDays(-1), 120f);
            Dir.acco.SetSuperSkillBonus(today.AddDays(-1), 15f, true);
            Dir.acco.SetSuperSkillDistance(Dir.gm.levels[0], today.AddDays(-5), 30f);
            Dir.acco.SetSuperSkillDistance(Dir.gm.levels[0], today.AddDays(-9), 500f);

            Type("click Shop", "wait 1", "click Equipment", "wait 1", "click Pressed 1", "wait 1", "click Buy", "wait 3");
            var rows = Dir.mm.superSkillInfoMenu.GetComponentsInChildren<SuperSkillCalculationRowController>().Where(r => r.gameObject.activeInHierarchy).ToArray();
            // (100 + 10) times 1.1 = 121 for today's row with the 1.10 factor, 120 + 15 bonus =
            // 135 for yesterday, and 30 for five days ago; 121 + 135 + 30 = 286, the SuperSkill
            // asserted below, so the 500 from nine days ago is in no row and no older total.
            Assert.Equal(new[] { (100f + 10f) * 1.1f, 135f, 30f }, rows.Select(r => r.total.ShownValue));
            Assert.Equal("1.10", rows[0].factor.text.text);
            Assert.False(((SuperSkillInfoMenuController)Dir.mm.superSkillInfoMenu).olderTotalRow.activeSelf);
            Assert.Equal(Dir.acco.SuperSkill.ToString("F2"), ((SuperSkillInfoMenuController)Dir.mm.superSkillInfoMenu).superSkillText.text);
            Assert.Equal(286f, Dir.acco.SuperSkill, 2);
            ThroughThePlayerInfoMenu();
            Assert.Equal(3, Dir.mm.superSkillInfoMenu.GetComponentsInChildren<SuperSkillCalculationRowController>().Count(r => r.gameObject.activeInHierarchy));
        }

        [Fact]
        public void ThrowResult_WithNoStandings_ShowsNoTargetText()
        {
            web.StartClient();
            Dir.mm.ShowThrowResultMenu();
            Type("wait 1");
            Assert.Equal("", ((ThrowResultMenuController)Dir.mm.throwResultMenu).targetText.text);
        }

        [Fact]
        public void PlayerInfo_ShowsAnotherPlayersDaysAndRecordsFromTheService_AndGoesBack()
        {
            var other = new WebAccountCore { PublicName = "Olga" };
            other.Data["league"] = 2L;
            // Today's local date as yyyy-MM-dd holds beach distance 80 and bonus 5, which the menu
            // must show as super skill 85.00.
            other.Data["ssDays"] = new Dictionary<string, object> { { DateTime.Now.ToString("yyyy-MM-dd"), new Dictionary<string, object> { { "dist", new Dictionary<string, object> { { "beach", 80.0 } } }, { "bonus", 5.0 } } } };
            Run(web.Accounts.CreateAccount(other, SecretKeyCredential.Randomized));
            // The service's score fetch answers these for filters matching pid and type; 81.5 must
            // show as 81.50 in levelTopScores[1] and 420 as the weekly league text.
            web.Service.Scores.Add(new JObject { ["pid"] = other.PublicId, ["name"] = "Olga", ["type"] = "beach_alltime2", ["score"] = 81.5 });
            web.Service.Scores.Add(new JObject { ["pid"] = other.PublicId, ["name"] = "Olga", ["type"] = "league2_weekly", ["score"] = 420 });
            web.StartClient();

            Dir.mm.ShowPlayerInfoMenu(other.PublicId);
            var menu = (PlayerInfoMenuController)Dir.mm.playerInfoMenu;
            // Polls until the records container is active, which the asserts take as the player's
            // data and scores having arrived.
            Until(() => menu.recordsContainer.activeSelf);
            Assert.Equal(("Olga", "Silver league", "85.00", "81.50"), (menu.headingText.text, menu.leagueNameText.text, menu.superSkillText.text, menu.levelTopScores[1].text));
            Assert.Equal("420 points this week", menu.leagueAchievementText.text);
            Type("click Continue", "wait 1");
            Assert.True(Open(Dir.mm.startMenu));
        }
    }
}
