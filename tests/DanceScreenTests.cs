/*
 * Drives the running game through its DanceScreen menus with simulated pad and key presses, and
 * checks the results by reading private fields through reflection. Each test begins where the
 * constructor leaves it: the startup prompt declined with B, the DanceScreen active and the
 * trial's purchase entry present. Dispose turns the trial back on and reloads a fresh screen, so a
 * test that turns the trial off or changes options does not affect later tests. The helpers build
 * on one another: MoveTo and Choose pick entries, Shown and Back wait for screens to open or
 * close, and Moves feeds AssertDancing, which checks that the cue and every avatar's dance agree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SCENEMANAGEMENT;
using Xunit;

namespace GameStateManagement.Tests
{
    /// <summary>
    /// DanceScreen's menus as the game joins them: the startup prompt, Boogie!, Music, Avatars,
    /// Mix It Up and Synchronize, Speed, Options, Exit and the trial's buy screen. Entries are
    /// picked with the d-pad and A. Each test leaves a fresh trial DanceScreen (one avatar, no
    /// music), as the game has after its start and a "no" to the prompt.
    /// </summary>
    public class DanceScreenTests : IDisposable
    {
        /// <summary>
        /// Reflection flags for fields a test writes directly, private or public.
        /// </summary>
        const BindingFlags ANY = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

        public DanceScreenTests()
        {
            GameHarness.Dance();
            // A PlayMusicScreen on top is the startup prompt; B declines it, so the avatars stand
            // and no music plays.
            if (GameHarness.Get(() => GameHarness.Top<PlayMusicScreen>()) != null)
            {
                GameHarness.Press(Buttons.B);
            }
            // No test presses anything before the DanceScreen is active again.
            GameHarness.FramesUntil(() => GameHarness.Top<DanceScreen>().IsActive);
            if (!GameHarness.Entries().Exists(e => e.Text == "Purchase Full Version"))
            {
                Dispose(); // a trial change took the entry off: start as the game starts
            }
        }

        /// <summary>The trial back on (the cached state too, as the new screen starts in it).</summary>
        public void Dispose()
        {
            // Both flags are set in one step on the game side, because the DanceScreen that Fresh
            // builds reads the cached flag and must find it already true.
            GameHarness.Do(() => { Guide.SimulateTrialMode = true; TrialMode.DidTrialModeChange(); });
            Fresh();
            // Declines the new screen's music prompt, giving the trial screen with no music.
            GameHarness.Press(Buttons.B);
            GameHarness.FramesUntil(() => GameHarness.Top<DanceScreen>().IsActive);
        }

        static DanceScreen Dance
        {
            get { return GameHarness.Get(() => GameHarness.Top<DanceScreen>()); }
        }

        static DanceState State
        {
            // Always reads the DanceScreen currently on top, so a call after Fresh sees the new
            // screen, not the old one.
            get { return GameHarness.Get(() => (DanceState)GameHarness.Field(Dance, "m_DanceState")); }
        }

        static Cue Cue
        {
            // Null until music starts, as the startup test checks after declining the prompt.
            get { return GameHarness.Get(() => (Cue)GameHarness.Field(Dance, "m_MusicCue")); }
        }

        static List<AvatarFrame> Dancers()
        {
            // The list is copied, so frames that later add or remove avatars do not change a list
            // a test already holds.
            return GameHarness.Get(() => new List<AvatarFrame>((List<AvatarFrame>)GameHarness.Field(GameHarness.Field(Dance, "m_SceneManagerDance"), "m_AvatarFrame")));
        }

        /// <summary>The dance each avatar plays (-1 while it stands) and where it is in it.</summary>
        static List<(int iDance, TimeSpan t)> Moves()
        {
            return GameHarness.Get(() => Dancers().Select(af =>
            {
                object w = GameHarness.Field(af, "m_AvatarWrapperCustom");
                // An avatar counts as dancing only while its wrapper plays a Custom source;
                // otherwise it reports -1 and zero time, which AssertDancing rejects.
                if ((AnimationSource)GameHarness.Field(w, "currentSource") != AnimationSource.Custom) return (-1, TimeSpan.Zero);
                return ((int)GameHarness.Field(w, "iCurrentAnimationIndex"), ((CustomAvatarAnimation.CustomAvatarAnimationPlayer)GameHarness.Field(w, "CurrentCustomAnimation")).CurrentPosition);
            }).ToList());
        }

        static string CueOf(int iDance)
        {
            // Dance and song share indices: the cue for song i is the cue named in dance i's
            // animation data.
            return GLOBALS.SharedAnimations.m_FullAnimationData[iDance].szCueName;
        }

        static void Trial(bool bTrial)
        {
            GameHarness.Do(() => Guide.SimulateTrialMode = bTrial);
            // Steps frames until TrialMode reports the new value, so later checks never see the
            // old one.
            GameHarness.FramesUntil(() => TrialMode.IsTrialMode == bTrial);
        }

        /// <summary>A new DanceScreen loaded as InitialLoadingScreen loads it, up to its prompt.</summary>
        static void Fresh()
        {
            // Starts the new DanceScreen through LoadingScreen.Load, then waits with a longer
            // limit until the startup music prompt is active.
            GameHarness.Do(() => LoadingScreen.Load(GameHarness.Screens, true, null, new DanceScreen()));
            GameHarness.FramesUntil(() => GameHarness.TopScreen() is PlayMusicScreen && GameHarness.TopScreen().ScreenState == ScreenState.Active, 3000);
        }


        /// <summary>Waits for the top menu to show an entry starting with szEntry and moves to it
        /// with the d-pad (a first press only wakes a faded dance menu).</summary>
        static void MoveTo(string szEntry)
        {
            // The index is looked up first, because Find waits until the entry is shown.
            int iEntry = GameHarness.Find(e => e.Text.StartsWith(szEntry));
            // Only the DanceScreen's own menu fades, so a submenu pushed over it is moved through
            // directly.
            if (GameHarness.Get(GameHarness.TopScreen) is DanceScreen)
            {
                GameHarness.Press(Buttons.B);
            }
            GameHarness.MoveTo(iEntry);
        }

        /// <summary>
        /// Each name is picked on whatever menu the previous A opened, so Choose("Music", "The
        /// Sway") goes into the Music submenu and plays a song.
        /// </summary>
        static void Choose(params string[] entries)
        {
            foreach (string szEntry in entries)
            {
                MoveTo(szEntry);
                GameHarness.Press(Buttons.A);
            }
        }

        static T Shown<T>() where T : GameScreen
        {
            // Returns the top screen typed, so tests can read its private fields.
            GameHarness.FramesUntil(() => GameHarness.TopScreen() is T);
            return GameHarness.Get(() => (T)GameHarness.TopScreen());
        }

        /// <summary>Closes the top screen with B and steps until it is gone.</summary>
        static void Back()
        {
            // Holds the screen instance rather than its type, so the wait ends when that instance
            // leaves, even if another screen of the same type opens.
            GameScreen top = GameHarness.Get(GameHarness.TopScreen);
            GameHarness.Press(Buttons.B);
            GameHarness.FramesUntil(() => !GameHarness.Screens.GetScreens().Contains(top));
        }

        /// <summary>
        /// Sentinel for AssertDancing, kept apart from the real dance indices and from -1, which
        /// Moves uses for a standing avatar.
        /// </summary>
        const int MIXED = -2;

        /// <summary>The cue of dance iCue plays, and every avatar dances iDance from the same
        /// moment, or its own dance from its own moment (MIXED).</summary>
        static void AssertDancing(int iCue, int iDance)
        {
            List<(int iDance, TimeSpan t)> moves = Moves();
            Assert.Equal(DanceState.Dancing, State);
            Assert.Equal(CueOf(iCue), Cue.Name);
            Assert.True(Cue.IsPlaying);
            // No avatar may be standing in either mode.
            Assert.DoesNotContain(-1, moves.Select(m => m.iDance));
            if (iDance != MIXED)
            {
                Assert.All(moves, m => Assert.Equal(iDance, m.iDance));
                // A shared dance means one shared position: three avatars all at 2.5 s give a
                // single distinct time.
                Assert.Single(moves.Select(m => m.t).Distinct());
            }
            else
            {
                // Mixed dancers need at least two distinct positions, so a single avatar always
                // fails this check.
                Assert.True(moves.Select(m => m.t).Distinct().Count() > 1, "dancers at random times");
            }
        }

        static void PlaySong(string szMenuName)
        {
            Choose("Music", szMenuName);
            // Waits for the choices screen to close, so the next Choose acts on the DanceScreen
            // itself.
            GameHarness.FramesUntil(() => GameHarness.Top<DanceChoicesScreen>() == null);
        }

        /// <summary>On the "How Many?" page: the count, moved right and left, is added.</summary>
        static int AddCount(int iRight = 0, int iLeft = 0)
        {
            // The count entry is wrapped in < and >; all right presses come first, then the left
            // presses.
            MoveTo("<");
            for (int i = 0; i < iRight + iLeft; i++)
            {
                GameHarness.Press(i < iRight ? Buttons.DPadRight : Buttons.DPadLeft);
            }
            // Read after the presses, so this is the value that A confirms: the text "<5>" trims
            // to 5, and int.Parse accepts spaces around the number.
            int iCount = int.Parse(GameHarness.Entries()[0].Text.Trim('<', '>'));
            GameHarness.Press(Buttons.A);
            // Waits for the add-avatar pages to close before the caller counts the avatars.
            GameHarness.FramesUntil(() => GameHarness.Top<AddAvatarChoices>() == null);
            return iCount;
        }

        [Fact]
        public void StartupPromptYesDancesToTheFirstSongAndNoLeavesThemStanding()
        {
            Trial(false);
            Fresh();
            // The full version starts with four avatars and the trial with one.
            Assert.Equal(4, Dancers().Count);
            GameHarness.Press(Buttons.B);
            Assert.Null(Cue);
            Assert.All(Moves(), m => Assert.Equal(-1, m.iDance));
            Trial(true);
            Fresh();
            Assert.Single(Dancers());
            // Enter on the keyboard accepts the prompt, which starts dance 0 to cue 0.
            Key(Keys.Enter);
            AssertDancing(0, 0);
        }

        [Fact]
        public void BoogieBringsTenToFourteenDancersToANewSongAlternatingSharedAndMixedMoves()
        {
            Trial(false);
            // The first Boogie uses the flag read here and each Boogie flips it, so two rounds
            // check shared moves and mixed moves in either order.
            bool bMix = GameHarness.Get(() => (bool)GameHarness.Field(Dance, "m_bBoogieMixItUp"));
            string szLastCue = null;
            for (int i = 0; i < 2; i++, bMix = !bMix)
            {
                Choose("Boogie!");
                Assert.InRange(Dancers().Count, 10, 14);
                // Each Boogie must change the song; on the first round the null never matches.
                Assert.NotEqual(szLastCue, Cue.Name);
                szLastCue = Cue.Name;
                int iSong = GameHarness.Get(() => (int)GameHarness.Field(Dance, "m_iCurrentlyPlayingCannedMusic"));
                AssertDancing(iSong, bMix ? MIXED : iSong);
            }
        }

        [Fact]
        public void MusicPlaysEachDancesCueAndTheTrialOnlyTheFirstTwo()
        {
            Choose("Music");
            // Five entries, and the trial enables only the first two.
            Assert.Equal(new[] { true, true, false, false, false }, GameHarness.Entries().Select(e => e.Enabled));
            Choose("The Sway");
            GameHarness.FramesUntil(() => GameHarness.Top<DanceChoicesScreen>() == null);
            AssertDancing(1, 1);
            Choose("Music", "The Robot");
            // A locked song opens the buy screen; closing it leaves song 1 still playing.
            Shown<BuyScreen>();
            Back();
            Assert.Equal(CueOf(1), Cue.Name);
            Trial(false);
            for (int i = 0; i < 4; i++)
            {
                Choose("Music");
                Assert.All(GameHarness.Entries(), e => Assert.True(e.Enabled));
                if (i == 0)
                {
                    // backing out of the player's own music leaves the list as it was
                    Choose("[Browse");
                    Shown<PlayCustomMusicChoicesScreen>();
                    Back();
                }
                // Full version: songs 0 to 3, each chosen by its menu name, must play cue i with
                // every avatar dancing dance i.
                Choose(GLOBALS.SharedAnimations.m_FullAnimationData[i].szMenuName);
                GameHarness.FramesUntil(() => GameHarness.Top<DanceChoicesScreen>() == null);
                AssertDancing(i, i);
            }
        }

        [Fact]
        public void ChooseAvatarTurnsTheCarouselShowsInfoAndAddsThePickWithItsDanceAndCount()
        {
            Trial(false);
            PlaySong("The Bounce");
            int iBefore = Dancers().Count;
            Choose("Avatars", "Choose Avatar...");
            AddAvatarPickAvatar pick = Shown<AddAvatarPickAvatar>();
            // Reads the carousel's frames again on every call, so a turn shows up as frames moving
            // between slots.
            Func<AvatarFrame[]> slots = () => GameHarness.Get(() => (AvatarFrame[])GameHarness.Field(pick, "m_AvatarFrame"));
            AvatarFrame left = slots()[0];
            GameHarness.Press(Buttons.DPadRight);
            // One right press moves the frame from slot 0 to slot 1.
            Assert.Same(left, slots()[1]);
            GameHarness.Press(Buttons.Y);
            Shown<InfoScreen>();
            Back();
            // Taken before A, so every added avatar can be compared byte for byte with the pick.
            byte[] chosen = left.AvatarDescription.Description;
            GameHarness.Press(Buttons.A);
            Choose("The Robot");
            int iCount = AddCount(1);
            List<AvatarFrame> now = Dancers();
            // New avatars are added after the existing ones, so the first iBefore entries are the
            // old dancers.
            Assert.Equal(iBefore + iCount, now.Count);
            Assert.All(now.Skip(iBefore), af => Assert.Equal(chosen, af.AvatarDescription.Description));
            // Index 2 is The Robot, the dance chosen for the added avatars.
            Assert.All(Moves().Skip(iBefore), m => Assert.Equal(2, m.iDance));
        }

        [Fact]
        public void AddRandomAvatarsStopsAtFiftyAndRemoveAllEmptiesTheFloor()
        {
            Trial(false);
            Choose("Avatars", "Remove All Avatars");
            GameHarness.FramesUntil(() => GameHarness.Top<AddAvatarChoices>() == null);
            Assert.Empty(Dancers());
            Choose("Avatars", "Add Random Avatars", "Dance To The Music");
            // Sixty rights push the count to the limit of 50 and four lefts take off one each: 50
            // - 4 = 46.
            Assert.Equal(46, AddCount(60, 4));
            Assert.Equal(46, Dancers().Count);
            GLOBALS.iLastAvatarCountChoice = -1; // no count chosen yet, as on the game's first add
            Choose("Avatars", "Add Random Avatars", "Dance To The Music");
            // With no earlier choice the page shows 4, which brings the floor to exactly 50.
            Assert.Equal(4, AddCount());
            Assert.Equal(50, Dancers().Count);
            Choose("Avatars", "Add Random Avatars");
            // At 50 avatars the add is refused with a message box and the count stays the same.
            Shown<MessageBoxScreen>();
            Back();
            Assert.Equal(50, Dancers().Count);
            Choose("Avatars", "Remove All Avatars");
            GameHarness.FramesUntil(() => GameHarness.Top<AddAvatarChoices>() == null);
            Assert.Empty(Dancers());
        }

        [Fact]
        public void MixItUpAndSynchronizeNeedDancingAndTwoAvatars()
        {
            Trial(false);
            Choose("Mix It Up");
            // Mix It Up with no dancing and Synchronize with a single avatar each give a message
            // box.
            Shown<MessageBoxScreen>();
            Back();
            PlaySong("The Bounce");
            Choose("Synchronize");
            Shown<MessageBoxScreen>();
            Back();
            Choose("Avatars", "Add Random Avatars", "Dance To The Music");
            AddCount();
            Choose("Synchronize", "The Shuffle");
            GameHarness.Frames(2);
            // Synchronize keeps The Bounce's cue 0 and puts every avatar on dance 3 at one shared
            // time; the two frames let the change take effect.
            AssertDancing(0, 3);
            List<Vector3> before = Dancers().Select(af => af.Position).ToList();
            Choose("Mix It Up");
            AssertDancing(0, MIXED);
            // Mix It Up also moves every avatar to a spot no avatar held before.
            Assert.All(Dancers().Select(af => af.Position), v => Assert.DoesNotContain(v, before));
        }

        static void AssertSpeed(int iSpeed)
        {
            // The selected entry's text: 120 reads "Speed: < 120% >", and 0 reads "Speed: < Paused
            // >".
            Assert.Equal(iSpeed == 0 ? "Speed: < Paused >" : "Speed: < " + iSpeed + "% >", GameHarness.Entries()[GameHarness.Selected()].Text);
            // The scene's animation speed is the percent over 100, so -30 gives -0.3, checked to
            // three decimal places.
            Assert.Equal(iSpeed / 100f, GameHarness.Get(() => (float)GameHarness.Field(GameHarness.Field(Dance, "m_SceneManagerDance"), "m_fAnimationSpeed")), 3);
            Assert.Equal(iSpeed == 0 ? DanceState.Paused : DanceState.Dancing, State);
            Assert.Equal(iSpeed == 0, Cue.IsPaused);
            if (iSpeed != 0)
            {
                // the playing sound's pitch on the next frame, through the "Pitch" curve: 0.5 .. 1 .. 2 to -1 .. 0 .. +1
                GameHarness.Frames(1);
                // Examples: 80 gives 0.8 and then -0.4; 150 gives 1.5 and then 0.5; -30 gives 0.3,
                // raised to 0.5, and then -1.
                float fPitch = Math.Max(0.5f, Math.Abs(iSpeed) / 100f);
                Assert.Equal(fPitch < 1 ? (fPitch - 1) * 2 : fPitch - 1, GameHarness.Get(() => ((SoundEffectInstance)GameHarness.Field(GameHarness.Field(Cue, "_curSound"), "_wave")).Pitch), 3);
            }
        }

        [Fact]
        public void SpeedGoesFromMinus100To200InTensWithPitchFollowingAndTheTrialStopsAt150()
        {
            PlaySong("The Bounce");
            MoveTo("Speed");
            // A fresh song starts at 100, so five rights step through 110 to 150.
            for (int iSpeed = 110; iSpeed <= 150; iSpeed += 10)
            {
                GameHarness.Press(Buttons.DPadRight);
                AssertSpeed(iSpeed);
            }
            // A sixth right in the trial opens the buy screen, and the speed stays at 150.
            GameHarness.Press(Buttons.DPadRight);
            Shown<BuyScreen>();
            Back();
            AssertSpeed(150);
            Trial(false);
            MoveTo("Speed");
            int iWant = 150;
            // Six rights go from 150 to 200, the sixth clamped; 32 lefts reach -100 after 30, the
            // last two clamped, and pass through 0 (Paused) on the way.
            for (int i = 0; i < 38; i++)
            {
                bool bRight = i < 6;
                GameHarness.Press(bRight ? Buttons.DPadRight : Buttons.DPadLeft);
                iWant = Math.Clamp(iWant + (bRight ? 10 : -10), -100, 200);
                AssertSpeed(iWant);
            }
        }

        [Fact]
        public void SpeedEntryDrawsItsBarFilledToTheSpeedOverTheMaximum()
        {
            MoveTo("Speed");
            // the pixels that turn to the bar's solid white as the speed goes up from 0
            Func<int, Color[]> shot = iSpeed => GameHarness.Get(() =>
            {
                // Writes the speed field directly, draws one frame and reads back the whole back
                // buffer.
                typeof(DanceScreen).GetField("m_iCustomMusicDanceSpeed", ANY).SetValue(Dance, iSpeed);
                GameHarness.Frames(1);
                PresentationParameters pp = GLOBALS.Game.GraphicsDevice.PresentationParameters;
                Color[] pixels = new Color[pp.BackBufferWidth * pp.BackBufferHeight];
                GLOBALS.Game.GraphicsDevice.GetBackBufferData(pixels);
                return pixels;
            });
            Color[] empty = shot(0);
            // Counts only pixels that are white at this speed and not at 0, so white elsewhere on
            // screen is ignored.
            Func<int, int> filled = iSpeed => shot(iSpeed).Where((c, i) => c == Color.White && empty[i] != Color.White).Count();
            // The bar's full area in back-buffer pixels: the logical size scaled by
            // ScaleFactorVs800 in both directions.
            float fArea = GLOBALS.vSpeedBarSize.X * GLOBALS.vSpeedBarSize.Y * ScreenMath.ScaleFactorVs800() * ScreenMath.ScaleFactorVs800();
            // Full speed fills 90% to 100% of the area, and half speed 45% to 50%: a 1000-pixel
            // bar gives 450 to 500 pixels.
            Assert.InRange(filled(GLOBALS.iMaxDanceSpeedCustom), 0.9f * fArea, fArea);
            Assert.InRange(filled(GLOBALS.iMaxDanceSpeedCustom / 2), 0.45f * fArea, 0.5f * fArea);
        }

        [Fact]
        public void OptionsEntriesSaveToOptionsTxtForTheNextStartOrExitWithoutSaving()
        {
            // The old options are kept for the finally block, and want is defaults changed by
            // exactly one right press on each entry in the loop below.
            OPTIONS old = GLOBALS.Options, want = new OPTIONS();
            want.SetDefaults();
            want.cct = CameraControlType.OrbitAuto;
            want.iAutoOrbitSpeed++;
            want.autoOrbitDirection = AutoOrbitDirection.Left;
            want.bInvertXAxis = want.bInvertYAxis = want.bShuffleCustomMusic = true;
            want.iFieldOfView += 5;
            want.PictureMode = GLOBALS.PictureMode.Black;
            try
            {
                // Starting from defaults makes each single right press give the value in want.
                Choose("Options", "Reset To Defaults");
                foreach (string szEntry in new[] { "Camera Mode", "Auto-Orbit Speed", "Auto-Orbit Direction", "Invert X", "Invert Y", "Camera's Field", "Shuffle", "Background" })
                {
                    MoveTo(szEntry);
                    GameHarness.Press(Buttons.DPadRight);
                }
                Assert.Equal(want, GLOBALS.Options);
                Choose("Save Settings And Exit");
                GameHarness.FramesUntil(() => GameHarness.Top<OptionsMenuScreen>() == null);
                // Saving also applies the shuffle option to MediaPlayer.
                Assert.True(MediaPlayer.IsShuffled);
                // The file sits under the harness storage root, in a folder named for the title.
                Assert.True(File.Exists(Path.Combine(GameHarness.StorageRoot, GLOBALS.szTitleName, GLOBALS.szOptionsFileName)));
                OPTIONS loaded = new OPTIONS();
                Assert.True(loaded.Load());
                Assert.Equal(want, loaded);
                // Resetting and then leaving without saving restores the options in use and leaves
                // the saved file unchanged.
                Choose("Options", "Reset To Defaults", "Exit Without Saving");
                GameHarness.FramesUntil(() => GameHarness.Top<OptionsMenuScreen>() == null);
                Assert.Equal(want, GLOBALS.Options);
                Assert.True(loaded.Load());
                Assert.Equal(want, loaded);
            }
            finally
            {
                // Restores and saves the options found at the start, even after a failed
                // assertion, so later tests and runs see them.
                GameHarness.Do(() => { GLOBALS.Options = old; GLOBALS.Options.Save(); });
            }
        }

        [Fact]
        public void ShowControlsAndCreditsDrawAndCloseBackToTheOptions()
        {
            Choose("Options", "Show Controls");
            Shown<ShowControlsScreen>();
            // Lets the controls screen draw for 30 frames before it closes.
            GameHarness.Frames(30);
            Back();
            Choose("Credits");
            CreditsScreen credits = Shown<CreditsScreen>();
            // The credits list must be loaded, then 120 frames are drawn.
            Assert.NotEmpty((System.Collections.IList)GameHarness.Field(credits, "m_CreditsList"));
            GameHarness.Frames(120);
            Back();
            Choose("Exit Without Saving");
            GameHarness.FramesUntil(() => GameHarness.Top<OptionsMenuScreen>() == null);
        }

        /// <summary>0 until Game.Exit asks MonoGame's run loop (Program.Main's game.Run) to end.</summary>
        static int Exiting
        {
            get { return GameHarness.Get(() => (int)GameHarness.Field(GameHarness.Field(GLOBALS.Game, "Platform"), "_isExiting")); }
        }

        /// <summary>One key press handed to the top screen, as Press hands a pad press.</summary>
        static void Key(Keys key)
        {
            GameHarness.Do(() =>
            {
                InputState input = new InputState();
                input.CurrentKeyboardStates[0] = new KeyboardState(key);
                GameHarness.TopScreen().HandleInput(input);
            });
        }

        [Fact]
        public void ExitOffersResumeOrTheDashboardAndInTheTrialTheBuyScreenOnTop()
        {
            // Reads the DanceScreen menu's visibility through its private state object.
            Func<MenuVisibilityState> menu = () => GameHarness.Get(() => ((MENUVISIBILITYSTATE)GameHarness.Field(Dance, "m_MenuVisibilityState")).GetState());
            Key(Keys.Down); // wakes a menu that faded after 5 s, so Y hides it however slow the run
            GameHarness.Press(Buttons.Y);
            Assert.Equal(MenuVisibilityState.Invisible, menu());
            Key(Keys.Right); // wakes the hidden menu, as the pad's d-pad does
            Assert.Equal(MenuVisibilityState.Visible, menu());
            // In the trial, Escape puts the buy screen over the exit choices, and closing it
            // reveals them.
            Key(Keys.Escape);
            Shown<BuyScreen>();
            Back();
            Shown<PopListOfChoicesScreen>();
            Assert.Equal(new[] { "Resume Dancing", "Exit To Dashboard" }, GameHarness.Entries().Select(e => e.Text));
            Choose("Resume Dancing");
            GameHarness.FramesUntil(() => GameHarness.Top<DanceScreen>().IsActive);
            // Resume leaves the game running.
            Assert.Equal(0, Exiting);
            Trial(false);
            Choose("Exit");
            // In the full version, Exit opens the same choices with no buy screen first.
            Shown<PopListOfChoicesScreen>();
            try
            {
                // with RunOneFrame the game steps on; Program.Main's run loop would end here
                Choose("Exit To Dashboard");
                GameHarness.Frames(1);
                Assert.Equal(1, Exiting);
            }
            finally
            {
                // Clears the exit flag even after a failed assertion, so the harness keeps
                // stepping the game for later tests.
                GameHarness.Do(() => GameHarness.Field(GLOBALS.Game, "Platform").GetType().GetField("_isExiting", ANY).SetValue(GameHarness.Field(GLOBALS.Game, "Platform"), 0));
            }
        }

        [Fact]
        public void TrialLocksEntriesBehindTheBuyScreenWhoseMarketplaceLeavesTheTrialOn()
        {
            foreach (string szEntry in new[] { "Boogie!", "Avatars", "Dance Floor", "Mix It Up", "Synchronize" })
            {
                // Each locked entry is shown disabled but still opens the buy screen when chosen.
                Assert.False(GameHarness.Entries().Find(e => e.Text == szEntry).Enabled);
                Choose(szEntry);
                BuyScreen buy = Shown<BuyScreen>();
                Vector2 vHalf = ScreenMath.m_vLogicalScreenDims / 2;
                foreach (BITMAPITEM b in GameHarness.Get(() => (List<BITMAPITEM>)GameHarness.Field(buy, "m_BitMapItemList")))
                {
                    // Each picture must fit within half the logical height from the centre: a
                    // texture 400 by 100 at fSize 200 is 50 high, so at y = 100 it reaches 125.
                    Assert.InRange(Math.Abs(b.vPos.Y) + b.fSize * b.tex.Height / b.tex.Width / 2, 0, vHalf.Y);
                }
                foreach (TEXTITEM t in GameHarness.Get(() => (List<TEXTITEM>)GameHarness.Field(buy, "m_TextItemList")))
                {
                    // The same bound for each line of text, using half the font's height at that
                    // size.
                    Assert.InRange(Math.Abs(t.vPos.Y) + SharedFonts.GetTextHeight(t.font, t.fSize) / 2, 0, vHalf.Y);
                }
                GameHarness.Press(Buttons.A);
                Assert.True(Guide.IsVisible);
                GameHarness.FramesUntil(() => !Guide.IsVisible);
                // After the guide closes and two frames pass, the buy screen is still on top,
                // because no purchase was made.
                GameHarness.Frames(2);
                Shown<BuyScreen>();
                Back();
            }
            Choose("Purchase Full Version");
            Assert.True(Guide.IsVisible);
            GameHarness.FramesUntil(() => !Guide.IsVisible);
            GameHarness.Frames(2);
            // The marketplace leaves the guide's flag and the cached trial flag both on, and the
            // purchase entry stays in the menu.
            Assert.True(Guide.IsTrialMode && TrialMode.IsTrialMode);
            Assert.Contains(GameHarness.Entries(), e => e.Text == "Purchase Full Version");
        }
    }
}
