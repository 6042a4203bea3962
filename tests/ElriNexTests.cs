/*
 * Exercises the account, credential, web-object, score and server-time requests of the ElriNex
 * library through the scene's Accounts, Objects and Scores components, all answered by the
 * in-process service that WebServiceScene holds. xUnit builds a new instance of this class for
 * every test, so each test gets a fresh scene and service, released in Dispose. Most tests first
 * create an account through Create to get a Session, which later requests carry. Creating or
 * logging in also leaves a sync state on the account object, which updates depend on. Requests
 * that fail their own input checks come back already finished with ClientError, so those tests
 * read them without Run.
 */
using System;
using System.Collections.Generic;
using ElriNex;
using Newtonsoft.Json.Linq;
using Xunit;
using static ElriNex.WebApiRequest;
using static Tests.WebServiceScene;

namespace Tests
{
    /// <summary>E1-E11: the ElriNex requests, run from the library's components against the web-service stand-in.</summary>
    public class ElriNexTests : IDisposable
    {
        /// <summary>
        /// Built per test instance, so no accounts, objects or scores carry over between tests.
        /// </summary>
        readonly WebServiceScene scene = new WebServiceScene();

        public void Dispose() => scene.Dispose();

        /// <summary>
        /// Every account starts with 10 coins so later reads can show the data went through the
        /// service.
        /// </summary>
        static WebAccountCore NewAccount(string name)
        {
            var a = new WebAccountCore { PublicName = name };
            // Stored as long because the checks compare against 10L, and a boxed int never equals
            // a boxed long.
            a.Data["coins"] = 10L;
            return a;
        }

        /// <summary>
        /// Starts the create request and passes it to the scene's Run before handing it back for
        /// its Result and Session.
        /// </summary>
        AccountCreateRequest Create(WebAccountCore account, Credential cred) => Run(scene.Accounts.CreateAccount(account, cred));

        [Fact]
        public void CreateAccount_GivesIdsSessionAndSyncState()
        {
            WebAccountCore account = NewAccount("Anna");
            AccountCreateRequest req = Create(account, new EmailCredential("anna@example.com", "pw"));

            // Creation fills the local account in place: its PublicId is set, the session belongs
            // to that id and is still valid, and a sync state is recorded.
            Assert.Equal(RequestResult.Ok, req.Result);
            Assert.False(string.IsNullOrEmpty(account.PublicId));
            Assert.Equal(account.PublicId, req.Session.AccountId);
            Assert.True(req.Session.ValidTo > DateTime.Now);
            Assert.NotNull(account.lastSyncState);
            // The known versions are expected to hold just the current one, and the sync state is
            // expected to report no pending changes (null) right after creation.
            Assert.Equal(new List<string> { account.CurrentVersion }, account.KnownVersions);
            Assert.Null(account.lastSyncState.ChangesTo(account));
        }

        [Fact]
        public void CreateAccount_WithReservedCredential_IsRefused()
        {
            Create(NewAccount("Anna"), new EmailCredential("anna@example.com", "pw"));
            // Same email address with a different password and account: the address itself is
            // taken, so the password plays no part in the refusal.
            AccountCreateRequest again = Create(NewAccount("Other"), new EmailCredential("anna@example.com", "pw2"));

            Assert.Equal(RequestResult.ServerError, again.Result);
            Assert.Equal(ServerErrorCode.ReservedCredential, again.ServerError);
        }

        [Fact]
        public void Login_ReturnsAccountAndSession_AndWrongKeyIsInvalidCredentials()
        {
            WebAccountCore created = NewAccount("Anna");
            Create(created, new SecretKeyCredential("device-1", "secret"));

            // An empty account object that the login fills with the stored id, name and data.
            var local = new WebAccountCore();
            LoginRequest login = Run(scene.Accounts.Login(local, new SecretKeyCredential("device-1", "secret")));
            Assert.Equal(RequestResult.Ok, login.Result);
            Assert.Equal(created.PublicId, local.PublicId);
            Assert.Equal("Anna", local.PublicName);
            Assert.Equal(10L, local.Data["coins"]);
            Assert.Equal(created.PublicId, login.Session.AccountId);

            // A null account is passed because only the error code of the wrong secret is checked.
            LoginRequest wrong = Run(scene.Accounts.Login(null, new SecretKeyCredential("device-1", "guess")));
            Assert.Equal(RequestResult.ServerError, wrong.Result);
            Assert.Equal(ServerErrorCode.InvalidCredentials, wrong.ServerError);
        }

