/*
 * Runs the main dance scene and its menu, and keeps the avatars' dance state matched to whichever
 * music source is active: sound-bank cues ("canned" music) or the media player ("custom" music).
 * Setup is spread over frames: the first Update calls DeferredInit, which builds the scene manager
 * and pushes a startup prompt, and only that prompt's Accepted or Cancelled handler sets the
 * screen Active, which lets Draw render the scene. DeferredInit reads GLOBALS.Options and
 * GLOBALS.SharedAnimations, which LoadContent creates, so LoadContent must have run first. Menu
 * handlers, media player events and the per-frame HandleChangesInMusic all drive avatars through
 * SetDanceState, while SwitchCustomMusicOnOff flips the source and swaps the speed menu entry.
 * Defining SUPPRESS_STARTUP_DANCING keeps the calls to the Conditional-marked
 * SetSuppressDancingToCustomMusic compiled into this file.
 */
#define SUPPRESS_STARTUP_DANCING

using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace GameStateManagement
{
    /// <summary>
    /// Main menu screen that owns the dance scene, the current cue, both speed settings and the
    /// dance state machine; everything it changes on the scene goes through m_SceneManagerDance.
    /// </summary>
    internal class DanceScreen : MenuScreen
    {
        /// <summary>
        /// Tracks deferred setup; an unassigned field of this type starts at
        /// WaitingForDeferredInit, its first member, which is what makes the first Update call
        /// DeferredInit.
        /// </summary>
        enum InitializationState
        {
            WaitingForDeferredInit,
            WaitingForInitialScreen,
            Active
        };

        #region enums

        /// <summary>
        /// These three constants share the value -1, and what it means depends on where it goes: an
        /// avatar selector for AddAvatar, an "every avatar" index for scene calls, or "no choice /
        /// no track" for menu indices.
        /// </summary>
        const int RANDOM = -1;
        const int ALL = -1;
        const int NONE = -1;

        #endregion

        #region Containers/Arrays

        #endregion

        #region Random</*Ints&Bools */>

        /// <summary>
        /// Index into GLOBALS.iDanceSpeedsCannedMusic, kept inside 0..Length-1 by the small
        /// increase and decrease handlers; the table value it selects is a percentage, and 0 means
        /// paused.
        /// </summary>
        int m_iDanceSpeedMenuIndex = GLOBALS.iDefaultDanceSpeedCannedIndex;

        #endregion

        #region Floats

        #endregion

        #region Strings


        #endregion

        #region Objects

        // *menu entries
        MenuEntry meBoogie;
        /// <summary>
        /// Custom-music counterpart of meDanceSpeed; only one of the two is in MenuEntries at a
        /// time, in the same slot.
        /// </summary>
        MenuEntry meChooseDanceMusic;
        MenuEntry meAddAvatar;
        MenuEntry meDanceFloor;
        MenuEntry meDanceSpeed;
        MenuEntry meDanceSpeedCustomMusic;
        MenuEntry meMixItUp;
        MenuEntry meSynchronizeDancers;
        MenuEntry meSettings;
        MenuEntry meBuyScreen;
        MenuEntry meExit;

        // *Scene Objects
        SceneManagerDance m_SceneManagerDance;

        /// <summary>
        /// Cue for the canned track now playing, or null; SetDanceState pauses and resumes it and
        /// StopCannedMusic stops and clears it.
        /// </summary>
        Cue m_MusicCue = null;
        /// <summary>
        /// True while the media player drives dancing; only SwitchCustomMusicOnOff changes it, and
        /// it decides which speed field and which speed menu entry are in use.
        /// </summary>
        bool m_bIsCustomMusic = false;

        #endregion

        #region Colors

        #endregion

        #region Xna.Framework.</* Vectors & Matrices, Rectangles */>

        #endregion

        /// <summary>
        /// Last state passed to SetDanceState; that method compares against it before overwriting,
        /// so each transition's side effects run only on an actual change.
        /// </summary>
        private DanceState m_DanceState = DanceState.WaitingForPlay;

        /// <summary>
        /// Re-armed each time HandleGameBeingInControl sees the game holding media control, so the
        /// trial note reappears every time Guide music starts again.
        /// </summary>
        bool m_bAlreadyPoppedCustomMusicDialog = false;
        /// <summary>
        /// Only ever set to true in this class, so the full-version Guide-music note shows at most
        /// once per screen instance.
        /// </summary>
        bool m_bAlreadyPoppedNoVolumeDataDialog = false;
        /// <summary>
        /// Media player state recorded at the end of each custom-music MediaStateChanged.
        /// </summary>
        MediaState m_PreviousMediaState;

        /// <summary>
        /// Index into GLOBALS.szDanceFloors, mirrored into GLOBALS.Options.iDanceFloor whenever it
        /// changes.
        /// </summary>
        int m_iDanceFloor;

        /// <summary>
        /// Index into m_FullAnimationData of the canned track now playing, or NONE; Boogie avoids
        /// picking it again and AddAvatarForReal uses it as the default dance.
        /// </summary>
        int m_iCurrentlyPlayingCannedMusic = NONE;

        /// <summary>
        /// Passed to StartDanceAnimation, so a dance start gives each avatar a random move at a
        /// random time instead of one synchronized move.
        /// </summary>
        bool m_bMixItUp = false;

        /// <summary>
        /// When true and the game lacks media control, PrecludedFromDancingToCustomMusic reports
        /// true and SetDanceState refuses to start dancing.
        /// </summary>
        bool m_bSuppressDancingToCustomMusic = false;

        /// <summary>
        /// Camera control type in use before a stick click switched to auto-orbit, so the next
        /// click can restore it.
        /// </summary>
        CameraControlType m_LastNonAutoOrbitCCT;

        InitializationState m_InitializationState;

        /// <summary>
        /// Flipped on every Boogie selection, so Boogie alternates between all avatars doing one
        /// move and mixed moves; it starts false, so the first Boogie is synchronized.
        /// </summary>
        bool m_bBoogieMixItUp;

        /// <summary>
        /// Value of MediaPlayer.GameHasControl seen at the end of the last
        /// HandleGameBeingInControl; comparing it with the live value shows when control is lost or
        /// regained.
        /// </summary>
        bool m_bGameHasControl = true;


        #region Basic One-Time Initialization

        /// <summary>
        /// main dance screen with its menu
        /// </summary>
        public DanceScreen() : base("", GLOBALS.fMainDanceMenuScale)
        {
            // Fade-in and fade-out durations that the base screen uses for TransitionPosition and
            // TransitionAlpha, which Draw reads.
            TransitionOnTime = TimeSpan.FromSeconds(1.0f);
            TransitionOffTime = TimeSpan.FromSeconds(0.5f);

            m_MusicCue = null;

            // Builds the menu before m_SceneManagerDance exists, so anything InitMenu calls must
            // cope with a null scene manager.
            InitMenu();

            // Static media player events; both handlers only react while m_bIsCustomMusic is true.
            MediaPlayer.ActiveSongChanged += new System.EventHandler<EventArgs>(ActiveSongChanged);
            MediaPlayer.MediaStateChanged += new System.EventHandler<EventArgs>(MediaStateChanged);
            MediaPlayer.Volume = GLOBALS.fMediaPlayerVolume;
            AutoFadeOut = true;
        }

        /// <summary>
        /// Accepted handler of the startup prompt. If the Guide owns playback, a full-version game
        /// switches to custom music and records that control is already lost, so
        /// HandleGameBeingInControl sees no new loss and skips its note. In trial, the cache stays
        /// true, so the first active Update sees a loss and shows the trial message.
        /// </summary>
        private void PlayMusicOnStartupYes(Object sender, PlayerIndexEventArgs e)
        {
            if (! MediaPlayer.GameHasControl)
            {
                if (!TrialMode.IsTrialMode)
                {
                    m_bGameHasControl = false;
                    SwitchCustomMusicOnOff(true);
                }
            }
            else
            {
                // With the game in control, startup plays the cue of animation entry 0 and starts
                // every avatar on that same dance.
                int iStartWith = 0;
                PlayMusic(GLOBALS.SharedAnimations.m_FullAnimationData[iStartWith].szCueName);
                
                AskEveryoneToDance(iStartWith, true, m_bMixItUp);

                m_iCurrentlyPlayingCannedMusic = iStartWith;
            }

            // Only from here on does HandleGameBeingInControl act and Draw render the scene.
            m_InitializationState = InitializationState.Active;
            SetSuppressDancingToCustomMusic(false);
        }

        /// <summary>
        /// Cancelled handler of the startup prompt: the screen becomes Active but no canned track
        /// starts, so the avatars stay idle until the user picks music.
        /// </summary>
        private void PlayMusicOnStartupNo(Object sender, PlayerIndexEventArgs e)
        {
            m_InitializationState = InitializationState.Active;

            // only set this flag if the trial-user decides to play custom music on startup.  This will ensure
            // the media state must change in order for it to get the user out of this state.
            if (! MediaPlayer.GameHasControl)
                SetSuppressDancingToCustomMusic(true);
        }

        /// <summary>
        /// Called once from the first Update. It builds the scene for the saved dance floor, adds
        /// the starting avatars and pushes the PlayMusicScreen prompt. WaitingForInitialScreen then
        /// keeps Draw and HandleGameBeingInControl inactive until that prompt answers.
        /// </summary>
        private void DeferredInit()
        {            
            m_iDanceFloor = GLOBALS.Options.iDanceFloor;

            // The saved floor index has to be within GLOBALS.szDanceFloors; the scene path is the
            // base path plus that floor's name.
            m_SceneManagerDance = new SceneManagerDance(GLOBALS.szDanceFloorScenePath + GLOBALS.szDanceFloors[m_iDanceFloor]);
            m_SceneManagerDance.SetInputMode(InputMode.Camera);
            m_SceneManagerDance.SetCameraControlType(GLOBALS.Options.cct);
            // Resets the cue pitch variable to normal so a fresh start never plays at an old
            // speed.
            SharedSounds.SetGlobalVariable("Pitch", 1.0f);

            // Handles a pending trial-status change before the avatars are added; AddRandomAvatars
            // checks trial mode itself to decide how many avatars to place.
            HandleTrialModeChanged();
            AddRandomAvatars();

            PlayMusicScreen p = new PlayMusicScreen();
            p.Accepted += new EventHandler<PlayerIndexEventArgs>(PlayMusicOnStartupYes);
            p.Cancelled += new EventHandler<PlayerIndexEventArgs>(PlayMusicOnStartupNo);
            ScreenManager.AddScreen(p, null);
            
            m_InitializationState = InitializationState.WaitingForInitialScreen;
            // Shows the menu straight away, behind the startup prompt.
            m_MenuVisibilityState.SetState(MenuVisibilityState.Visible);
        }

        /// <summary>
        /// Adds entries in display order. meDanceSpeedCustomMusic is built but not added, because
        /// SwitchCustomMusicOnOff swaps it into meDanceSpeed's slot. The buy entry is added last
        /// and only in trial, and HandleTrialModeChanged removes it.
        /// </summary>
        private void InitMenu()
        {
            TrialMode.GameHasBeenInitialialilzed = true;

            meBoogie = new MenuEntry("Boogie!");
            meBoogie.Selected += meBoogieSelected;
            meBoogie.HelpText = "Dance party with random avatars and music!";
            MenuEntries.Add(meBoogie);

            meChooseDanceMusic = new MenuEntry("Music");
            meChooseDanceMusic.Selected += meStartDanceMusicSelected;
            meChooseDanceMusic.HelpText = "Get your groove on!";
            MenuEntries.Add(meChooseDanceMusic);

            meAddAvatar = new MenuEntry("Avatars");
            meAddAvatar.Selected += meAddAvatarSelected;
            // Uses the same cap that meAddAvatarSelected subtracts the current avatar count from.
            meAddAvatar.HelpText = "Place up to " + GLOBALS.iMaxAvatarsOnScreen.ToString() + " total avatars in the scene!";
            MenuEntries.Add(meAddAvatar);

            meDanceFloor = new MenuEntry(string.Empty);
            meDanceFloor.HelpText = "Choose where the avatars will dance";
            meDanceFloor.Text = "Dance Floor";
            meDanceFloor.Selected += meDanceFloorSelected;
            MenuEntries.Add(meDanceFloor);

            meMixItUp = new MenuEntry("Mix It Up");
            meMixItUp.Selected += meMixItUpSelected;
            meMixItUp.HelpText = "Randomize avatars' locations and dance moves";
            MenuEntries.Add(meMixItUp);
            
            meSynchronizeDancers = new MenuEntry("Synchronize");
            meSynchronizeDancers.Selected += meSynchronizeDancersSelected;
            meSynchronizeDancers.HelpText = "Synchronize all avatars' dance moves.";
            MenuEntries.Add(meSynchronizeDancers);

            // The placeholder text is replaced by UpdateDynamicMenuText at the end of InitMenu.
            meDanceSpeed = new MenuEntry("Uninitialized");
            meDanceSpeed.Selected += meDanceSpeedSelected;
            meDanceSpeed.SmallIncrease += meDanceSpeedSmallIncrease;
            meDanceSpeed.SmallDecrease += meDanceSpeedSmallDecrease;
            meDanceSpeed.HelpText = "Slow down or speed up the music";
            MenuEntries.Add(meDanceSpeed);

            // Not added to MenuEntries here; its handlers work on m_iCustomMusicDanceSpeed instead
            // of the canned speed table.
            meDanceSpeedCustomMusic = new MenuEntry("Uninitialized");
            meDanceSpeedCustomMusic.Selected += meDanceSpeedCustomMusicSelected;
            meDanceSpeedCustomMusic.SmallIncrease += meDanceSpeedCustomMusicSmallIncrease;
            meDanceSpeedCustomMusic.SmallDecrease += meDanceSpeedCustomMusicSmallDecrease;
            meDanceSpeedCustomMusic.HelpText = "Adjust animation speed to your own music";

            meSettings = new MenuEntry(GLOBALS.szOptionsMenuName);
            meSettings.HelpText = "Conform " + GLOBALS.szGameName + " to your preferences";
            meSettings.Selected += meSettingsSelected;
            MenuEntries.Add(meSettings);

            meExit = new MenuEntry("Exit");
            meExit.Selected += meExitSelected;
            meExit.HelpText = "Exit to the Xbox 360 Dashboard";
            MenuEntries.Add(meExit);

            if (TrialMode.IsTrialMode)
            {
                meBuyScreen = new MenuEntry("Purchase Full Version");
                meBuyScreen.Selected += meBuyScreenTestSelected;
                meBuyScreen.HelpText = "More dances!  More music!  More arenas!";
                MenuEntries.Add(meBuyScreen);

            }
            // Runs while m_SceneManagerDance is still null; m_bIsCustomMusic is false at this
            // point, so only the canned branch runs, and that branch checks for null.
            UpdateDynamicMenuText();

        }
        #endregion

        #region Dynamic Text Updating

        /// <summary>
        /// Builds the speed bar shown on the speed entry: fill fraction = custom speed /
        /// GLOBALS.iMaxDanceSpeedCustom. For example, with a maximum of 200 and a speed of 100, the
        /// bar is half full. Draw calls this every frame.
        /// </summary>
        private void TagSpeedMenuEntry()
        {
            float fLength = 0.0f;

            if (m_bIsCustomMusic)
            {
                fLength = (float)m_iCustomMusicDanceSpeed / GLOBALS.iMaxDanceSpeedCustom;
            }
            else
            {
                // don't want to use canned music speed here, because negative speed 
                // values are used to go backward.
                fLength = (float)m_iCustomMusicDanceSpeed / GLOBALS.iMaxDanceSpeedCustom;
            }

            // One shared bar object goes on both speed entries, so whichever entry is in the menu
            // shows the same fill.
            MENUENTRYISBAR entryisbar = new MENUENTRYISBAR(fLength, GLOBALS.vSpeedBarSize, GLOBALS.cSpeedBarBackground, Color.White);

            meDanceSpeed.Tag = entryisbar;
            meDanceSpeedCustomMusic.Tag = entryisbar;
        }

        /// <summary>
        /// Rewrites the label of the speed entry for the current music source and sets the
        /// trial-locked entries' Enabled flags; call it after any change to speed, frame-step mode,
        /// music source or trial status.
        /// </summary>
        private void UpdateDynamicMenuText()
        {
            string szPartialString = "Speed: ";
            string szFrameStepText = "< Frame Step >";
            string szPausedText = "< Paused >";

            if (m_bIsCustomMusic)
            {
                // Unlike the canned branch, this has no null check: custom mode is only entered
                // through SwitchCustomMusicOnOff, whose callers run once the scene exists.
                if (m_SceneManagerDance.InFrameAdvanceMode())
                {
                    meDanceSpeedCustomMusic.Text = szPartialString + szFrameStepText;
                }
                else
                {
                    if (m_iCustomMusicDanceSpeed == 0)
                    {
                        meDanceSpeedCustomMusic.Text = szPartialString + szPausedText;
                    }
                    else
                    {
                        // A custom speed of 80 gives "Speed: < 80% >"; 0 shows the paused text
                        // instead.
                        meDanceSpeedCustomMusic.Text = szPartialString + "< " + m_iCustomMusicDanceSpeed.ToString() + "% >";
                    }
                }
            }
            else
            {
                if (m_SceneManagerDance != null && m_SceneManagerDance.InFrameAdvanceMode())
                {
                    meDanceSpeed.Text = szPartialString + szFrameStepText;
                }
                else
                {
                    // A table value of 0 means paused; a negative table value is printed with its
                    // sign.
                    if (GLOBALS.iDanceSpeedsCannedMusic[m_iDanceSpeedMenuIndex] == 0)
                    {
                        meDanceSpeed.Text = szPartialString + szPausedText;
                    }
                    else
                    {
                        meDanceSpeed.Text = szPartialString + "< " + GLOBALS.iDanceSpeedsCannedMusic[m_iDanceSpeedMenuIndex].ToString() + "% >";
                    }
                }
            }                
            
            TagSpeedMenuEntry();

            // Trial disables these entries; their handlers also check trial status and post the
            // buy screen.
            if (TrialMode.IsTrialMode)
            {
                meBoogie.Enabled = false;
                meAddAvatar.Enabled = false;
                meSynchronizeDancers.Enabled = false;
                meMixItUp.Enabled = false;
                meDanceFloor.Enabled = false;
            }
            else
            {
                meBoogie.Enabled = true;
                meAddAvatar.Enabled = true;
                meSynchronizeDancers.Enabled = true;
                meMixItUp.Enabled = true;
                meDanceFloor.Enabled = true;
            }

        }

        /// <summary>
        /// Applies GLOBALS.Options.cct to the scene. Both orbit types also call
        /// InitiateCameraMoveInterestOnly, and any other type is only set. Called after the options
        /// screen and after the stick-click auto-orbit toggle.
        /// </summary>
        private void ChangeCameraControlTypeBasedOnOptions()
        {
            m_SceneManagerDance.SetCameraControlType(GLOBALS.Options.cct);
            switch(GLOBALS.Options.cct)
            {
                case CameraControlType.OrbitManual:
                {
                    m_SceneManagerDance.InitiateCameraMoveInterestOnly();
                    break;
                }
                case CameraControlType.OrbitAuto:
                {
                    m_SceneManagerDance.InitiateCameraMoveInterestOnly();
                    break;
                }
                default:
                {
                    break;
                }
            }
        }
        #endregion

        #region Animation, Speed, & Music 

        /// <summary>
        /// Lets Update spot the frame on which the screen becomes active again; starts true, so the
        /// very first frame does not count as re-entry.
        /// </summary>
        bool m_bWasActiveLastUpdate = true;

        /// <summary>
        /// Custom-music animation speed in percent, where 100 is normal and 0 is paused;
        /// ChangeDanceSpeedCustomMusicAndUpdateMenuText keeps it within
        /// iMinDanceSpeedCustom..iMaxDanceSpeedCustom.
        /// </summary>
        int m_iCustomMusicDanceSpeed = 100;

        /// <summary>
        /// Stores the percentage and hands the scene a multiplier of 0.01 times it, so 150 becomes
        /// 1.5. With bAdjustPlayState, 0 moves to Paused and anything else to Dancing. Unlike the
        /// canned version, it sets no Pitch variable.
        /// </summary>
        private void SetDanceSpeedCustomMusic(int iCustomAnimationSpeed, bool bAdjustPlayState)
        {
            m_iCustomMusicDanceSpeed = iCustomAnimationSpeed;
            m_SceneManagerDance.SetDanceAnimationSpeed(0.01f * m_iCustomMusicDanceSpeed);

            if (bAdjustPlayState)
            {
                if (m_iCustomMusicDanceSpeed == 0)
                {
                    SetDanceState(DanceState.Paused);
                }
                else
                {
                    SetDanceState(DanceState.Dancing);
                }
            }

        }

        /// <summary>
        /// Converts a table percentage to an animation multiplier and a cue pitch. Pitch is the
        /// absolute multiplier with a floor of 0.5: -25 gives -0.25 for the animation and pitch
        /// 0.5, while 150 gives 1.5 for both. At 0, pitch is left as it was and only a pause is
        /// requested.
        /// </summary>
        private void SetDanceSpeedCannedMusic(int iSpeed, bool bAdjustPlayState)
        {
            float fPct = iSpeed/100.0f;
            m_SceneManagerDance.SetDanceAnimationSpeed(fPct);

            // Abs because negative speeds run the animation backward, while pitch needs a positive
            // value.
            float fPitch = System.Math.Abs(fPct);
            if (fPitch < 0.5f) fPitch = 0.5f;

            if (iSpeed == 0)
            {
                if (bAdjustPlayState)
                {
                    SetDanceState(DanceState.Paused);
                }
            }
            else
            {
                SharedSounds.SetGlobalVariable("Pitch", fPitch);

                if (bAdjustPlayState)
                {
                    SetDanceState(DanceState.Dancing);
                }
            }

        }

        /// <summary>
        /// Puts every avatar on a dance and restarts playback at the default speed for the current
        /// source. The state first goes to WaitingForPlay so that the speed setter's move to
        /// Dancing counts as a change and starts animations. That start reads the field m_bMixItUp
        /// rather than the bMixItUp argument, so callers set the field first when the two should
        /// match.
        /// </summary>
        private void AskEveryoneToDance(int iDanceIndex, bool bOverride, bool bMixItUp)
        {
            string szDanceName = GLOBALS.SharedAnimations.m_FullAnimationData[iDanceIndex].szName;

            SetDanceState(DanceState.WaitingForPlay);
            if (bMixItUp)
            {
                m_SceneManagerDance.SetRandomDanceAnimationsAtRandomTimes();
            }
            else
            {
                m_SceneManagerDance.SetDanceAnimation(ALL, false, bOverride, szDanceName, true);
            }
            // Either branch resets the speed to its default and requests Dancing, or Paused if the
            // default is 0.
            if (m_bIsCustomMusic)
            {
                m_iCustomMusicDanceSpeed = GLOBALS.iDefaultDanceSpeedCustom;
                SetDanceSpeedCustomMusic(m_iCustomMusicDanceSpeed, true);
            }
            else
            {
                m_iDanceSpeedMenuIndex = GLOBALS.iDefaultDanceSpeedCannedIndex;
                SetDanceSpeedCannedMusic(GLOBALS.iDanceSpeedsCannedMusic[GLOBALS.iDefaultDanceSpeedCannedIndex], true);
            }
            UpdateDynamicMenuText();

        }

        void SetMixItUp(bool bMixItUp)
        {
            m_bMixItUp = bMixItUp;
        }

        /// <summary>
        /// Because of Conditional, calls to this method are only compiled where
        /// SUPPRESS_STARTUP_DANCING is defined; without the define at the top of this file, every
        /// call would vanish and the flag would stay false.
        /// </summary>
        [Conditional("SUPPRESS_STARTUP_DANCING")]
        void SetSuppressDancingToCustomMusic(bool b)
        {
            m_bSuppressDancingToCustomMusic = b;
        }

        void TryToPlay(Song s)
        {
            MediaPlayer.Play(s);
        }
        /// <summary>
        /// An empty collection gets a message box instead of playback; by then the caller has
        /// already switched to custom mode.
        /// </summary>
        void TryToPlay (SongCollection sc)
        {
            if (sc.Count != 0)
            {
                MediaPlayer.Play(sc);
            }
            else
            {
                ScreenManager.AddScreen(new MessageBoxScreen("There are no songs in this collection."), null);
            }
        }

        #endregion

        #region Menu Handlers
        /// <summary>
        /// Rebuilds the dance floor: clears all avatars, adds 10 to 14 new ones, starts a canned
        /// track and sets everyone dancing. Each call flips between one shared move and a random
        /// move per avatar. Trial users get the buy screen, and Guide-controlled playback gets a
        /// warning instead.
        /// </summary>
        void meBoogieSelected(object sender, PlayerIndexEventArgs e)
        {
            // -- If we're in a trial, instead show buy screen
            if (TrialMode.IsTrialMode)
            {
                HELPER.PostBuyScreen(ScreenManager, e.PlayerIndex);
                return;
            }

            if (!MediaPlayer.GameHasControl)
            {
                ScreenManager.AddScreen(new MessageBoxScreen(GLOBALS.szGuideWarning), null);
                return;
            }

            m_SceneManagerDance.RemoveAllAvatars();

            int CurrentAvatarCount = m_SceneManagerDance.GetAvatarNamesForMenu().Count;

            int iOpenSlots = -1;
            // Next() % 5 is 0..4, so the count is 10..14; for example, a remainder of 3 gives 13
            // avatars.
            iOpenSlots = (HELPER.m_Random.Next() % 5) + 10;

            int iChosenDanceIndex = NONE;
            // With a single animation, the loop below could never find an index different from the
            // playing one, so index 0 is taken directly.
            if (GLOBALS.SharedAnimations.m_FullAnimationData.Count == 1)
            {
                iChosenDanceIndex = 0;
            }
            else
            {
                do
                {
                    iChosenDanceIndex = HELPER.GetRandomDanceAnimationInt();
                }
                while (iChosenDanceIndex == m_iCurrentlyPlayingCannedMusic);
            }
            if (iOpenSlots > 0)
            {
                for (int i = 0; i < iOpenSlots; i++)
                {
                    string s = null;
                    if (m_bBoogieMixItUp)
                    {
                        s = HELPER.GetRandomDanceAnimationString();
                    }
                    else
                    {
                        s = GLOBALS.SharedAnimations.m_FullAnimationData[iChosenDanceIndex].szName;
                    }

                    // At or above the threshold, each new avatar redraws the loading screen with a
                    // counter such as "3/13", because all avatars are created within this one
                    // handler.
                    if (iOpenSlots >= GLOBALS.iShowCreatingAvatarsScreenThreshhold)
                    {
                        string szProgress = (i + 1).ToString() + '/' + iOpenSlots.ToString();
                        HELPER.RenderLoadingScreen(ScreenManager.SpriteBatch, GLOBALS.szCreatingAvatars, szProgress);
                    }


                    m_SceneManagerDance.AddAvatar(RANDOM, true, new GenericAnimation(HELPER.GetRandomStandAnimation(), true), new GenericAnimation(s, true));
                }

            }
            if (MediaPlayer.GameHasControl)
            {
                PlayCannedMusic(iChosenDanceIndex);

            }

            // Sets the field before AskEveryoneToDance, because the dance start inside it reads
            // m_bMixItUp.
            SetMixItUp(m_bBoogieMixItUp);
            AskEveryoneToDance(iChosenDanceIndex, true, m_bBoogieMixItUp);

            m_bBoogieMixItUp = !m_bBoogieMixItUp;

        }

        /// <summary>
        /// Stops any current cue, which also resets pitch, then leaves custom mode before recording
        /// and playing the new cue, so m_MusicCue holds only one playing cue at a time.
        /// </summary>
        void PlayCannedMusic(int iIndex)
        {
            StopCannedMusic();
            SwitchCustomMusicOnOff(false);
            m_iCurrentlyPlayingCannedMusic = iIndex;
            PlayMusic(GLOBALS.SharedAnimations.m_FullAnimationData[m_iCurrentlyPlayingCannedMusic].szCueName);
        }

        /// <summary>
        /// Handles the music chooser. ChoiceIndices[0] is NONE on cancel, -2 for custom music with
        /// a Song or SongCollection in UserObject, and otherwise an index into the canned tracks.
        /// Trial users get the buy screen for custom music and for canned indices at or beyond
        /// GLOBALS.iNumTrialSongs, and indices past SharedAnimations.Count are ignored.
        /// </summary>
        private void StartSpecificDanceMusicScreenHandler(Object sender, NestedMenuChoiceEventArgs a)
        {
            if (a.ChoiceIndices[0] != NONE)
            {
                if (a.ChoiceIndices[0] == -2)
                {
                    if (TrialMode.IsTrialMode)
                    {
                        HELPER.PostBuyScreen(ScreenManager, (PlayerIndex)a.PlayerIndex);
                        return;
                    }

                    if (!MediaPlayer.GameHasControl)
                    {
                        ScreenManager.AddScreen(new MessageBoxScreen(GLOBALS.szGuideWarning), null);
                        return;
                    }

                    if (a.UserObject is Song)
                    {
                        SwitchCustomMusicOnOff(true);

                        TryToPlay((Song)a.UserObject);
                        // A single song sets WaitingForLoudness itself; the collection branch
                        // relies on SwitchCustomMusicOnOff or ActiveSongChanged to do that.
                        SetDanceState(DanceState.WaitingForLoudness);
                    }
                    else if (a.UserObject is SongCollection)
                    {
                        SwitchCustomMusicOnOff(true);
                        TryToPlay((SongCollection)(a.UserObject));
                    }

                }
                else
                {
                    // -- Last canned music choice is only there for first-time trial users!
                    if (((a.ChoiceIndices[0] >= GLOBALS.iNumTrialSongs) && (TrialMode.IsTrialMode)))
                    {
                        HELPER.PostBuyScreen(ScreenManager, (PlayerIndex)a.PlayerIndex);
                        return;
                    }
                    
                    if (a.ChoiceIndices[0] < GLOBALS.SharedAnimations.Count)
                    {
                        if (!MediaPlayer.GameHasControl)
                        {
                            ScreenManager.AddScreen(new MessageBoxScreen(GLOBALS.szGuideWarning), null);
                            return;
                        }
                        SetMixItUp(false);
                        AskEveryoneToDance(a.ChoiceIndices[0], true, m_bMixItUp);
                        PlayCannedMusic(a.ChoiceIndices[0]);
                    }
                }
            }
        }
        /// <summary>
        /// Opens the dance chooser; the result arrives in StartSpecificDanceMusicScreenHandler.
        /// </summary>
        void meStartDanceMusicSelected(object sender, PlayerIndexEventArgs e)
        {
            DanceChoicesScreen d = new DanceChoicesScreen("Start Dance");
            d.MenuItemsChosen += StartSpecificDanceMusicScreenHandler;

            ScreenManager.AddScreen(d, e.PlayerIndex); 
        }

        /// <summary>
        /// ChoiceIndex maps straight into m_FullAnimationData, because the list was built with one
        /// entry per animation in that order. Every avatar gets the same move and starts it
        /// together.
        /// </summary>
        private void SynchronizeDancersHandler(Object sender, GenericMenuChoiceEventArgs a)
        {
            if (a.ChoiceIndex != NONE)
            {
                string szDanceAnimation = GLOBALS.SharedAnimations.m_FullAnimationData[a.ChoiceIndex].szName;

                SetMixItUp(false);
                m_SceneManagerDance.SetDanceAnimation(ALL, false, true, szDanceAnimation, true);
                m_SceneManagerDance.StartDanceAnimation(ALL, false);
            }
        }

        /// <summary>
        /// The sync and custom-music checks run before any entry is added; failing either returns
        /// without showing the list.
        /// </summary>
        void meSynchronizeDancersSelected(object sender, PlayerIndexEventArgs e)
        {
            PopListOfChoicesScreen d = new PopListOfChoicesScreen("Synchronize To Dance Move");
            if (!PossibleToSyncOrDesyncAvatars(e)) return;

            if (PrecludedFromDancingToCustomMusic()) return;

            foreach (FullAnimation fa in GLOBALS.SharedAnimations.m_FullAnimationData)
            {
                d.AddMenuEntry(fa.szMenuName, fa.szMenuHelpText);
            }
            d.MenuItemChosen += SynchronizeDancersHandler;

            ScreenManager.AddScreen(d, null);
        }

        /// <summary>
        /// Places four avatars, or only one in trial, each standing and holding animation 0 as its
        /// dance.
        /// </summary>
        private void AddRandomAvatars()
        {
            for (int i = 0; i < 4; i++)
            {
                GenericAnimation StandAnimation = new GenericAnimation(HELPER.GetRandomStandAnimation(), true);
                GenericAnimation DanceAnimation = new GenericAnimation(GLOBALS.SharedAnimations.m_FullAnimationData[0].szName, true);

                m_SceneManagerDance.AddAvatar(RANDOM, false, StandAnimation, DanceAnimation);
                if (TrialMode.IsTrialMode) break;
            }
        }

        /// <summary>
        /// ChoiceIndices holds, in order, the avatar choice, the dance choice and the count, and
        /// all three are saved to GLOBALS to preselect next time. Dance choice 0 uses the playing
        /// canned dance, or entry 0 if none is playing. Choice 1 draws a random dance for each
        /// avatar, and higher values are offset by the two random entries: choice 4 maps to
        /// m_FullAnimationData[2].
        /// </summary>
        void AddAvatarForReal(Object sender, NestedMenuChoiceEventArgs a)
        {
            GLOBALS.iLastAvatarAddChoice = a.ChoiceIndices[0];
            GLOBALS.iLastAvatarAddDanceChoice = a.ChoiceIndices[1];
            GLOBALS.iLastAvatarCountChoice = a.ChoiceIndices[2];


            int iAvatarChoice = a.ChoiceIndices[0];
            int iDanceChoice = a.ChoiceIndices[1];
            int iAvatarCount = a.ChoiceIndices[2];

            for (int i = 0; i < iAvatarCount; i++)
            {
                string szDanceAnimation;
                if (iDanceChoice == 0)
                {
                    int iStartAvatarsWith;
                    if (m_iCurrentlyPlayingCannedMusic != NONE)
                    {
                        iStartAvatarsWith = m_iCurrentlyPlayingCannedMusic;
                    }
                    else
                    {
                        iStartAvatarsWith = 0;
                    }
                    szDanceAnimation = GLOBALS.SharedAnimations.m_FullAnimationData[iStartAvatarsWith].szName;
                }
                else if (iDanceChoice == 1)
                {
                    szDanceAnimation = HELPER.GetRandomDanceAnimationString();
                }
                else
                {
                    // -2 because of the 2 "randoms" prepended to the list
                    szDanceAnimation = GLOBALS.SharedAnimations.m_FullAnimationData[iDanceChoice - 2].szName;
                }

                if (iAvatarCount >= GLOBALS.iShowCreatingAvatarsScreenThreshhold)
                {
                    string szProgress = (i + 1).ToString() + '/' + iAvatarCount.ToString();
                    // instead show header of loading screen while avatars are displayed
                    HELPER.RenderLoadingScreen(ScreenManager.SpriteBatch, GLOBALS.szCreatingAvatars, szProgress);
                }

                int iNewIndex;
                // A null UserObject means a random avatar; otherwise it must be an
                // AvatarDescription.
                if (a.UserObject == null)
                {
                    iNewIndex = m_SceneManagerDance.AddAvatar(RANDOM, true, new GenericAnimation(HELPER.GetRandomStandAnimation(), true), new GenericAnimation(szDanceAnimation, true));
                }
                else
                {
                    AvatarDescription ad = (AvatarDescription)(a.UserObject);
                    iNewIndex = m_SceneManagerDance.AddAvatar(ad, true, new GenericAnimation(HELPER.GetRandomStandAnimation(), true), new GenericAnimation(szDanceAnimation, true));

                }

                // When music is playing or paused, each new avatar starts its dance at once, so it
                // joins in instead of standing idle.
                if (m_DanceState == DanceState.Dancing || m_DanceState == DanceState.Paused)
                {
                    m_SceneManagerDance.StartDanceAnimation(iNewIndex, m_bMixItUp);
                }
            }

        }

        /// <summary>
        /// A string UserObject means "remove all avatars"; otherwise anything but a cancelled
        /// choice adds avatars.
        /// </summary>
        void AddAvatarHandler(Object sender, NestedMenuChoiceEventArgs a)
        {
            if (a.UserObject is string)
            {
                m_SceneManagerDance.RemoveAllAvatars();
            }
            else if (a.ChoiceIndices[0] != NONE)
            {
                AddAvatarForReal(sender, a);
            }
        }

        void meAddAvatarSelected(object sender, PlayerIndexEventArgs e)
        {
            if (TrialMode.IsTrialMode)
            {
                HELPER.PostBuyScreen(ScreenManager, e.PlayerIndex);
                return;
            }

            int CurrentAvatarCount = m_SceneManagerDance.GetAvatarNamesForMenu().Count;
            
            // Open slots are the on-screen cap minus avatars already placed; with a cap of 20 and
            // 3 placed, the chooser offers up to 17.
            int iOpenSpotCount = GLOBALS.iMaxAvatarsOnScreen - CurrentAvatarCount;

            AddAvatarChoices aac = new AddAvatarChoices("Avatars", iOpenSpotCount);
            aac.MenuItemsChosen += AddAvatarHandler;
            aac.SetInitialSelection(GLOBALS.iLastAvatarAddChoice);

            ScreenManager.AddScreen(aac, null);

        }
        #endregion

        /// <summary>
        /// Moves to the next dance floor, wrapping at the end of the list: with three floors, index
        /// 2 becomes 0. It saves the choice, resets GLOBALS.Options.PictureMode to default and
        /// loads the new scene in place.
        /// </summary>
        private void meDanceFloorSelected(object sender, PlayerIndexEventArgs e)
        {
            if (Guide.IsTrialMode)
            {
                HELPER.PostBuyScreen(ScreenManager, e.PlayerIndex);
                return;
            }

            // handle rollover
            m_iDanceFloor = GLOBALS.Options.iDanceFloor;
            m_iDanceFloor++;
            if (m_iDanceFloor >= GLOBALS.szDanceFloors.Length)
                m_iDanceFloor = 0;

            // persist state
            GLOBALS.Options.iDanceFloor = m_iDanceFloor;
            GLOBALS.Options.PictureMode = GLOBALS.PictureMode.Default;
            GLOBALS.Options.Save();

            m_SceneManagerDance.LoadNewScene(GLOBALS.szDanceFloorScenePath + GLOBALS.szDanceFloors[m_iDanceFloor]);

            UpdateDynamicMenuText();
        }

        /// <summary>
        /// Reapplies the table speed at the current index; the play state is only changed while
        /// music is active, so this never starts dancing from WaitingForPlay or WaitingForLoudness.
        /// </summary>
        private void ActuallySetDanceSpeedCannedAndUpdateMenuText()
        {
            bool bMusicActive = m_DanceState == DanceState.Dancing || m_DanceState == DanceState.Paused;
            SetDanceSpeedCannedMusic(GLOBALS.iDanceSpeedsCannedMusic[m_iDanceSpeedMenuIndex], bMusicActive);

            UpdateDynamicMenuText();
        }

        /// <summary>
        /// Selecting the speed entry either leaves frame-step mode or reapplies the current table
        /// speed.
        /// </summary>
        private void meDanceSpeedSelected(object sender, PlayerIndexEventArgs e)
        {
            // select off will throw us back into real-time no matter what them menu status
            if (m_SceneManagerDance.InFrameAdvanceMode())
            {
                TurnOffFrameAdvanceMode();
            }
            else
            {
                ActuallySetDanceSpeedCannedAndUpdateMenuText();
            }

        }

        /// <summary>
        /// Trial users are stopped at GLOBALS.iMaxTrialDanceSpeedCannedIndex; past it they get the
        /// buy screen. The index otherwise stops at the last table entry.
        /// </summary>
        private void meDanceSpeedSmallIncrease(object sender, PlayerIndexEventArgs e)
        {
            if (TrialMode.IsTrialMode && (m_iDanceSpeedMenuIndex + 1 > GLOBALS.iMaxTrialDanceSpeedCannedIndex))
            {
                HELPER.PostBuyScreen(ScreenManager, e.PlayerIndex);
                return;
            }

            bool bMusicActive = m_DanceState == DanceState.Dancing || m_DanceState == DanceState.Paused;
            m_iDanceSpeedMenuIndex++;
            if (m_iDanceSpeedMenuIndex >= GLOBALS.iDanceSpeedsCannedMusic.Length)
            {
                m_iDanceSpeedMenuIndex = GLOBALS.iDanceSpeedsCannedMusic.Length - 1;
            }

            SetDanceSpeedCannedMusic(GLOBALS.iDanceSpeedsCannedMusic[m_iDanceSpeedMenuIndex], bMusicActive);
            UpdateDynamicMenuText();
        }

        /// <summary>
        /// The index stops at 0, the first table entry.
        /// </summary>
        private void meDanceSpeedSmallDecrease(object sender, PlayerIndexEventArgs e)
        {
            bool bMusicActive = m_DanceState == DanceState.Dancing || m_DanceState == DanceState.Paused;
            m_iDanceSpeedMenuIndex--;
            if (m_iDanceSpeedMenuIndex < 0)
                m_iDanceSpeedMenuIndex = 0;

            SetDanceSpeedCannedMusic(GLOBALS.iDanceSpeedsCannedMusic[m_iDanceSpeedMenuIndex], bMusicActive);
            UpdateDynamicMenuText();

        }

        /// <summary>
        /// Clamps to the custom range before applying, then always updates the play state, so a
        /// result of 0 pauses and any other value dances.
        /// </summary>
        private void ChangeDanceSpeedCustomMusicAndUpdateMenuText(int iValue)
        {
            m_iCustomMusicDanceSpeed = iValue;
            if (m_iCustomMusicDanceSpeed > GLOBALS.iMaxDanceSpeedCustom)
            {
                m_iCustomMusicDanceSpeed = GLOBALS.iMaxDanceSpeedCustom;
            }
            else if (m_iCustomMusicDanceSpeed < GLOBALS.iMinDanceSpeedCustom)
            {
                m_iCustomMusicDanceSpeed = GLOBALS.iMinDanceSpeedCustom;
            }
            SetDanceSpeedCustomMusic(m_iCustomMusicDanceSpeed, true);
            UpdateDynamicMenuText();
        }

        /// <summary>
        /// Selecting the custom speed entry does nothing unless frame-step mode is on, in which
        /// case it leaves that mode.
        /// </summary>
        private void meDanceSpeedCustomMusicSelected(object sender, PlayerIndexEventArgs e)
        {
            if (m_SceneManagerDance.InFrameAdvanceMode())
            {
                TurnOffFrameAdvanceMode();
            }
        }

        /// <summary>
        /// In trial, a step that would pass GLOBALS.iMaxTrialDanceSpeedCustom shows the buy screen
        /// instead of changing speed.
        /// </summary>
        private void meDanceSpeedCustomMusicSmallIncrease(object sender, PlayerIndexEventArgs e)
        {
            if (TrialMode.IsTrialMode && (m_iCustomMusicDanceSpeed + GLOBALS.iCustomDanceSpeedGranularity > GLOBALS.iMaxTrialDanceSpeedCustom) )
            {
                HELPER.PostBuyScreen(ScreenManager, e.PlayerIndex);
                return;
            }
            ChangeDanceSpeedCustomMusicAndUpdateMenuText(m_iCustomMusicDanceSpeed + GLOBALS.iCustomDanceSpeedGranularity);
        }

        private void meDanceSpeedCustomMusicSmallDecrease(object sender, PlayerIndexEventArgs e)
        {
            ChangeDanceSpeedCustomMusicAndUpdateMenuText(m_iCustomMusicDanceSpeed - GLOBALS.iCustomDanceSpeedGranularity);
        }

        /// <summary>
        /// Returns true only in the full version, while Dancing, with at least two avatars; each
        /// failure shows its own screen and returns false.
        /// </summary>
        private bool PossibleToSyncOrDesyncAvatars(PlayerIndexEventArgs e)
        {
            if (TrialMode.IsTrialMode)
            {
                HELPER.PostBuyScreen(ScreenManager, e.PlayerIndex);
                return false;
            }

            if (m_DanceState != DanceState.Dancing)
            {
                ScreenManager.AddScreen(new MessageBoxScreen("Get some dance music goin' first!"), null);
                return false;
            }
            if (m_SceneManagerDance.GetAvatarNamesForMenu().Count < 2)
            {
                ScreenManager.AddScreen(new MessageBoxScreen("This option is only useful with multiple avatars.\n" +
                                                                    "Add some avatars to your scene via the\n" +
                                                                    "\"Avatars\" menu option!"), null);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Scatters the avatars and gives each a random move at a random time, after the same
        /// checks as Synchronize.
        /// </summary>
        private void meMixItUpSelected(object sender, PlayerIndexEventArgs e)
        {
            if (!PossibleToSyncOrDesyncAvatars(e)) return;
            if (PrecludedFromDancingToCustomMusic()) return;
            
            SetMixItUp(true);
            m_SceneManagerDance.RandomlyPlaceAvatarsOnScreen();
            m_SceneManagerDance.SetRandomDanceAnimationsAtRandomTimes();
        }

        /// <summary>
        /// Callback for the options screen: reapplies shuffle, camera type and field of view right
        /// away, so option changes take effect without reloading the scene.
        /// </summary>
        private void meSettingsSelected(object sender, System.EventArgs e)
        {
            // nasty but workable solution to make these changes immediately without
            // having to restart the level.  Doesn't work well any other way because
            // the sub-menu is popped in this class here.

            MediaPlayer.IsShuffled = GLOBALS.Options.bShuffleCustomMusic;
            ChangeCameraControlTypeBasedOnOptions();
            m_SceneManagerDance.SetCameraFieldOfView(GLOBALS.Options.iFieldOfView);
        }

        /// <summary>
        /// Opens the options screen and hooks its MenuItemChosen event to the callback above.
        /// </summary>
        private void meSettingsSelected(object sender, PlayerIndexEventArgs e)
        {
            OptionsMenuScreen omscreen = new OptionsMenuScreen();
            omscreen.MenuItemChosen += meSettingsSelected;
            ScreenManager.AddScreen(omscreen, null);
        }

        /// <summary>
        /// Opens the marketplace for the pressing controller; a message box explains when that
        /// controller's profile cannot buy.
        /// </summary>
        private void meBuyScreenTestSelected(object sender, PlayerIndexEventArgs e)
        {
            if (TrialMode.IsTrialMode)
            {
                if (!HELPER.ShowMarketplaceUIForSignedInGamerOrNot(e.PlayerIndex))
                {
                    ScreenManager.AddScreen(new MessageBoxScreen("Sorry, this controller's profile\ncannot purchase content"), e.PlayerIndex);
                }
            }
        }

        private void meHideMenuSelected(object sender, PlayerIndexEventArgs e)
        {
            m_MenuVisibilityState.SetState(MenuVisibilityState.Invisible);
        }

        private void meMessageBoxTestSelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new MessageBoxScreen("Test is a test message!"), e.PlayerIndex);
        }

        /// <summary>
        /// Choice 0 is "Resume Dancing" and returns; any other choice that isn't NONE exits the
        /// game.
        /// </summary>
        private void ExitGameHandler(Object sender, GenericMenuChoiceEventArgs a)
        {
            if (a.ChoiceIndex != NONE)
            {
                if (a.ChoiceIndex == 0)
                {
                    return;
                }
                GLOBALS.Game.Exit();

            }
        }

        /// <summary>
        /// Pushes the two-entry exit list; in trial, the buy screen is pushed after it.
        /// </summary>
        private void PopExitGameMenu(System.Object sender, PlayerIndex p)
        {
            PopListOfChoicesScreen d = new PopListOfChoicesScreen("Exit");
            d.AddMenuEntry("Resume Dancing", "Get Back To The Dance Floor", null);
            d.AddMenuEntry("Exit To Dashboard", "Exit To The Xbox 360 Dashboard", null);
            
            d.MenuItemChosen += ExitGameHandler;
            ScreenManager.AddScreen(d, p);

            // do this afterwards!
            if (TrialMode.IsTrialMode)
            {
                HELPER.PostBuyScreen(ScreenManager, p);
            }
        }

        private void meExitSelected(object sender, PlayerIndexEventArgs e)
        {
            PopExitGameMenu(sender, e.PlayerIndex);
        }
        #region Base Class Overrides

        /// <summary>
        /// Creates the shared animations, sounds and options (defaults if loading fails), which
        /// DeferredInit and the menus rely on. ResetElapsedTime keeps the loading time from
        /// counting as one long frame.
        /// </summary>
        public override void LoadContent()
        {
            GLOBALS.SharedAnimations = new SharedAnimations();
            GLOBALS.SharedAnimations.Initialize(ScreenManager);
            SharedSounds.LoadContent(GLOBALS.ContentManager);
            
            GLOBALS.Options = new OPTIONS();

            bool bOptionsLoadResult = GLOBALS.Options.Load();
            if (!bOptionsLoadResult)
            {
                GLOBALS.Options.SetDefaults();
            }

            MediaPlayer.IsShuffled = GLOBALS.Options.bShuffleCustomMusic;  
            ScreenManager.Game.ResetElapsedTime();
       }

        public override void UnloadContent()
        {
            StopCannedMusic();
        }

        /// <summary>
        /// Stops and drops the current cue if there is one, and always resets pitch to 1.0, so a
        /// speed set for one track does not carry over to the next.
        /// </summary>
        private void StopCannedMusic()
        {
            if (m_MusicCue != null)
            {
                m_MusicCue.Stop(AudioStopOptions.AsAuthored);
                m_MusicCue = null;
            }
            SharedSounds.SetGlobalVariable("Pitch", 1.0f);
        }

        /// <summary>
        /// Keeps the cue so it can be paused, resumed and stopped later; it replaces m_MusicCue
        /// without stopping the old cue, so callers stop first.
        /// </summary>
        private void PlayMusic(string szCueName)
        {
            m_MusicCue = SharedSounds.GetCue(szCueName);
            m_MusicCue.Play();
         }

        /// <summary>
        /// Leaves frame-step mode by restoring the default speed for the current source. Frame-step
        /// mode left the state Paused, so the resulting move to Dancing disables frame advance and
        /// resumes the music.
        /// </summary>
        private void TurnOffFrameAdvanceMode()
        {
           if (m_bIsCustomMusic)
            {
                m_iCustomMusicDanceSpeed = GLOBALS.iDefaultDanceSpeedCustom;
                ChangeDanceSpeedCustomMusicAndUpdateMenuText(m_iCustomMusicDanceSpeed);
            }
            else
            {
                m_iDanceSpeedMenuIndex = GLOBALS.iDefaultDanceSpeedCannedIndex;
                ActuallySetDanceSpeedCannedAndUpdateMenuText();
            }
        }

        /// <summary>
        /// Passes the step command to the scene, then sets speed 0 with a state change, which moves
        /// to Paused and pauses the cue or media player. Forward and Backward step one frame while
        /// paused; DoNothing only enters the mode.
        /// </summary>
        private void SetFrameAdvanceMode(FRAMEADVANCECOMMAND Command)
        {

            m_SceneManagerDance.SetFrameAdvanceMode(Command);
            if (m_bIsCustomMusic)
            {
                SetDanceSpeedCustomMusic(0, true);
            }
            else
            {
                SetDanceSpeedCannedMusic(0, true);
            }
        }
        #endregion
        #region Music state

        /// <summary>
        /// eventhander: gets fired when a new song starts to play
        /// </summary>
        void ActiveSongChanged(object sender, System.EventArgs e)
        {
            // In custom mode, every newly active song restarts the wait for loudness before
            // avatars dance.
            if (m_bIsCustomMusic && MediaPlayer.Queue.ActiveSong != null)
            {
                // need to wait for sound to play
                SetDanceState(DanceState.WaitingForLoudness);
            }
        }

        /// <summary>
        /// eventhander: gets fired when a media state is changed (e.g. resume play)
        /// </summary>
        void MediaStateChanged(object sender, EventArgs e)
        {
            // Maps media player states onto dance states: Paused to Paused, Stopped to
            // WaitingForPlay, and Playing to WaitingForLoudness unless already Dancing, so a
            // resume never interrupts a dance in progress.
            if (m_bIsCustomMusic)
            {
                switch (MediaPlayer.State)
                {
                    case MediaState.Paused:
                        SetDanceState(DanceState.Paused);
                        break;
                    case MediaState.Playing:
                        // -- If state is playing wait until song is louder than some threshold
                        if (m_DanceState != DanceState.Dancing)
                        {
                            SetDanceState(DanceState.WaitingForLoudness);
                        }
                        break;
                    case MediaState.Stopped:
                        SetDanceState(DanceState.WaitingForPlay);
                        break;
                }
                m_PreviousMediaState = MediaPlayer.State;
            }
        }

        /// <summary>
        /// Central dance state machine. Each case runs its side effect only when the requested
        /// state differs from m_DanceState. The new state is always stored at the end, even when
        /// the Dancing case is left early because dancing is precluded.
        /// </summary>
        private void SetDanceState(DanceState p_DanceState)
        {
            switch (p_DanceState)
            {
                case DanceState.WaitingForPlay:
                    {
                        if (m_DanceState != DanceState.WaitingForPlay)
                        {
                            m_SceneManagerDance.StartIdleAnimation(ALL);
                        }
                        break;
                    }
                case DanceState.Yawning:
                    {
                        if (m_DanceState != DanceState.Yawning)
                        {
                            m_SceneManagerDance.StartIdleAnimation(ALL);
                        }
                        break;
                    }
                case DanceState.Dancing:
                    {
                        if (m_DanceState != DanceState.Dancing)
                        {
                            // This break leaves the switch, so the state is recorded as Dancing
                            // although no animation is started or resumed.
                            if (PrecludedFromDancingToCustomMusic()) break;
                   
                            // Frame advance is only turned off when the speed for the current
                            // source is nonzero.
                            if (m_bIsCustomMusic && m_iCustomMusicDanceSpeed != 0)
                            {
                                m_SceneManagerDance.DisableFrameAdvanceMode();
                            }
                            if (!m_bIsCustomMusic && GLOBALS.iDanceSpeedsCannedMusic[m_iDanceSpeedMenuIndex] != 0)
                            {
                                m_SceneManagerDance.DisableFrameAdvanceMode();
                            }

                            // Coming from Paused, only the paused music resumes; from any other
                            // state, every avatar's dance animation is started.
                            if (m_DanceState == DanceState.Paused)
                            {
                                if (m_bIsCustomMusic)
                                {
                                    if (m_bIsCustomMusic)
                                    {
                                        MediaPlayer.Resume();
                                    }
                                }
                                else
                                {
                                    if ((m_MusicCue != null) && m_MusicCue.IsPaused)
                                    {
                                        m_MusicCue.Resume();
                                    }
                                }
                            }
                            else
                            {
                                m_SceneManagerDance.StartDanceAnimation(ALL, m_bMixItUp);
                                if (m_bMixItUp) break;
                            }
                        }
                        break;
                    }
                case DanceState.WaitingForLoudness:
                    {
                        if (m_DanceState != DanceState.WaitingForLoudness)
                        {
                            m_SceneManagerDance.StartIdleAnimation(ALL);
                        }
                        break;
                    }
                // Pausing stops the music source in use: the media player in custom mode,
                // otherwise the cue if there is one.
                case DanceState.Paused:
                    {
                        if (m_DanceState != DanceState.Paused)
                        {
                            // --  change states
                            if (m_bIsCustomMusic)
                            {
                                MediaPlayer.Pause();
                            }
                            else
                            {
                                if (m_MusicCue != null)
                                {
                                    m_MusicCue.Pause();
                                }
                            }
                        }
                        break;
                    }
            }

            m_DanceState = p_DanceState;
        }

        /// <summary>
        /// Switches the music source; does nothing if already in the requested mode, and turning
        /// custom music on is refused in trial. On: clears the canned track, stops the cue, swaps
        /// in the custom speed entry, applies the stored custom speed without changing state, then
        /// waits for loudness. Off: stops the media player, resets both speeds to defaults, applies
        /// the canned default and swaps the entry back.
        /// </summary>
        private void SwitchCustomMusicOnOff(bool bIsCustomMusic)
        {
            if (bIsCustomMusic != m_bIsCustomMusic)
            {
                if (bIsCustomMusic)
                {
                    if (!TrialMode.IsTrialMode)
                    {
                        m_bIsCustomMusic = bIsCustomMusic;
                        m_iCurrentlyPlayingCannedMusic = NONE;
                        m_iDanceSpeedMenuIndex = GLOBALS.iDefaultDanceSpeedCannedIndex;
                        StopCannedMusic();

                        // IndexOf finds the slot meDanceSpeed occupies. The swap keeps the menu
                        // position, and the two entries are only exchanged here in matched pairs,
                        // so the one being replaced is always in the list.
                        int iTempIndex = MenuEntries.IndexOf(meDanceSpeed);
                        MenuEntries[iTempIndex] = meDanceSpeedCustomMusic;
                        // Runs after m_bIsCustomMusic is set, so the label goes to the custom
                        // entry just swapped in.
                        UpdateDynamicMenuText();
                        SetDanceSpeedCustomMusic(m_iCustomMusicDanceSpeed, false);
                        SetDanceState(DanceState.WaitingForLoudness);
                    }
                }
                else
                {
                    m_bIsCustomMusic = bIsCustomMusic;
                    MediaPlayer.Stop();
                    m_iCustomMusicDanceSpeed = GLOBALS.iDefaultDanceSpeedCustom;
                    m_iDanceSpeedMenuIndex = GLOBALS.iDefaultDanceSpeedCannedIndex;
                    SetDanceSpeedCannedMusic(GLOBALS.iDanceSpeedsCannedMusic[m_iDanceSpeedMenuIndex], false);

                    int iTempIndex = MenuEntries.IndexOf(meDanceSpeedCustomMusic);
                    MenuEntries[iTempIndex] = meDanceSpeed;
                    UpdateDynamicMenuText();
                }
            }
        }

        #endregion

        /// <summary>
        /// True only while the Guide owns playback and either the game is a trial or suppression is
        /// on; with the game in control, nothing is precluded.
        /// </summary>
        bool PrecludedFromDancingToCustomMusic()
        {
            if(!MediaPlayer.GameHasControl)
            {
                if (TrialMode.IsTrialMode) return true;

                if(m_bSuppressDancingToCustomMusic) return true;
            }
            return false;
        }

        /// <summary>
        /// Detects edges in media control by comparing the cached flag with the live one; does
        /// nothing until the screen is Active. On loss, trial shows a one-time message and idles,
        /// while full version shows a one-time note and switches to custom music. On regain, it
        /// returns to canned mode, idles and clears suppression.
        /// </summary>
        private void HandleGameBeingInControl()
        {
            if (m_InitializationState != InitializationState.Active) return;
            if (m_bGameHasControl && !MediaPlayer.GameHasControl)
            {
                // game just lost control
                if (TrialMode.IsTrialMode)
                {
                    if (!m_bAlreadyPoppedCustomMusicDialog)
                    {
                        ScreenManager.AddScreen(new MessageBoxScreen(
                            "You have chosen to play custom music\n" +
                            "via the Xbox 360 Guide. Avatars can\n" +
                            "dance to custom music in the full version\n" +
                            " of " + GLOBALS.szGameName + "."), null);
                        m_bAlreadyPoppedCustomMusicDialog = true;
                    }
                    SetDanceState(DanceState.WaitingForPlay);
                }
                else
                {
                    if (!m_bAlreadyPoppedNoVolumeDataDialog)
                    {
                        ScreenManager.AddScreen(new MessageBoxScreen(
                            "Note that when dancing to music played\n" +
                            "via the guide, avatars will dance continuously\n" +
                            "and not react to it.  For avatars to\n" +
                            "respond to custom music, it must be played via\n" +
                            GLOBALS.szGameName + "'s menus."), null);
                        m_bAlreadyPoppedNoVolumeDataDialog = true;

                    }
                    SwitchCustomMusicOnOff(true);
                    // SwitchCustomMusicOnOff only sets this state when it actually switches modes;
                    // this call also covers being in custom mode already.
                    SetDanceState(DanceState.WaitingForLoudness);
                }
            }
            else if (!m_bGameHasControl && MediaPlayer.GameHasControl)
            {
                // game just regained control
                SwitchCustomMusicOnOff(false);
                SetDanceState(DanceState.WaitingForPlay);
                SetSuppressDancingToCustomMusic(false);                
            }
            if(MediaPlayer.GameHasControl)
            {
                m_bAlreadyPoppedCustomMusicDialog = false;
            }
            // The cache is refreshed last, so the next call sees only new changes.
            m_bGameHasControl = MediaPlayer.GameHasControl;
        }

        /// <summary>
        /// Starts and stops dancing from the current loudness, with a gap between the two
        /// thresholds so small swings do not toggle the state. With thresholds of 20 and 5, a
        /// volume above 0.2 starts dancing, below 0.05 stops it, and anything in between keeps the
        /// current state.
        /// </summary>
        private void UpdateAnimationsBasedOnVizData()
        {
            if (m_bIsCustomMusic)
            {
                float fVol = HELPER.Volume();
                if (m_DanceState == DanceState.WaitingForLoudness && fVol > 0.01f * GLOBALS.iVolumeThreshholdHighDefault)
                {
                    SetDanceState(DanceState.Dancing);
                }
                if (m_DanceState == DanceState.Dancing && fVol < 0.01f * GLOBALS.iVolumeThreshholdLowDefault)
                {
                    SetDanceState(DanceState.WaitingForLoudness);
                }
            }
        }

        /// <summary>
        /// Control is checked first so the music source is settled before loudness is judged.
        /// </summary>
        void HandleChangesInMusic()
        {
            HandleGameBeingInControl();
            UpdateAnimationsBasedOnVizData();
 
        }

        /// <summary>
        /// When TrialMode reports a change, removes the buy entry and resets the selection to the
        /// first entry. Setting m_bGameHasControl to true makes Guide playback register as a fresh
        /// loss, so the full-version path can take over custom music.
        /// </summary>
        void HandleTrialModeChanged()
        {
            if (TrialMode.HandleTrialModeChanged())
            {
                // remove buy screen menu item
                MenuEntries.Remove(meBuyScreen);
                selectedEntry = 0;

                if (m_bIsCustomMusic || (!m_bGameHasControl))
                {
                    m_bGameHasControl = true;
                    HandleChangesInMusic();
                }
                UpdateDynamicMenuText();

            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // DeferredInit moves the state on, so this runs only on the first Update.
            if (m_InitializationState == InitializationState.WaitingForDeferredInit)
            {
                DeferredInit();
            }


            // if we are re-entering this screen from coming fresh out of the intro song,
            // set the flag to HANDLE not thinking the entire screen has moved ( we're building
            // the screen content while the intro logo screen animates )
            if (!m_bWasActiveLastUpdate && IsActive)
            {
                // On the frame the screen becomes active again, the menu is made visible.
                m_MenuVisibilityState.SetState(MenuVisibilityState.Visible);
            }
            m_bWasActiveLastUpdate = IsActive;

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);


            // While another screen is active, such as the startup prompt or a submenu, the scene,
            // music checks and trial check are frozen.
            if (!IsActive) return;

            m_SceneManagerDance.Update(gameTime);
            HandleChangesInMusic();

            HandleTrialModeChanged();
        }

        void HandleDisconnections(InputState input)
        {
        }

        /// <summary>
        /// True for a new press of A, B, Y, the D-pad or an arrow key; left-stick directions also
        /// count, except in FreeRoam camera mode.
        /// </summary>
        bool CheckForRelevantButtonPressed(InputState input)
        {
            PlayerIndex p;
            bool bRetVal = false;

            if ( (input.IsNewButtonPress(Buttons.A, ControllingPlayer, out p))          ||
                 (input.IsNewButtonPress(Buttons.B, ControllingPlayer, out p))          ||
                 (input.IsNewButtonPress(Buttons.Y, ControllingPlayer, out p))          ||
                 (input.IsNewButtonPress(Buttons.DPadDown, ControllingPlayer, out p))   ||
                 (input.IsNewButtonPress(Buttons.DPadLeft, ControllingPlayer, out p))   ||
                 (input.IsNewButtonPress(Buttons.DPadRight, ControllingPlayer, out p))  ||
                 (input.IsNewButtonPress(Buttons.DPadUp, ControllingPlayer, out p))     ||
                 (input.IsNewKeyPress(Keys.Up, ControllingPlayer, out p)) || (input.IsNewKeyPress(Keys.Down, ControllingPlayer, out p)) ||
                 (input.IsNewKeyPress(Keys.Left, ControllingPlayer, out p)) || (input.IsNewKeyPress(Keys.Right, ControllingPlayer, out p)) )
            {
                bRetVal = true;
            }

            // only if not free-roaming
            if (GLOBALS.Options.cct != CameraControlType.FreeRoam)
            {

                if ((input.IsNewButtonPress(Buttons.LeftThumbstickDown, ControllingPlayer, out p)) ||
                    (input.IsNewButtonPress(Buttons.LeftThumbstickUp, ControllingPlayer, out p)) ||
                     (input.IsNewButtonPress(Buttons.LeftThumbstickLeft, ControllingPlayer, out p)) ||
                     (input.IsNewButtonPress(Buttons.LeftThumbstickRight, ControllingPlayer, out p)))
                {
                    bRetVal = true;
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Lets the scene take its input first and filters out the buttons it returns. A relevant
        /// press shows the menu; if the menu was hidden, that press only reveals it. A new B press
        /// skips every branch below, including the base menu input. Back or Escape opens the exit
        /// list, Y hides the menu, X toggles frame step, the shoulder buttons step frames or change
        /// tracks, and a stick click toggles auto-orbit.
        /// </summary>
        private void HandleControllerInput(InputState input)
        {
            PlayerIndex p;
            Buttons BreakOut = m_SceneManagerDance.HandleInput(input);

            HELPER.FilterInputState(BreakOut, input);

            bool bPopExitMenu = false;

            if (CheckForRelevantButtonPressed(input))
            {
                MenuVisibilityState s = m_MenuVisibilityState.GetState();
                m_MenuVisibilityState.SetState(MenuVisibilityState.Visible);
                // Returning here consumes the press that revealed the menu, so it does not also
                // act on a menu entry.
                if (s == MenuVisibilityState.Invisible) return;
            }

            if (!input.IsNewButtonPress(Buttons.B, ControllingPlayer, out p))
            {
                if (input.IsNewButtonPress(Buttons.Back, ControllingPlayer, out p) || input.IsNewKeyPress(Keys.Escape, ControllingPlayer, out p))
                {
                    bPopExitMenu = true;
                }
                else if (input.IsNewButtonPress(Buttons.Y, ControllingPlayer, out p))
                {
                    m_MenuVisibilityState.SetState(MenuVisibilityState.Invisible);
                }
                else if (input.IsNewButtonPress(Buttons.X, ControllingPlayer, out p))
                {
                    if (m_SceneManagerDance.InFrameAdvanceMode())
                    {
                        TurnOffFrameAdvanceMode();
                    }
                    else
                    {
                        SetFrameAdvanceMode(FRAMEADVANCECOMMAND.DoNothing);
                    }

                    UpdateDynamicMenuText();
                }
                else if (input.IsNewButtonPress(Buttons.RightShoulder, ControllingPlayer, out p))
                {
                    // In frame step, the shoulder button advances one frame; otherwise custom
                    // music skips to the next song and canned music enters frame-step mode.
                    if (m_SceneManagerDance.InFrameAdvanceMode())
                    {
                        SetFrameAdvanceMode(FRAMEADVANCECOMMAND.Forward);
                    }
                    else
                    {
                        // only do canned music or rendering-only groundwork here
                        if (m_bIsCustomMusic)
                        {
                            MediaPlayer.MoveNext();
                        }
                        else
                        {
                            SetFrameAdvanceMode(FRAMEADVANCECOMMAND.DoNothing);
                        }
                    }
                    UpdateDynamicMenuText();
                }
                else if (input.IsNewButtonPress(Buttons.LeftShoulder, ControllingPlayer, out p))
                {

                    if (m_SceneManagerDance.InFrameAdvanceMode())
                    {
                        SetFrameAdvanceMode(FRAMEADVANCECOMMAND.Backward);
                    }
                    else
                    {
                        // only do canned music or rendering-only groundwork here
                        if (m_bIsCustomMusic)
                        {
                            MediaPlayer.MovePrevious();
                        }
                        else
                        {
                            SetFrameAdvanceMode(FRAMEADVANCECOMMAND.DoNothing);

                        }
                    }
                    UpdateDynamicMenuText();
                }
                else if (input.IsNewButtonPress(Buttons.RightStick, ControllingPlayer, out p) || input.IsNewButtonPress(Buttons.LeftStick, ControllingPlayer, out p))
                {
                    // Toggles auto-orbit: the first click remembers the current type and switches
                    // to OrbitAuto, and the next click restores the remembered type.
                    if (GLOBALS.Options.cct == CameraControlType.OrbitAuto)
                    {
                        // toggle back to last non-auto-orbit camera control type
                        GLOBALS.Options.cct = m_LastNonAutoOrbitCCT;
                    }
                    else
                    {
                        m_LastNonAutoOrbitCCT = GLOBALS.Options.cct;
                        GLOBALS.Options.cct = CameraControlType.OrbitAuto;
                    }
                    ChangeCameraControlTypeBasedOnOptions();
                }
                else
                {
                    base.HandleInput(input);
                }
            }
            if (bPopExitMenu)
            {
                // p is the player found by the Back or Escape test.
                PopExitGameMenu(this, p);
            }

            // enable all buttons and sticks in input state
            input.EnableButtons();
        }

        public override void HandleInput(InputState input)
        {
            HandleControllerInput(input);
        }

        /// <summary>
        /// Draws button hints only while the menu is visible: one for leaving auto-orbit and three
        /// for frame-step controls; nothing is drawn when no hint applies.
        /// </summary>
        public void DrawHelp()
        {
            List<TEXTUREANDSTRING> HelpNames = new List<TEXTUREANDSTRING>();
            if (m_MenuVisibilityState.GetState() == MenuVisibilityState.Invisible) return;

            if (GLOBALS.Options.cct == CameraControlType.OrbitAuto)
            {
                HelpNames.Add(new TEXTUREANDSTRING(SharedGraphics.m_RStickClick, "Exit Auto-Orbit"));
            }

            if (m_SceneManagerDance != null && m_SceneManagerDance.InFrameAdvanceMode())
            {
                HelpNames.Add(new TEXTUREANDSTRING(SharedGraphics.m_texButtonX, "Exit Frame-Step"));
                HelpNames.Add(new TEXTUREANDSTRING(SharedGraphics.m_texButtonLeftShoulder, "Previous Frame"));
                HelpNames.Add(new TEXTUREANDSTRING(SharedGraphics.m_texButtonRightShoulder, "Next Frame"));
            }

            if (HelpNames.Count == 0) return;

            float fButtonWidth = GLOBALS.fStandardHelpGlyphButtonSize;
            float fTextScale = 0.2f;
            
            HELPER.DrawHelpGlyphs(ScreenManager.SpriteBatch, HelpNames, fButtonWidth, fTextScale, GetAlphaAsFloat());
        }

        /// <summary>
        /// Draws the logo with the screen's transition alpha, so it fades with the menu.
        /// </summary>
        private void DrawLogo(SpriteBatch spriteBatch)
        {
            Color c = Color.White;
            c.A = GetAlphaAsByte(); 

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            HELPER.DrawSprite(spriteBatch, SharedGraphics.m_Logo, GLOBALS.fLogoSize, GLOBALS.vLogo, 0.0f, SpriteEffects.None, c);

            spriteBatch.End();

        }


        public override void Draw(GameTime gameTime)
        {
            // The scene is drawn only once Active; before that it may not exist yet, and the
            // startup prompt covers the screen.
            if (m_InitializationState == InitializationState.Active)
            {
                // draw 3d content that does not accept GLOBALS.spriteBatch nesting
                m_SceneManagerDance.Draw(gameTime, ScreenManager.SpriteBatch);
            }

            // Refreshes the speed bar each frame before the base class draws the menu entries.
            TagSpeedMenuEntry();

            base.Draw(gameTime);

            DrawLogo(ScreenManager.SpriteBatch);

            DrawHelp();
            // While the screen is transitioning, the back buffer is darkened to match its fade.
            if (TransitionPosition > 0)
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
        }

    }
}
