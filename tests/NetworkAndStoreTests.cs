/*
 * Tests for the avatar rating stores and for swapping records over a network session, run against
 * the game that GameHarness.Dance starts. Avatar, Record and Rating build one-rating records and
 * read ratings back, all in the single category Cat, so the tests can compare stored numbers
 * directly. The store tests check the merge rules in DataStoreUser, a write and reload through
 * DataStoreGeneric, the gender-filtered pick, and the user store coming back after a fresh
 * sign-in. Each network test first calls QuietPort, which sets GLOBALS.bGameEnded and waits until
 * nothing listens on Port, and clears that flag again in a finally block. Several tests replace
 * GLOBALS stores or the signed-in gamer's state, which the running game also reads, so they put
 * the old values back.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using SCENEMANAGEMENT;
using Xunit;

namespace GameStateManagement.Tests
{
    /// <summary>
    /// The avatar records: the stores' merge rules, their files on the storage device, the filtered
    /// pick, and the swap between a host and a client over the loopback session.
    /// </summary>
    public class NetworkAndStoreTests
    {
        /// <summary>
        /// Every record is written and every rating is read in this one category, so Rating returns
        /// exactly what Record stored.
        /// </summary>
        const GLOBALS.eRatingCategory Cat = GLOBALS.eRatingCategory.Hottest;
        /// <summary>
        /// The TCP port that QuietPort publishes through DANCE_NET_PORT and that IsListening polls.
        /// </summary>
        const int Port = 47481;
        /// <summary>
        /// A fixed UTC base time: the tests set the order of avatars and ratings by adding minutes,
        /// hours or days to it, so no result depends on the clock.
        /// </summary>
        static readonly DateTime T0 = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test in the class.
        /// </summary>
        public NetworkAndStoreTests()
        {
            // The stores use the storage device and settings of the game started as the program starts.
            GameHarness.Dance();
        }

        // The avatar stand-in reads the body type from the first byte: 0 male, 1 female.
        static AvatarAndOwner Avatar(string szOwner, byte bBody, DateTime dt)
        {
            // Only the first byte differs between the tests' avatars. The second byte is the same
            // for every avatar.
            byte[] bRaw = new byte[] { bBody, 7 };
            // The constructor takes the byte array by ref. The name, the empty string and 0 are
            // the same for every avatar built here.
            return new AvatarAndOwner(szOwner, "", 0, ref bRaw, dt);
        }

        /// <summary>
        /// Wraps a single rating of iRating by szRater, made at dt, in a new DSGamerTagData, ready
        /// to be merged into a store with AddDSGamerTagData.
        /// </summary>
        static DSGamerTagData Record(AvatarAndOwner avatar, string szRater, int iRating, DateTime dt)
        {
            DSGamerTagData record = new DSGamerTagData();
            record.AddRating(avatar, Cat, szRater, iRating, dt);
            return record;
        }

        /// <summary>
        /// Reads szOwner's rating in Cat through the store's ref parameters. Both start at zero,
        /// and the count comes back in uiCount. For example, a store holding one rating of 7 by "c"
        /// gives 7 with a count of 1.
        /// </summary>
        static float Rating(DataStoreBase store, string szOwner, out uint uiCount)
        {
            // Both values start at zero so that a store with no entry for the owner still gives
            // defined results.
            float fRating = 0;
            uiCount = 0;
            store.GetRatingWithinCategory(szOwner, Cat, ref fRating, ref uiCount);
            return fRating;
        }

        /// <summary>
        /// The user store's merge rules: each rater keeps only their newest rating, a newer avatar
        /// clears the old ratings, and an older avatar is ignored.
        /// </summary>
        [Fact]
        public void MergeKeepsOneRatingPerRaterAndANewerAvatarClearsRatings()
        {
            // A new DataStoreUser starts empty, so every rating counted here comes from the
            // records added below.
            DataStoreUser store = new DataStoreUser();
            uint uiCount;
            // Rater "c" rates the same avatar three times. The 8 made at T0+1h is kept even though
            // the 1 is added after it, because order follows the rating's own time and not the
            // order of arrival. That leaves one rating.
            store.AddDSGamerTagData(Record(Avatar("a", 0, T0), "c", 3, T0));
            store.AddDSGamerTagData(Record(Avatar("a", 0, T0), "c", 8, T0.AddHours(1)));
            store.AddDSGamerTagData(Record(Avatar("a", 0, T0), "c", 1, T0.AddMinutes(1)));
            Assert.Equal(8f, Rating(store, "a", out uiCount));
            Assert.Equal(1u, uiCount);

            // This avatar is dated a day later and has different bytes, so it replaces the stored
            // one and its ratings go with it. Only d's 4 remains.
            store.AddDSGamerTagData(Record(Avatar("a", 1, T0.AddDays(1)), "d", 4, T0));
            // This avatar is older than the stored one, so its record is dropped even though its
            // rating carries the newest time. The result stays 4 with a count of 1.
            store.AddDSGamerTagData(Record(Avatar("a", 0, T0), "e", 9, T0.AddDays(2)));
            Assert.Equal(4f, Rating(store, "a", out uiCount));
            Assert.Equal(1u, uiCount);
        }

        [Fact]
        public void AvatarsOfTheSameTimeHashByTheirBytes()
        {
            // The two avatars share an owner and a time and differ only in their first byte, so
            // the hash must depend on the bytes.
            Assert.NotEqual(Avatar("a", 0, T0).m_uiHash, Avatar("a", 1, T0).m_uiHash);
        }

        [Fact]
        public void StoreSavedAndLoadedBackKeepsItsRatings()
        {
            DataStoreGeneric store = new DataStoreGeneric();
            store.AddAvatarAndOwner(Avatar("a", 0, T0));
            store.AddRating(Avatar("a", 0, T0), Cat, "c", 7, T0);
            // WriteDataToDisk reports success with true.
            Assert.True(store.WriteDataToDisk());

            // A fresh store reads the file that the first store just wrote, so the rating can only
            // come from disk.
            DataStoreGeneric loaded = new DataStoreGeneric();
            loaded.LoadExistingDataFromDisk();
            uint uiCount;
            Assert.Equal(7f, Rating(loaded, "a", out uiCount));
            Assert.Equal(1u, uiCount);

            // a file that can't be opened is no save
            StorageContainer container;
            // Resolves the store's file on the storage device. The container comes back as an out
            // value and is not used here.
            string szPath = HELPER.GetFullPathFromFilename(GLOBALS.szDataStoreGeneric, out container);
            File.Delete(szPath);
            // A directory with the file's name makes opening the path for writing fail.
            Directory.CreateDirectory(szPath);
            try
            {
                // On that failure the write returns false instead of claiming a save.
                Assert.False(store.WriteDataToDisk());
            }
            finally
            {
                // Removing the directory leaves nothing at the path for later tests.
                Directory.Delete(szPath);
            }
        }

        [Fact]
        public void GamersRatingsSurviveANewStartThatSubmitsTheirAvatarAgain()
        {
            // The game's own user store is kept and put back in finally, because the test replaces
            // GLOBALS.DataStoreUser twice.
            DataStoreUser old = GLOBALS.DataStoreUser;
            try
            {
                // With the store cleared, the submit call has to put a store into
                // GLOBALS.DataStoreUser, and the next line relies on that.
                GLOBALS.DataStoreUser = null;
                HELPER.TryToSubmitAvatarForRating(PlayerIndex.One);
                // Drops any ratings the submit read from disk, so the count checked later is
                // exactly the three generated next.
                GLOBALS.DataStoreUser.ResetAllRatingData();
                HELPAVATAR.GenerateTestRatingsUser(PlayerIndex.One, GLOBALS.DataStoreUser, 3, GLOBALS.TestDataType.TotallyRandom, GLOBALS.TestDataInputMechanism.Filter);
                // The written file is what the restart below has to read back.
                GLOBALS.DataStoreUser.WriteDataToDisk();

                // a new start: the gamer signs in anew and the store is read back from disk
                typeof(Gamer).GetField("m_SignedInGamers", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                // The store is cleared again, so the second submit must rebuild the store, ratings
                // included, from disk.
                GLOBALS.DataStoreUser = null;
                HELPER.TryToSubmitAvatarForRating(PlayerIndex.One);
                // All three ratings return after the new start.
                Assert.Equal(3, GLOBALS.DataStoreUser.GetNumRatings());
            }
            finally
            {
                // Puts the game's store back even if an assert failed.
                GLOBALS.DataStoreUser = old;
            }
        }

        [Fact]
        public void FilteredPickTakesOnlyTheAskedGender()
        {
            // One male avatar "m" (first byte 0) and one female avatar "f" (first byte 1), so each
            // filtered pick has exactly one valid answer.
            DataStoreGeneric store = new DataStoreGeneric();
            store.AddAvatarAndOwner(Avatar("m", 0, T0));
            store.AddAvatarAndOwner(Avatar("f", 1, T0));
            // Ten rounds of picks: a pick that ignored the gender would have many chances to
            // return the wrong owner.
            for (int i = 0; i < 10; i++)
            {
                Assert.Equal("f", store.GetRandomAvatarAndOwnerFiltered(GLOBALS.eGender.Female, Cat).m_szGamerTagOwner);
                Assert.Equal("m", store.GetRandomAvatarAndOwnerFiltered(GLOBALS.eGender.Male, Cat).m_szGamerTagOwner);
            }
        }

        static bool IsListening()
        {
            // Looks at the machine's active TCP listeners for Port. Listeners from any process
            // count.
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(e => e.Port == Port);
        }

        /// <summary>The tests' own port, once the game started by another test has stopped
        /// swapping records there too: it stops after its current attempt.</summary>
        static void QuietPort()
        {
            // Tells the game's own network loop to stop. The summary above says it does so after
            // its current attempt.
            GLOBALS.bGameEnded = true;
            // Sets DANCE_NET_PORT to Port in this process's environment before any session is
            // made.
            Environment.SetEnvironmentVariable("DANCE_NET_PORT", Port.ToString());
            // The counter goes back to zero whenever a listener is seen and grows by one per 100
            // ms check otherwise. The method returns only after five checks in a row find Port
            // free, about half a second, and it has no time limit.
            for (int iQuiet = 0; iQuiet < 5; Thread.Sleep(100))
            {
                iQuiet = IsListening() ? 0 : iQuiet + 1;
            }
        }

        [Fact]
        public void HostAndClientSwapRecordsAndKeepThemOnDisk()
        {
            QuietPort();

            // A fresh generic store whose file is deleted, so the file read at the end holds only
            // what the swap wrote.
            GLOBALS.DataStoreGeneric = new DataStoreGeneric();
            GLOBALS.DataStoreGeneric.DeleteDataFromDisk();
            // The user store holds exactly one record: owner "a", rated 5 by "c". This is the
            // record the swap is expected to carry.
            GLOBALS.DataStoreUser = new DataStoreUser();
            GLOBALS.DataStoreUser.AddDSGamerTagData(Record(Avatar("a", 0, T0), "c", 5, T0));

            // Both ends run in this process, each under its own gamertag.
            SignedInGamer me = Gamer.SignedInGamers[0];
            // Gamertag is set by reflection so that the host and the client can run under
            // different tags.
            PropertyInfo gamertag = typeof(Gamer).GetProperty("Gamertag");
            string szOld = me.Gamertag;
            // One log per end. The asserts below search them after the swap.
            CONNECTIONLOG hostLog = new CONNECTIONLOG(10), clientLog = new CONNECTIONLOG(10);
            try
            {
                gamertag.SetValue(me, "A");
                // The host runs on its own thread because the client below joins from the test
                // thread.
                Thread host = new Thread(() => new NETWORKHOST(hostLog).HostNetworkSession(0));
                host.Start();
                // Waits up to 5000 ms for a listener on Port, so the client does not look for the
                // session before the host has one.
                SpinWait.SpinUntil(IsListening, 5000);
                // The tag changes to "B" only after the host is listening.
                gamertag.SetValue(me, "B");
                // Runs the client's side of the swap on the test thread. Join then waits for the
                // host thread to end.
                new NETWORKCLIENT(clientLog).JoinNetworkSession();
                host.Join();
            }
            finally
            {
                // Restores the gamer's real tag and clears the end flag QuietPort set, even if the
                // swap threw.
                gamertag.SetValue(me, szOld);
                GLOBALS.bGameEnded = false;
            }
            // The host's log must contain "b" and the client's log must contain "a".
            Assert.True(hostLog.Contains("b"));
            Assert.True(clientLog.Contains("a"));

            // each side kept the other's record, the user store's avatar of owner "a"
            DataStoreGeneric onDisk = new DataStoreGeneric();
            // Read back from disk by a new store, so only what was written counts.
            onDisk.LoadExistingDataFromDisk();
            // Exactly one record, owned by "a", must be on disk. A second copy written by the
            // other end would fail this.
            Assert.Equal(new[] { "a" }, onDisk.GetCopiedArrayOfRandomDSGamertags(0, 10).Select(r => r.m_AvatarAndOwner.m_szGamerTagOwner));
        }

        [Fact]
        public void AnAckIsTakenOnlyWhenItIsTheOneExpected()
        {
            QuietPort();
            try
            {
                // A SystemLink session with one local gamer and room for two.
                NetworkSession host = NetworkSession.Create(NetworkSessionType.SystemLink, 1, 2);
                // The host's Update calls must keep running while Join blocks the test thread.
                // This thread pumps them until a remote gamer appears or 5000 ms pass.
                Thread hosting = new Thread(() => SpinWait.SpinUntil(() => { host.Update(); return host.RemoteGamers.Count > 0; }, 5000));
                hosting.Start();
                // Joins the first SystemLink session found.
                NetworkSession client = NetworkSession.Join(NetworkSession.Find(NetworkSessionType.SystemLink, 1, null)[0]);
                hosting.Join();
                // The client sends a different ack first.
                HELPER.SendAckString(client, client.LocalGamers[0], client.RemoteGamers[0], "ack_sentsomeratings");
                // Waiting for "ack_numgamertags" does not accept the other string, and it gives up
                // at its 2000 limit with false.
                Assert.False(HELPER.VerifyGotAckString(host, host.LocalGamers[0], 2000, "ack_numgamertags"));
                HELPER.SendAckString(client, client.LocalGamers[0], client.RemoteGamers[0], "ack_numgamertags");
                // The matching string satisfies the same wait.
                Assert.True(HELPER.VerifyGotAckString(host, host.LocalGamers[0], 2000, "ack_numgamertags"));
                // Disposes both sessions, client first.
                client.Dispose();
                host.Dispose();
            }
            finally
            {
                // Clears the end flag QuietPort set, even on failure.
                GLOBALS.bGameEnded = false;
            }
        }
    }
}