        [Fact]
        public void UpdateAccount_SendsChanges_AndMergesAConcurrentChange()
        {
            WebAccountCore first = NewAccount("Anna");
            var cred = new SecretKeyCredential("device-1", "secret");
            Session session = Create(first, cred).Session;
            var second = new WebAccountCore();
            // Two clients now hold the same account, each with its own session and sync state
            // taken before either change.
            Session secondSession = Run(scene.Accounts.Login(second, cred)).Session;

            first.Data["coins"] = 25L;
            // The first client's coin change succeeds and moves the service past the second
            // client's sync state.
            Assert.Equal(RequestResult.Ok, RunUpdate(first, session).Result);

            second.PublicName = "Anna B";
            // The second client's update is based on the stale state, so the test expects one
            // retry that merges in the first client's coins while keeping its own name change.
            AccountUpdateRequest merged = RunUpdate(second, secondSession);
            Assert.Equal(RequestResult.Ok, merged.Result);
            Assert.Equal(1, merged.RetryCount);
            Assert.Equal(25L, second.Data["coins"]);

            // A fresh login reads back the service's copy, proving that both changes were stored.
            var check = new WebAccountCore();
            Run(scene.Accounts.Login(check, cred));
            Assert.Equal("Anna B", check.PublicName);
            Assert.Equal(25L, check.Data["coins"]);
        }

        /// <summary>
        /// Uses the callback overload and polls the flag with Until, returning the request once its
        /// callback has run.
        /// </summary>
        AccountUpdateRequest RunUpdate(WebAccountCore account, Session session)
        {
            bool done = false;
            AccountUpdateRequest req = scene.Accounts.UpdateAccount(account, session, r => done = true);
            Until(() => done);
            return req;
        }

        [Fact]
        public void UpdateAccount_WithoutSyncState_IsClientError()
        {
            // The account was never created or logged in, so it has no sync state and the request
            // fails on the client at once.
            AccountUpdateRequest req = scene.Accounts.UpdateAccount(NewAccount("Anna"), new Session("a", "s", DateTime.Now));
            Assert.Equal(RequestResult.ClientError, req.Result);
        }

        [Fact]
        public void AddAndRemoveCredential_ChangeHowTheAccountLogsIn()
        {
            WebAccountCore account = NewAccount("Anna");
            Session session = Create(account, new SecretKeyCredential("device-1", "secret")).Session;
            var email = new EmailCredential("anna@example.com", "pw");

            // Adding an email credential sets the account's email and makes that address a working
            // login.
            Assert.Equal(RequestResult.Ok, Run(scene.Accounts.AddCredential(account, session, email)).Result);
            Assert.Equal("anna@example.com", account.email);
            Assert.Equal(RequestResult.Ok, Run(scene.Accounts.Login(new WebAccountCore(), email)).Result);

            // Removing it clears the email again, and the same login is then refused by the
            // service.
            Assert.Equal(RequestResult.Ok, Run(scene.Accounts.RemoveCredential(account, session, email)).Result);
            Assert.Null(account.email);
            Assert.Equal(RequestResult.ServerError, Run(scene.Accounts.Login(new WebAccountCore(), email)).Result);
        }

        [Fact]
        public void ManageCredentials_AddsRemovesAndMoves_AndNamesAReservedOne()
        {
            WebAccountCore account = NewAccount("Anna");
            var device = new SecretKeyCredential("device-1", "secret");
            Session session = Create(account, device).Session;
            WebAccountCore other = NewAccount("Other");
            var otherCred = new Credential(AuthMethod.Facebook, "fb-2", "token");
            Session otherSession = Create(other, otherCred).Session;
            var email = new EmailCredential("anna@example.com", "pw");

            // In this call the device credential is removed, the email is added, and the Facebook
            // method is moved from the other account's session onto this account.
            CredentialsManageRequest req = Run(scene.Accounts.ManageCredentials(account, session,
                new List<Credential> { device }, new List<Credential> { email },
                new Dictionary<Session, List<AuthMethod>> { { otherSession, new List<AuthMethod> { AuthMethod.Facebook } } }));
            Assert.Equal(RequestResult.Ok, req.Result);
            Assert.Equal("anna@example.com", account.email);
            // The removed device secret no longer logs in, while the moved Facebook credential now
            // opens this account.
            Assert.Equal(RequestResult.ServerError, Run(scene.Accounts.Login(null, device)).Result);
            var moved = new WebAccountCore();
            Run(scene.Accounts.Login(moved, otherCred));
            Assert.Equal(account.PublicId, moved.PublicId);

            var taken = new Credential(AuthMethod.GameCenter, "gc-3", "k");
            Create(NewAccount("Third"), taken);
            // Of the two credentials to add, only the second is already held by another account.
            CredentialsManageRequest reserved = Run(scene.Accounts.ManageCredentials(account, session, null,
                new List<Credential> { new Credential(AuthMethod.GooglePlayGames, "gpg-1", "k"), taken }, null));
            Assert.Equal(ServerErrorCode.ReservedCredential, reserved.ServerError);
            // The request names the refused credential by handing back the very instance that was
            // passed in.
            Assert.Same(taken, reserved.ReservedCredential);

            // Nothing to remove, add or move is refused on the client as ClientError.
            Assert.Equal(RequestResult.ClientError, Run(scene.Accounts.ManageCredentials(account, session, null, null, null)).Result);
        }

