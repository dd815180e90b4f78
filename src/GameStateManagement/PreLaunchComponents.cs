using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GameStateManagement
{
    /// <summary>
    /// Holds the last uiNumDebugScreenTextMessages debug lines; Draw renders nothing.
    /// </summary>
    public class DebugScreenTextComponent : DrawableGameComponent
    {
        public const uint uiNumDebugScreenTextMessages = 6 ;
        public const uint uiAvatarStatsUpdateFrequencyMS = 1000 ;
        Timer m_AvatarUpdateTimer ;
        SpriteBatch spriteBatch ;
        string[] m_szDebugMessages;
        private bool m_bInitialized;

        public DebugScreenTextComponent ( Microsoft.Xna.Framework.Game game )
            : base ( game )
        {
            m_bInitialized = false ;
        }


        public override void Initialize()
        {
            base.Initialize();

            m_AvatarUpdateTimer = new Timer();
            m_szDebugMessages = new string[DebugScreenTextComponent.uiNumDebugScreenTextMessages];

            m_AvatarUpdateTimer.Start();
            for (int i = 0; i < m_szDebugMessages.Length; i++)
            {
                m_szDebugMessages[i] = null;
            }
            
            spriteBatch = new SpriteBatch(GraphicsDevice);
            m_bInitialized = true;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
        }

        /// <summary>
        /// Conditional methods vanish, together with their call sites and argument evaluation,
        /// unless DEBUGTEXTCOMPONENT is defined.
        /// </summary>
        [System.Diagnostics.Conditional ( "DEBUGTEXTCOMPONENT" )]
        public void AddDebugMessage(string szMessage)
        {
        }

        [System.Diagnostics.Conditional ( "DEBUGTEXTCOMPONENT" )]
        public void AddDebugMessage(int iLogLevel, string szMessage)
        {
            // Messages added before Initialize are dropped because the array does not exist yet.
            if (true == m_bInitialized)
            {
                // Shifts every line up one slot, discarding the oldest at index 0, so the newest
                // is always last; with 6 slots the seventh message removes the first.
                for (int i = 0; i < m_szDebugMessages.Length - 1; i++)
                {
                    m_szDebugMessages[i] = m_szDebugMessages[i + 1];
                }
                m_szDebugMessages[m_szDebugMessages.Length - 1] = szMessage;
            }
        }

        [System.Diagnostics.Conditional("DEBUGTEXTCOMPONENT")]
        public void AddWarningScreen ( string szMessage )
        {
        }
    }

    //
    //  Will wait around until the trigger condition is met.
    //
    public class TestExecutorComponent : GameComponent
    {
        #region Fields

        List<TESTCOMMAND> m_TestCommandList;
        bool m_bInitialized;
        int m_iCurrentCommand;
        bool m_bCurrentlyInCommand;
        int m_DurationToSleep;
        Timer m_Timer;
        int m_TimeoutValue;
        bool m_bWaitingForMenuSelect;
        string m_szMenuItemToSelect;
        /// <summary>
        /// Guards state shared between Update and the screen queries for menu selections.
        /// </summary>
        protected object m_Lock;

        public delegate void ProcessTestCommand();

        class TestFunctionPair
        {
            public string                       m_szCommandString;
            public ProcessTestCommand            m_ptcFunction ;

            public TestFunctionPair ( string p_szCommandString , ProcessTestCommand      p_ptcFunction )
            {
                m_szCommandString = p_szCommandString;
                m_ptcFunction = p_ptcFunction;
            }
        }
        List<TestFunctionPair> m_TestFunctionPairList;
        #endregion

        public TestExecutorComponent(Game game, TESTSETTINGSMANAGER TestSettingsManager)
            : base(game)
        {
            m_Lock = new Object();
            lock (m_Lock)
            {
                // build the list of known test commands
                m_TestFunctionPairList = new List<TestFunctionPair>();
                {
                    // Command names are matched case-insensitively against the script; a name not
                    // listed here is removed before the run starts.
                    m_TestFunctionPairList.Add(new TestFunctionPair ( "Sleep" , new ProcessTestCommand ( this.ProcessSleep ) ) ) ;
                    m_TestFunctionPairList.Add(new TestFunctionPair("AddRandomGenericRecords", new ProcessTestCommand(ProcessAddRandomGenericRecords ) ) ) ;
                    m_TestFunctionPairList.Add(new TestFunctionPair("AddRandomUserRecords", new ProcessTestCommand(ProcessAddRandomUserRecords ) ) ) ;
                    m_TestFunctionPairList.Add(new TestFunctionPair("WaitForUserDatastore", new ProcessTestCommand(ProcessWaitForUserDatastore ) ) ) ;
                    m_TestFunctionPairList.Add(new TestFunctionPair("WaitForEligibleGamer", new ProcessTestCommand(ProcessWaitForEligibleGamer ) ) ) ;
                    m_TestFunctionPairList.Add(new TestFunctionPair("ScreenSelect", new ProcessTestCommand(ProcessScreenSelect)));
                    m_TestFunctionPairList.Add(new TestFunctionPair("Housecleaning", new ProcessTestCommand(ProcessHousecleaning ) ) ) ;
                }

                m_TestCommandList = TestSettingsManager.GetTestCommandList();
                RemoveNonExecutableTestCommands();
                m_bInitialized = false;
                m_Timer = null;
                m_TimeoutValue = 0;
                m_bWaitingForMenuSelect = false;
                m_szMenuItemToSelect = "";
            }
        }

        #region Test Restrictions
        private void RemoveNonExecutableTestCommands()
        {
            bool bRemoved = false ;
            // Removing inside foreach invalidates the enumerator, so the loop breaks after each
            // removal and restarts the scan until a full pass removes nothing.
            do
            {
                bRemoved = false ;

                foreach (TESTCOMMAND tc in m_TestCommandList)
                {
                    if (!IsExecutableTestCommand(tc))
                    {
                        m_TestCommandList.Remove(tc);
                        bRemoved = true;
                        break;
                    }
                }
            }
            while (
                bRemoved == true
            ) ;
        }

        bool IsExecutableTestCommand(TESTCOMMAND TestCommand)
        {
            bool bValid = false;
            foreach ( TestFunctionPair NextPair in m_TestFunctionPairList )
            {
                if ( true==HELPER.StringsAreIdenticalI ( NextPair.m_szCommandString , TestCommand.szCommand ))
                {
                    bValid = true ;
                    break ;
                }
            }
            return bValid;
        }
        #endregion

        #region Run Tests
        public void Start()
        {
            lock (m_Lock)
            {
                m_Timer = new Timer();
                m_iCurrentCommand = 0 ;
                m_bCurrentlyInCommand = false;
                m_bInitialized = true;
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            Start();
        }

        public override void Update(GameTime gameTime)
        {
            lock (m_Lock)
            {
                //make sure we haven't run all the commands
                if ( m_iCurrentCommand < m_TestCommandList.Count() )
                {
                    // call the appropriate process command
                    for ( int iFunc = 0 ; iFunc < m_TestFunctionPairList.Count ; iFunc ++ )
                    {
                        if ( true==HELPER.StringsAreIdenticalI ( m_TestFunctionPairList [ iFunc ].m_szCommandString , m_TestCommandList [ m_iCurrentCommand ].szCommand ))
                        {
                            // Handlers run under m_Lock, so a handler must not block on the screen
                            // calls that take the same lock.
                            m_TestFunctionPairList [ iFunc ].m_ptcFunction ( ) ;
                            break ;
                        }
                    }
                    base.Update(gameTime);
                    return ;
                }
                return ;
            }
        }
        #endregion

        #region Menu Meaning
        public bool ScreenNeedsToMakeSelection ( out string szMenuItemToSelect )
        {
            lock ( m_Lock )
            {
                szMenuItemToSelect = "";

                if (true==m_bWaitingForMenuSelect)
                {
                    // A selection is only reported once a storage device exists, so the screen
                    // waits until storage is chosen.
                    if ( null == GLOBALS.StorageDevice )
                    {
                        return false ;
                    }
                    szMenuItemToSelect = m_szMenuItemToSelect;
                    return true;
                }
                return false;
            }
        }

        public void ScreenIsDoneMakingSelection ( )
        {
            lock ( m_Lock )
            {
                m_bWaitingForMenuSelect = false ;
            }
        }
        #endregion

        private void ProcessScreenSelect()
        {
            // start this command, if we aren't already executing it.
            if ( false == m_bCurrentlyInCommand )
            {
                m_Timer = new Timer();
                // Set but never checked, so this command waits until the screen clears the flag.
                m_TimeoutValue = 1000000;
                m_szMenuItemToSelect = m_TestCommandList[m_iCurrentCommand].szParam[0];
                // Underscores stand for spaces, letting a menu label with spaces go into one
                // script parameter.
                m_szMenuItemToSelect = m_szMenuItemToSelect.Replace('_', ' ');
                m_bWaitingForMenuSelect = true ;
                m_bCurrentlyInCommand = true;
            }
            else
            {
                // Elapsed time is read but not compared with the timeout.
                int iCurrentTimerMS = m_Timer.GetElapsedMS();

                // check for our conditional.  This has to be handled in the
                // screen. we have to catch it the moment it happens.

                // check to see if it's satisfied
                if (false == m_bWaitingForMenuSelect)
                {
                    // complete the command, the selection has been made.
                    m_TimeoutValue = 0 ;
                    m_Timer = null;
                    m_bCurrentlyInCommand = false;
                    m_bWaitingForMenuSelect = false;
                    m_szMenuItemToSelect = "";
                    m_iCurrentCommand++;
                }
            }
        }

        private void ProcessSleep()
        {
            // start this command, if we aren't already executing it.
            if ( false == m_bCurrentlyInCommand )
            {
                m_Timer = new Timer();
                // The first parameter is the time to sleep in ms; without a number it is 0.
                HELPER.TryParse(m_TestCommandList[m_iCurrentCommand].szParam[0], out m_DurationToSleep);
                m_bCurrentlyInCommand = true;
            }
            else
            {
                // check to see if it's satisfied
                int iCurrentTimerMS = m_Timer.GetElapsedMS();
                if (iCurrentTimerMS > m_DurationToSleep)
                {
                    // complete the command, we've waited long enough
                    m_Timer = null;
                    m_bCurrentlyInCommand = false;
                    m_iCurrentCommand++;
                }
            }
        }

        //
        //      WaitForUserDatastore ( 1000 ) ;
        //          Waits for the user datastore to have a current submitted avatar.
        private void ProcessWaitForUserDatastore()
        {
            // start this command, if we aren't already executing it.
            if ( false == m_bCurrentlyInCommand )
            {
                m_Timer = new Timer();
                // Falls back to 10000 ms when the first parameter is not a number; it still throws
                // if the command has no parameter.
                if ( !HELPER.TryParse ( m_TestCommandList [ m_iCurrentCommand ].szParam[0], out m_TimeoutValue ))
                {
                    m_TimeoutValue = 10000 ;
                }
                m_bCurrentlyInCommand = true;
            }
            else
            {
                int iCurrentTimerMS = m_Timer.GetElapsedMS();

                // Finishes when a submitted avatar exists; until then it keeps waiting on later
                // Updates, up to the timeout.
                if ( null != GLOBALS.DataStoreUser )
                {
                    if ( GLOBALS.DataStoreUser.IsThereACurrentSubmittedAvatarAndOwner() )
                    {
                        // that's it, we're done.
                    }
                    else if ( iCurrentTimerMS < m_TimeoutValue )
                    {
                        return ;
                    }
                }
                else if ( iCurrentTimerMS < m_TimeoutValue )
                {
                    return ;
                }

                // check to see if it's satisfied
                {
                    // complete the command, we've waited long enough
                    m_TimeoutValue = 0 ;
                    m_Timer = null;
                    m_bCurrentlyInCommand = false;
                    m_iCurrentCommand++;
                }
            }
        }

        //
        //      WaitForEligibleGamer( 1000 );
        //          Waits for an eligible gamer to show up.
        private void ProcessWaitForEligibleGamer()
        {
            // start this command, if we aren't already executing it.
            if (false == m_bCurrentlyInCommand)
            {
                m_Timer = new Timer();
                // Same 10000 ms fallback and timeout as WaitForUserDatastore.
                if (!HELPER.TryParse(m_TestCommandList[m_iCurrentCommand].szParam[0], out m_TimeoutValue))
                {
                    m_TimeoutValue = 10000;
                }
                m_bCurrentlyInCommand = true;
            }
            else
            {
                int iCurrentTimerMS = m_Timer.GetElapsedMS();

                // see if we've got an eligible gamer yet.
                SignedInGamer eligiblegamer = HELPER.FindEligibleSignedInGamer();
                if ( eligiblegamer != null )
                {
                    // that's it, we're done.
                }
                else if ( iCurrentTimerMS < m_TimeoutValue )
                {
                    return;
                }

                // check to see if it's satisfied
                {
                    // complete the command, we've waited long enough
                    m_TimeoutValue = 0 ;
                    m_Timer = null;
                    m_bCurrentlyInCommand = false;
                    m_iCurrentCommand++;
                }
            }
        }

        //
        //      AddRandomGenericRecords ( 20 ) ;
        //          Adds that many random avatars, with random owners, to the generic datastore
        //          once it exists.
        private void ProcessAddRandomGenericRecords()
        {
            int iNumToAdd;
            if (null == GLOBALS.DataStoreGeneric)
                return;
            HELPER.TryParse(m_TestCommandList[m_iCurrentCommand].szParam[0], out iNumToAdd);
            DateTime dtNow = DateTime.UtcNow;
            for (int i = 0; i < iNumToAdd; i++)
            {
                byte[] bRawData = AvatarDescription.CreateRandom().Description;
                // Real submit times, a second apart: a store only takes an avatar newer than its
                // empty record, and Housecleaning sorts the avatars by this time.
                GLOBALS.DataStoreGeneric.AddAvatarAndOwner(new AvatarAndOwner(HELPAVATAR.GetTotallyRandomString(GLOBALS.uiGamerTagLength), "", 0, ref bRawData, dtNow.AddSeconds(-i)));
            }
            this.m_iCurrentCommand++;
        }

        //
        //      AddRandomUserRecords
        //          Adds a bunch of records to the user datastore.  Nothing more, nothing less.
        private void ProcessAddRandomUserRecords()
        {
            int iNumToAdd;
            HELPER.TryParse(m_TestCommandList[m_iCurrentCommand].szParam[0], out iNumToAdd);
            if (iNumToAdd == 0)
            {
                // no count given: the count that goes with TotallyRandom ratings
                iNumToAdd = GLOBALS.iNumTestRatingsTotallyRandom;
            }
            // Submitting the signed-in gamer's avatar creates the user datastore and gives the
            // ratings an avatar to rate.
            HELPER.TryToSubmitAvatarForRating(PlayerIndex.One);

            // add the avatars to the user datastore
            HELPAVATAR.GenerateTestRatingsUser(PlayerIndex.One, GLOBALS.DataStoreUser, iNumToAdd, GLOBALS.TestDataType.TotallyRandom, GLOBALS.TestDataInputMechanism.Filter);
            this.m_iCurrentCommand ++ ;
            return ;
        }

        //
        //      Housecleaning
        //          deletes old avatars from the datastore so that it gets down to 30 records.
        //              the 30 records are the preview avatars.
        private void ProcessHousecleaning()
        {
            // Erases the oldest 30 percent of the generic datastore's avatars, once it exists.
            if (null == GLOBALS.DataStoreGeneric)
                return;
            GLOBALS.DataStoreGeneric.EraseOldestAvatars ( GLOBALS.iHousecleaningPercentage ) ;
            this.m_iCurrentCommand++ ;
            return;
        }
    }

}
