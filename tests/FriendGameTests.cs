/*
 * Plays whole client sessions through scripted input strings ("click", "wait", "key") sent to the
 * local client with scene.Local and to a second client with scene.Other, then polls with
 * scene.Until and checks coins, menus and rooms. Each test creates its own OnlineScene and keeps
 * it in the field for Dispose. State is read through Dir's static members, mainly Dir.acco for
 * coins and identity and Dir.ogc for the room and game state. In the join tests the other client
 * creates a friend game, PublishedGames is polled until the web service lists it, and the
 * organizer's id is then placed in Dir.acco.GCFriends so the local join menu shows the game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElriNex;
using Xunit;
using static Tests.WebServiceScene;

namespace Tests
{
    /// <summary>C12-C14, S4, C18, S2: friend rooms, buying coins, reconnecting and rejected logins on the real server.</summary>
    public class FriendGameTests : IDisposable
    {
        OnlineScene scene;

        /// <summary>
        /// Every test assigns scene before anything else, so it is set by the time Dispose runs.
        /// </summary>
        public void Dispose() => scene.Dispose();

        /// <summary>
        /// Gathers the text of every TextMeshPro label under a menu, so tests can check what a menu
        /// shows without knowing its layout.
        /// </summary>
        static string[] Texts(MenuController menu) => menu.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text).ToArray();

        /// <summary>The friend games published on the web service, as the local player fetches them.</summary>
        List<OnlineGameWebObject> PublishedGames()
        {
            // Queries with the local player's active session and wraps each returned object as an
            // OnlineGameWebObject to read its organizer and buy-in.
            var filter = new WebObjectFilter { objectTypes = new List<string> { OnlineGameWebObject.ObjectType } };
            return Run(scene.Web.Objects.FetchObjects(filter, Dir.acco.ActiveSession)).Objects.Select(o => new OnlineGameWebObject(o)).ToList();
        }

        [Fact]
        public void StartFriendGame_WithCoins_PublishesTheRoom_CancelRefunds_AndAnAdStartsOneFree()
        {
            scene = new OnlineScene();
            int coins = Dir.acco.SafeCoins;
            scene.Local("click GoOnline", "wait 2", "click FriendGame", "wait 1", "click CreateGame", "wait 1", "click StarterGame");
            scene.Until(() => Dir.ogc.CurrentRoom != null && Dir.mm.IsMenuEnabled(Dir.mm.friendGameWaitingMenu));

            // Creating the starter game takes its buy-in from the player's coins.
            Assert.Equal(coins - Dir.ogc.StarterGameBuyIn, Dir.acco.SafeCoins);
            // The room is then published on the web service under this player with that buy-in.
            scene.Until(() => PublishedGames().Any(g => g.OrganizerId == Dir.acco.PublicId && g.BuyIn == Dir.ogc.StarterGameBuyIn));
            scene.Local("wait 1", "click Cancel");
            // Cancelling the waiting room gives the buy-in back.
            Assert.Equal(coins, Dir.acco.SafeCoins);

            // Watching an ad instead of paying opens the same kind of room without taking coins.
            scene.Local("wait 2", "click FriendGame", "wait 1", "click CreateGame", "wait 1", "click WatchAd");
            scene.Until(() => Dir.ogc.CurrentRoom != null && Dir.mm.IsMenuEnabled(Dir.mm.friendGameWaitingMenu));
            Assert.Equal(OnlineGameState.CreatingFriendGame, Dir.ogc.CurrentState);
            Assert.Equal(coins, Dir.acco.SafeCoins);
        }

        [Fact]
        public void FriendJoinsTheListedGame_TheWaitingRoomListsBoth_AndTheOrganiserStartsIt()
        {
            scene = new OnlineScene();
            scene.Other("click GoOnline", "wait 2", "click FriendGame", "wait 1", "click CreateGame", "wait 1", "click StarterGame");
            OnlineGameWebObject game = null;
            scene.Until(() => (game = PublishedGames().FirstOrDefault()) != null);
            // Listing the organizer as a friend makes the game show up, as one row, in the local
            // join menu.
            Dir.acco.GCFriends = new List<object> { game.OrganizerId };
            int coins = Dir.acco.SafeCoins;

            scene.Local("click GoOnline", "wait 2", "click FriendGame");
            scene.Until(() => Dir.mm.joinFriendGameMenu.GetComponentsInChildren<MenuOnlineGameRowController>().Length == 1);
            // With a single row listed, this joins the other client's game.
            scene.Local("click BuyIn 1");
            scene.Until(() => Dir.ogc.CurrentRoom != null && Dir.ogc.CurrentRoom.players.Count == 2);
            // Joining costs the game's buy-in.
            Assert.Equal(coins - game.BuyIn, Dir.acco.SafeCoins);
            // The waiting menu must show both names: the local player's and the organizer's.
            scene.Until(() => Texts(Dir.mm.friendGameWaitingMenu).Contains(Dir.acco.PublicName) && Texts(Dir.mm.friendGameWaitingMenu).Contains(game.OrganizerName));

            scene.Other("click StartGame");
            // Starting a match takes longer, so the wait limit is raised to 30.
            scene.Until(() => Dir.ncs != null && Dir.ogc.CurrentState == OnlineGameState.Playing, 30);
            // The started game holds both players; both lists are sorted so that order does not
            // matter.
            Assert.Equal(new[] { game.OrganizerId, Dir.acco.PublicId }.OrderBy(p => p), Dir.ncs.players.OrderBy(p => p));
        }

        [Fact]
        public void OrganiserLeaving_ClosesTheRoom_WithItsMenuOnTheFriendsClient()
        {
            scene = new OnlineScene();
            scene.Other("click GoOnline", "wait 2", "click FriendGame", "wait 1", "click CreateGame", "wait 1", "click StarterGame");
            OnlineGameWebObject game = null;
            scene.Until(() => (game = PublishedGames().FirstOrDefault()) != null);
            Dir.acco.GCFriends = new List<object> { game.OrganizerId };
            scene.Local("click GoOnline", "wait 2", "click FriendGame");
            scene.Until(() => Dir.mm.joinFriendGameMenu.GetComponentsInChildren<MenuOnlineGameRowController>().Length == 1);
            scene.Local("click BuyIn 1");
            scene.Until(() => Dir.ogc.CurrentRoom != null && Dir.ogc.CurrentRoom.players.Count == 2);

            // The organizer cancels while the friend is still in the room.
            scene.Other("click Cancel");

            scene.Until(() => Dir.mm.IsMenuEnabled(Dir.mm.onlineGameAbortMenu));
            // The friend's client shows the abort menu with the translated organizer-left text.
            Assert.Contains(OurTools.Translate("Online_Friend room organizer left explanation"), Texts(Dir.mm.onlineGameAbortMenu));
        }

        [Fact]
        public void TooFewCoins_LeadToTheBuyMenu_WhoseUnpaidPurchaseShowsFailed_AndBack()
        {
            scene = new OnlineScene();
            // The pro game costs more than the player holds, so the buy menu opens instead of a
            // room.
            scene.Local("click GoOnline", "wait 2", "click FriendGame", "wait 1", "click CreateGame", "wait 1", "click ProGame", "wait 1");
            Assert.True(Dir.mm.IsMenuEnabled(Dir.mm.buyMenu));
            int coins = Dir.acco.SafeCoins;

            scene.Local("click Buy", "wait 1");
            Assert.True(Dir.mm.IsMenuEnabled(Dir.mm.purchasedMenu));
            // The purchase is not paid, so the result menu shows the failed text for the 1000-coin
            // item, followed by a newline.
            Assert.Contains(OurTools.Translate("Purchased_Failed", "coins_1000") + "\n", Texts(Dir.mm.purchasedMenu));
            Assert.Equal(coins, Dir.acco.SafeCoins);
            // Coins stay unchanged and no failed purchase is kept.
            Assert.Empty(Dir.iap.failedPurchases);
            // Escape goes back to the menu for starting a friend game.
            scene.Local("key Escape", "wait 1");
            Assert.True(Dir.mm.IsMenuEnabled(Dir.mm.startFriendGameMenu));
        }

        [Fact]
        public void LostServer_ShowsTheReconnectingMenu_RetriesInOneLoop_AndComesBack()
        {
            scene = new OnlineScene();
            scene.Local("click GoOnline", "wait 2", "click StarterGame", "wait 1", "click Enter");
            scene.Until(() => Dir.lnp != null && Dir.ogc.CurrentState == OnlineGameState.WaitingMatchedGame);
            int attempts = 0;
            // Counts each disconnect callback, so the retries made while the server is down can be
            // measured.
            Dir.nm.ClientDisconnectHandlers += conn => attempts++;

            scene.KillServer();
            scene.Until(() => Dir.mm.IsMenuEnabled(Dir.mm.reconnectingMenu));
            scene.Local("wait 5");
            // Over five waits, one to three disconnects show that reconnection runs as a single
            // retry loop rather than many at once.
            Assert.InRange(attempts, 1, 3);

            scene.RestartServer();
            // After the restart the client must connect again and leave the reconnecting state
            // within 40.
            scene.Until(() => Dir.lnp != null && !Dir.ogc.Reconnecting, 40);
            // The client returns to waiting for a matched game, the state it had before the loss.
            Assert.Equal(OnlineGameState.WaitingMatchedGame, Dir.ogc.CurrentState);
        }

        [Fact]
        public void SameAccountTwice_IsRejected()
        {
            scene = new OnlineScene(otherAccount: true);
            scene.Other("click GoOnline", "wait 2", "click StarterGame", "wait 1", "click Enter");
            // The other client enters first; the local one joins eight waits later and is the one
            // that gets rejected.
            scene.Local("wait 8", "click GoOnline", "wait 2", "click StarterGame", "wait 1", "click Enter");

            scene.Until(() => Dir.mm.IsMenuEnabled(Dir.mm.loginRejectedMenu));
        }

        [Fact]
        public void IncompatibleVersion_IsRejected_AndContinueLeavesWithTheBetReturned()
        {
            scene = new OnlineScene();
            scene.Other("click GoOnline", "wait 2", "click FriendGame", "wait 1", "click CreateGame", "wait 1", "click StarterGame");
            OnlineGameWebObject game = null;
            scene.Until(() => (game = PublishedGames().FirstOrDefault()) != null);
            Dir.acco.GCFriends = new List<object> { game.OrganizerId };
            // Only the local client reports a different version from here on, so the server
            // refuses its join.
            Dir.gm.gameVersion = "2.9.0";
            int coins = Dir.acco.SafeCoins;
            scene.Local("click GoOnline", "wait 2", "click FriendGame");
            scene.Until(() => Dir.mm.joinFriendGameMenu.GetComponentsInChildren<MenuOnlineGameRowController>().Length == 1);
            scene.Local("click BuyIn 1");

            scene.Until(() => Dir.mm.IsMenuEnabled(Dir.mm.loginRejectedMenu));
            scene.Local("click Continue", "wait 2");
            // Continuing from the rejection returns the bet, drops the network client and ends at
            // the start menu.
            Assert.Equal(coins, Dir.acco.SafeCoins);
            Assert.True(Dir.nm.client == null);
            Assert.True(Dir.mm.IsMenuEnabled(Dir.mm.startMenu));
        }
    }
}