        [Fact]
        public void PasswordReset_SendsAMail_AndAnInvalidAddressIsRefusedBeforeSending()
        {
            Create(NewAccount("Anna"), new EmailCredential("anna@example.com", "pw"));
            Assert.Equal(RequestResult.Ok, Run(scene.Accounts.RequestPasswordReset("anna@example.com")).Result);
            // The service records each reset mail it sends, so the list shows exactly one mail to
            // the address.
            Assert.Equal(new List<string> { "anna@example.com" }, scene.Service.ResetMails);

            // A string that is not an address fails on the client, with no error message set and
            // no mail sent, so the list still holds one entry.
            PasswordResetRequest invalid = scene.Accounts.RequestPasswordReset("not-an-address");
            Assert.Equal(RequestResult.ClientError, invalid.Result);
            Assert.Null(invalid.RequestErrorMessage);
            Assert.Single(scene.Service.ResetMails);
        }

        [Fact]
        public void FetchAccounts_ReturnsTheFilteredAccountsWithData()
        {
            WebAccountCore anna = NewAccount("Anna");
            Session session = Create(anna, new SecretKeyCredential("d1", "k")).Session;
            WebAccountCore bert = NewAccount("Bert");
            Create(bert, new SecretKeyCredential("d2", "k"));

            // The filter names only Bert's id; with the last argument true the fetched account
            // also carries its Data.
            AccountsFetchRequest req = Run(scene.Accounts.FetchAccounts(session,
                new List<WebAccountFilter> { new WebAccountFilter { aids = new List<string> { bert.PublicId } } }, true));
            Assert.Equal(RequestResult.Ok, req.Result);
            WebAccountCore fetched = Assert.Single(req.Accounts);
            Assert.Equal("Bert", fetched.PublicName);
            Assert.Equal(10L, fetched.Data["coins"]);
        }

        [Fact]
        public void WebObjects_AreCreatedUpdatedFetched_AndExpire()
        {
            // A randomized secret key is enough here, since only the session is needed.
            Session session = Create(NewAccount("Server"), SecretKeyCredential.Randomized).Session;
            var info = new ServerWebObject
            {
                NetAddress = "127.0.0.1", Port = 25100, MaxConnections = 50, AcceptingConnections = true,
                PlayerCounts = new Dictionary<string, int> { { "100", 3 } }, ValidTo = DateTime.Now.AddMinutes(3)
            };
            // Creation assigns a PublicId and leaves a valid sync state on the object for later
            // updates.
            Assert.Equal(RequestResult.Ok, Run(scene.Objects.CreateObject(info, session)).Result);
            Assert.NotNull(info.PublicId);
            Assert.True(info.lastSyncState.IsValid());

            info.ActiveConnections = 7;
            Assert.Equal(RequestResult.Ok, Run(scene.Objects.UpdateObject(info, session)).Result);

            var filter = new WebObjectFilter { objectTypes = new List<string> { ServerWebObject.ObjectType } };
            WebObjectFetchRequest fetch = Run(scene.Objects.FetchObjects(filter, session));
            // Fetched objects come back generic and are wrapped in ServerWebObject to read its
            // typed fields.
            var fetched = new ServerWebObject(Assert.Single(fetch.Objects));
            Assert.Equal(("127.0.0.1", 25100, 7, true), (fetched.NetAddress, fetched.Port, fetched.ActiveConnections, fetched.AcceptingConnections));
            Assert.Equal(3, fetched.PlayerCounts["100"]);
            // The update time is set by the service, not by the client.
            Assert.NotNull(fetched.ServerUpdateTime);

            // Moving ValidTo five seconds into the past makes the object expire as soon as this
            // update is stored.
            info.ValidTo = DateTime.Now.AddSeconds(-5);
            Run(scene.Objects.UpdateObject(info, session));
            Assert.Empty(Run(scene.Objects.FetchObjects(filter, session)).Objects);
            // Once expired the object is gone, so a further update finds no target.
            WebObjectUpdateRequest late = Run(scene.Objects.UpdateObject(info, session));
            Assert.Equal(ServerErrorCode.TargetNotFound, late.ServerError);
        }

