/*
 * Tests for the test-settings parser and for each command as TestExecutorComponent runs it. Parse
 * turns arguments into GLOBALS.TestParams and a command list. Executor builds a component with no
 * game, an empty generic store, no user store and no storage device, and Frames steps it by hand
 * with zero game time, so any waiting follows the wall clock. Results are mostly read as the
 * generic store's avatar count. The constructor saves the globals that these helpers overwrite,
 * and Dispose puts them back. ScreenSelect alone is run inside the game, as a component of it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using SCENEMANAGEMENT;
using Xunit;

namespace GameStateManagement.Tests
{
    /// <summary>
    /// The settings and test commands as the game reads them, and each command as
    /// TestExecutorComponent runs it: stepped by hand, but ScreenSelect in the running game.
    /// </summary>
    public class TestSettingsTests : IDisposable
    {
        /// <summary>
        /// The game's own values, saved by the constructor and restored by Dispose.
        /// </summary>
        readonly DataStoreGeneric m_OldGeneric;
        readonly DataStoreUser m_OldUser;
        readonly StorageDevice m_OldDevice;
        readonly TESTSETTINGSMANAGER.PARAMS m_OldParams;
        readonly TestExecutorComponent m_OldExecutor;

        /// <summary>The game sets these globals as it starts, so it starts first and Dispose puts its own back.</summary>
        public TestSettingsTests()
        {
            GameHarness.Dance();
            m_OldGeneric = GLOBALS.DataStoreGeneric;
            m_OldUser = GLOBALS.DataStoreUser;
            m_OldDevice = GLOBALS.StorageDevice;
            m_OldParams = GLOBALS.TestParams;
            m_OldExecutor = GLOBALS.TestExecutorComponent;
        }

        public void Dispose()
        {
            GLOBALS.DataStoreGeneric = m_OldGeneric;
            GLOBALS.DataStoreUser = m_OldUser;
            GLOBALS.StorageDevice = m_OldDevice;
            GLOBALS.TestParams = m_OldParams;
            GLOBALS.TestExecutorComponent = m_OldExecutor;
        }

        static TESTSETTINGSMANAGER Parse(params string[] args)
        {
            TESTSETTINGSMANAGER tsm = new TESTSETTINGSMANAGER();
            // Besides returning the manager, Parse writes the parsed settings to
            // GLOBALS.TestParams, where both the executor and the asserts read them.
            tsm.ParseAndStoreCommandLineParams(args);
            GLOBALS.TestParams = tsm.GetTestParams();
            return tsm;
        }

        static string[] Commands(TESTSETTINGSMANAGER tsm)
        {
            // Each command as its whole text, for example "Sleep:5".
            return tsm.GetTestCommandList().Select(c => c.GetWholeCommandString()).ToArray();
        }

        /// <summary>An executor for the arguments, with an empty generic store, no user store and no storage device.</summary>
        static TestExecutorComponent Executor(params string[] args)
        {
            GLOBALS.DataStoreGeneric = new DataStoreGeneric();
            GLOBALS.DataStoreUser = null;
            GLOBALS.StorageDevice = null;
            // No game is passed in, and Initialize runs before the first Update.
            TestExecutorComponent exec = new TestExecutorComponent(null, Parse(args));
            exec.Initialize();
            return exec;
        }

        static void Frames(TestExecutorComponent exec, int n)
        {
            for (int i = 0; i < n; i++)
            {
                // A default GameTime carries no elapsed time, so timed commands depend only on
                // real time passing.
                exec.Update(new GameTime());
            }
        }

        static int Generic()
        {
            // The number of avatars in the generic store. Most commands are checked by this count.
            return GLOBALS.DataStoreGeneric.GetNumAvatars();
        }

        [Fact]
        public void CommandLineGivesSettingsAndCommands()
        {
            // The first three arguments are settings: they land in TestParams and stay out of the
            // command list. The last two are commands, kept in order.
            TESTSETTINGSMANAGER tsm = Parse("NetworkSessionType:Local", "FolderAbstraction:tsetfolder", "RefRast", "Sleep:5", "ScreenSelect:Dance_Floor");
            Assert.Equal(NetworkSessionType.Local, GLOBALS.TestParams.m_NetworkSessionType);
            Assert.Equal("tsetfolder", GLOBALS.TestParams.m_szStorageAbstractionFolder);
            Assert.True(GLOBALS.TestParams.m_bUseRefRast);
            Assert.Equal(new[] { "Sleep:5", "ScreenSelect:Dance_Floor" }, Commands(tsm));
        }

        [Fact]
        public void SettingsFileNamedOnTheCommandLineReplacesIt()
        {
            // The settings file is written in the working directory and removed in finally.
            File.WriteAllLines("tset-settings.txt", new[] { "NetworkSessionType:PlayerMatch", "Housecleaning" });
            try
            {
                // Naming a settings file replaces the command line: Sleep:5 is dropped, and the
                // file's session type and its one command are used.
                TESTSETTINGSMANAGER tsm = Parse("SettingsFilename:tset-settings.txt", "Sleep:5");
                Assert.Equal(NetworkSessionType.PlayerMatch, GLOBALS.TestParams.m_NetworkSessionType);
                Assert.Equal(new[] { "Housecleaning" }, Commands(tsm));
            }
            finally
            {
                File.Delete("tset-settings.txt");
            }
        }

        [Fact]
        public void SleepWaitsItsTime()
        {
            // After about 50 ms the sleep still holds, so the add has not run. After a further 300
            // ms, more than the 300 asked for, the add runs.
            TestExecutorComponent exec = Executor("Sleep:300", "AddRandomGenericRecords:1");
            Frames(exec, 1);
            Thread.Sleep(50);
            Frames(exec, 2);
            Assert.Equal(0, Generic());
            Thread.Sleep(300);
            Frames(exec, 2);
            Assert.Equal(1, Generic());
        }

        [Fact]
        public void AddRandomGenericRecordsWaitsForTheStoreAndFillsItWithWritableRecords()
        {
            TestExecutorComponent exec = Executor("AddRandomGenericRecords:5");
            // With no store during the first frame, the command waits instead of failing. After
            // the store appears, one frame adds all five records.
            GLOBALS.DataStoreGeneric = null;
            Frames(exec, 1);
            GLOBALS.DataStoreGeneric = new DataStoreGeneric();
            Frames(exec, 1);
            DSGamerTagData[] records = GLOBALS.DataStoreGeneric.GetCopiedArrayOfRandomDSGamertags(0, 10);
            Assert.Equal(5, records.Length);
            foreach (DSGamerTagData record in records)
            {
                // Every record's avatar can be written to a stream without throwing.
                record.m_AvatarAndOwner.WriteToFile(new BinaryWriter(new MemoryStream()));
            }
        }

        [Fact]
        public void HousecleaningErasesTheOldestThirtyPercent()
        {
            // Ten records, of which housecleaning removes 30%, that is 3, leaving 7.
            TestExecutorComponent exec = Executor("AddRandomGenericRecords:10", "Housecleaning");
            Frames(exec, 2);
            Assert.Equal(7, Generic());
        }

        [Fact]
        public void AddRandomUserRecordsRatesTheGamersSubmittedAvatar()
        {
            // The user store starts out null. The first command submits the gamer's avatar and
            // gives it four ratings.
            TestExecutorComponent exec = Executor("AddRandomUserRecords:4", "AddRandomUserRecords");
            Frames(exec, 1);
            Assert.True(GLOBALS.DataStoreUser.IsThereACurrentSubmittedAvatarAndOwner());
            Assert.Equal(4, GLOBALS.DataStoreUser.GetNumRatings());
            // The second command has no count, so it adds iNumTestRatingsTotallyRandom ratings.
            Frames(exec, 1); // no count: TotallyRandom's own
            Assert.Equal(4 + GLOBALS.iNumTestRatingsTotallyRandom, GLOBALS.DataStoreUser.GetNumRatings());
        }

        [Fact]
        public void WaitForUserDatastoreWaitsForASubmittedAvatar()
        {
            // The wait holds while no avatar is submitted. Once one is submitted, the next frames
            // run the add.
            TestExecutorComponent exec = Executor("WaitForUserDatastore:1000", "AddRandomGenericRecords:1");
            Frames(exec, 3);
            Assert.Equal(0, Generic());
            HELPER.TryToSubmitAvatarForRating(PlayerIndex.One);
            Frames(exec, 2);
            Assert.Equal(1, Generic());

            // no avatar in its time: the wait ends at the timeout
            exec = Executor("WaitForUserDatastore:200", "AddRandomGenericRecords:1");
            Frames(exec, 2);
            Thread.Sleep(250);
            Frames(exec, 2);
            Assert.Equal(1, Generic());
        }

        [Fact]
        public void WaitForEligibleGamerWaitsForOneTheSessionTypeAllows()
        {
            // The wait holds while the session type is Local. Switching the setting to SystemLink
            // lets it pass.
            TestExecutorComponent exec = Executor("NetworkSessionType:Local", "WaitForEligibleGamer:1000", "AddRandomGenericRecords:1");
            Frames(exec, 3);
            Assert.Equal(0, Generic());
            GLOBALS.TestParams.m_NetworkSessionType = NetworkSessionType.SystemLink;
            Frames(exec, 2);
            Assert.Equal(1, Generic());

            // no gamer in its time: the wait ends at the timeout
            exec = Executor("NetworkSessionType:Local", "WaitForEligibleGamer:200", "AddRandomGenericRecords:1");
            Frames(exec, 2);
            Thread.Sleep(250);
            Frames(exec, 2);
            Assert.Equal(1, Generic());
        }

        [Fact]
        public void ScreenSelectWalksTheMenus()
        {
            GameHarness.Dance();
            // Built with the running game, with four menu picks in order: open Options, leave it
            // without saving, open Music, pick The_Sway.
            TestExecutorComponent exec = new TestExecutorComponent(GLOBALS.Game, Parse("ScreenSelect:Options", "ScreenSelect:Exit_Without_Saving", "ScreenSelect:Music", "ScreenSelect:The_Sway"));
            // Added to the game's components and set as GLOBALS.TestExecutorComponent, so it runs
            // on the game's own updates.
            GameHarness.Do(() => GLOBALS.Game.Components.Add(GLOBALS.TestExecutorComponent = exec));
            try
            {
                // Options must appear and then close, and after that the music list must appear
                // and then close.
                GameHarness.FramesUntil(() => GameHarness.Top<OptionsMenuScreen>() != null);
                GameHarness.FramesUntil(() => GameHarness.Top<OptionsMenuScreen>() == null);
                GameHarness.FramesUntil(() => GameHarness.Top<DanceChoicesScreen>() != null);
                GameHarness.FramesUntil(() => GameHarness.Top<DanceChoicesScreen>() == null);
                // The list's handler reads the highlighted entry: the second song, not the first.
                Assert.Equal(1, GameHarness.Field(GameHarness.Top<DanceScreen>(), "m_iCurrentlyPlayingCannedMusic"));
            }
            finally
            {
                // Removes the executor even on failure, so its commands do not run during later
                // tests.
                GameHarness.Do(() => GLOBALS.Game.Components.Remove(exec));
            }
        }
    }
}