        [Fact]
        public void WebObjects_OfAnotherAccount_CannotBeUpdated()
        {
            Session owner = Create(NewAccount("Owner"), SecretKeyCredential.Randomized).Session;
            Session stranger = Create(NewAccount("Stranger"), SecretKeyCredential.Randomized).Session;
            var game = new ServerWebObject { ValidTo = DateTime.Now.AddMinutes(1) };
            Run(scene.Objects.CreateObject(game, owner));

            // Only the creating account's session may update the object.
            Assert.Equal(ServerErrorCode.AccessDenied, Run(scene.Objects.UpdateObject(game, stranger)).ServerError);
        }

        [Fact]
        public void Scores_AreFetchedByPlayerAndType()
        {
            // Scores are seeded straight into the service as JSON records; the first one carries
            // extra data under "cc".
            scene.Service.Scores.Add(new JObject { ["pid"] = "a1", ["name"] = "Anna", ["type"] = "lvl1_alltime2", ["score"] = 81.5, ["data"] = new JObject { ["cc"] = "FI" } });
            scene.Service.Scores.Add(new JObject { ["pid"] = "a1", ["name"] = "Anna", ["type"] = "lvl2_alltime2", ["score"] = 70 });
            scene.Service.Scores.Add(new JObject { ["pid"] = "b2", ["name"] = "Bert", ["type"] = "lvl1_alltime2", ["score"] = 90 });

            // The filter needs both player a1 and type lvl1_alltime2, so only the first record
            // matches: the second differs in type, the third in player.
            ScoresFetchRequest req = Run(scene.Scores.GetScores(new List<WebScoresFilter>
            {
                new WebScoresFilter { playerIds = new List<string> { "a1" }, scoreTypes = new List<string> { "lvl1_alltime2" } }
            }));
            WebScore score = Assert.Single(req.Scores);
            // The score field is a float, and the extra data is read back by key.
            Assert.Equal(("Anna", 81.5f, "FI"), (score.playerName, score.score, score.PubDataGetString("cc")));
        }

        [Fact]
        public void ServerTime_IsHeardFromEveryAnswer()
        {
            // No drift exists before the service has answered anything.
            Assert.Null(scene.Accounts.ClockDrift);
            // The login fails for an unknown key, yet its answer still carries the server time,
            // which sets the drift and current time.
            Run(scene.Accounts.Login(null, new SecretKeyCredential("nobody", "k")));

            Assert.True(scene.Accounts.IsServerTimeValid);
            Assert.InRange(scene.Accounts.ClockDrift.Value, -5, 5);
            Assert.InRange((scene.Accounts.CurrentTime.Value - DateTime.Now).TotalSeconds, -5, 5);
        }

        [Fact]
        public void ServiceDown_IsRequestError_AndAWrongAppKeyIsDenied()
        {
            // A wrong app key gets an answer that denies access, unlike a stopped service.
            scene.Accounts.appKey = "wrong";
            LoginRequest denied = Run(scene.Accounts.Login(null, new SecretKeyCredential("d", "k")));
            Assert.Equal(ServerErrorCode.AccessDenied, denied.ServerError);

            scene.Service.Stop();
            // With the service stopped no answer arrives, giving RequestError instead of a server
            // error code.
            LoginRequest down = Run(scene.Accounts.Login(null, new SecretKeyCredential("d", "k")));
            Assert.Equal(RequestResult.RequestError, down.Result);
        }

        [Fact]
        public void AnOlderClientThanTheServiceTakes_IsObsolete()
        {
            // With this minimum the test expects the library's client version to fall below it.
            scene.Service.OldestClientVersion = new Version(1, 0, 1);
            AccountCreateRequest req = Create(NewAccount("Anna"), SecretKeyCredential.Randomized);

            Assert.Equal((RequestResult.ServerError, ServerErrorCode.ObsoleteClient), (req.Result, req.ServerError));
            // The component also keeps the obsolete state as a flag after the answer.
            Assert.True(scene.Accounts.IsObsoleteClient);
        }
    }
}
