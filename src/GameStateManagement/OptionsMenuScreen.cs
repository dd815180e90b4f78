/*
 * Menu screen that edits the shared GLOBALS.Options settings: camera mode, auto-orbit speed and
 * direction, axis inversion, field of view, music shuffle and background. Every handler changes
 * GLOBALS.Options directly and then calls SetMenuEntryText, which rebuilds every entry's label
 * from the current options. Update also rebuilds the labels every frame. LoadContent loads the
 * options when the screen is added. UnloadContent saves them and raises MenuItemChosen when the
 * screen goes away. The options held at construction are kept, so that exiting without saving can
 * put them back before that final save.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;

namespace GameStateManagement
{
    class OptionsMenuScreen : MenuScreen
    {
        #region Fields
        /// <summary>
        /// Holds what GLOBALS.Options referred to when this screen was constructed, before
        /// LoadContent runs Load.
        /// </summary>
        OPTIONS m_OptionsUponEntry = new OPTIONS();

        /// <summary>
        /// Entries created with empty text are labelled by SetMenuEntryText, which must run before
        /// they are shown.
        /// </summary>
        private MenuEntry meBackground;
        private MenuEntry meCameraControlType;
        private MenuEntry meShuffleCustomMusic;
        private MenuEntry meInvertXAxis;
        private MenuEntry meInvertYAxis;
        private MenuEntry meFieldOfView;
        private MenuEntry meAutoOrbitSpeed;
        private MenuEntry meAutoOrbitDirection;
        private MenuEntry meShowControls;
        private MenuEntry meCredits;
        private MenuEntry meResetToDefaults;
        private MenuEntry meBack;
        private MenuEntry meBackNoSave;
        #endregion

        #region Events
        /// <summary>
        /// Raised from UnloadContent, with null sender and arguments, when the screen is unloaded.
        /// </summary>
        public event EventHandler MenuItemChosen;
        #endregion

        #region Initialization

        public OptionsMenuScreen()
            : base(GLOBALS.szOptionsMenuName, GLOBALS.fSettingsMenuScale)

        {
            m_OptionsUponEntry = GLOBALS.Options;

            meBackground = new MenuEntry(string.Empty);
            meCameraControlType = new MenuEntry(string.Empty);
            meShuffleCustomMusic = new MenuEntry(string.Empty);
            meInvertXAxis = new MenuEntry(string.Empty);
            meInvertYAxis = new MenuEntry(string.Empty);
            meFieldOfView = new MenuEntry(string.Empty);
            meAutoOrbitSpeed = new MenuEntry(string.Empty);
            meAutoOrbitDirection = new MenuEntry(string.Empty);
            meShowControls = new MenuEntry("Show Controls");
            meCredits = new MenuEntry("Credits");
            meResetToDefaults = new MenuEntry("Reset To Defaults");
            meBack = new MenuEntry("Save Settings And Exit");
            meBackNoSave = new MenuEntry("Exit Without Saving");

            meBackground.HelpText = "Enables colored background for photographs";
            meCameraControlType.HelpText = "How the controller moves the camera";
            meShuffleCustomMusic.HelpText = "Choose whether custom music will play in shuffle mode or not.";
            meInvertXAxis.HelpText = "Whether the camera moves the same direction left/right as you press the thumbstick";
            meInvertYAxis.HelpText = "Whether the camera moves the same direction up/down as you press the thumbstick";
            meFieldOfView.HelpText = "Adjusts between wide-angle and telephoto camera lens";
            meAutoOrbitSpeed.HelpText = "How fast the camera moves around the dancers in auto-orbit mode";
            meAutoOrbitDirection.HelpText = "Which direction the camera moves in auto-orbit mode";
            meShowControls.HelpText = "Learn how to move the camera and control the animation";
            meCredits.HelpText = "See who contributed to " + GLOBALS.szGameName;
            meResetToDefaults.HelpText = "Reset settings to the defaults";
            meBack.HelpText = "Save settings and return to " + GLOBALS.szGameName;
            meBackNoSave.HelpText = "Return to " + GLOBALS.szGameName + " without saving settings";

            // Fills in the empty labels straight away so they are never shown blank.
            SetMenuEntryText();
            // Large and huge steps are wired to the same handlers as small steps, so every press
            // moves the setting by exactly one step.
            meBackground.SmallIncrease += mePictureModeSmallIncrease;
            meBackground.LargeIncrease += mePictureModeSmallIncrease;
            meBackground.HugeIncrease += mePictureModeSmallIncrease;
            meBackground.SmallDecrease += mePictureModeSmallDecrease;
            meBackground.LargeDecrease += mePictureModeSmallDecrease;
            meBackground.HugeDecrease += mePictureModeSmallDecrease;
            meCameraControlType.SmallIncrease += meCameraControlTypeSmallIncrease;
            meCameraControlType.LargeIncrease += meCameraControlTypeSmallIncrease;
            meCameraControlType.HugeIncrease += meCameraControlTypeSmallIncrease;
            meCameraControlType.SmallDecrease += meCameraControlTypeSmallDecrease;
            meCameraControlType.LargeDecrease += meCameraControlTypeSmallDecrease;
            meCameraControlType.HugeDecrease += meCameraControlTypeSmallDecrease;
            // On/off settings toggle on select and on every increase or decrease, so any direction
            // flips them.
            meShuffleCustomMusic.Selected += meShuffleCustomMusicSelected;
            meShuffleCustomMusic.SmallIncrease += meShuffleCustomMusicSelected;
            meShuffleCustomMusic.LargeIncrease += meShuffleCustomMusicSelected;
            meShuffleCustomMusic.HugeIncrease += meShuffleCustomMusicSelected;
            meShuffleCustomMusic.SmallDecrease += meShuffleCustomMusicSelected;
            meShuffleCustomMusic.LargeDecrease += meShuffleCustomMusicSelected;
            meShuffleCustomMusic.HugeDecrease += meShuffleCustomMusicSelected;
            meInvertXAxis.Selected += meInvertXAxisSelected;
            meInvertXAxis.SmallIncrease += meInvertXAxisSelected;
            meInvertXAxis.LargeIncrease += meInvertXAxisSelected;
            meInvertXAxis.HugeIncrease += meInvertXAxisSelected;
            meInvertXAxis.SmallDecrease += meInvertXAxisSelected;
            meInvertXAxis.LargeDecrease += meInvertXAxisSelected;
            meInvertXAxis.HugeDecrease += meInvertXAxisSelected;
            meInvertYAxis.Selected += meInvertYAxisSelected;
            meInvertYAxis.SmallIncrease += meInvertYAxisSelected;
            meInvertYAxis.LargeIncrease += meInvertYAxisSelected;
            meInvertYAxis.HugeIncrease += meInvertYAxisSelected;
            meInvertYAxis.SmallDecrease += meInvertYAxisSelected;
            meInvertYAxis.LargeDecrease += meInvertYAxisSelected;
            meInvertYAxis.HugeDecrease += meInvertYAxisSelected;
            meFieldOfView.SmallIncrease += meFieldOfViewSmallIncrease;
            meFieldOfView.LargeIncrease += meFieldOfViewSmallIncrease;
            meFieldOfView.HugeIncrease += meFieldOfViewSmallIncrease;
            meFieldOfView.SmallDecrease += meFieldOfViewSmallDecrease;
            meFieldOfView.LargeDecrease += meFieldOfViewSmallDecrease;
            meFieldOfView.HugeDecrease += meFieldOfViewSmallDecrease;
            meAutoOrbitSpeed.SmallIncrease += meAutoOrbitSpeedSmallIncrease;
            meAutoOrbitSpeed.LargeIncrease += meAutoOrbitSpeedSmallIncrease;
            meAutoOrbitSpeed.HugeIncrease += meAutoOrbitSpeedSmallIncrease;
            meAutoOrbitSpeed.SmallDecrease += meAutoOrbitSpeedSmallDecrease;
            meAutoOrbitSpeed.LargeDecrease += meAutoOrbitSpeedSmallDecrease;
            meAutoOrbitSpeed.HugeDecrease += meAutoOrbitSpeedSmallDecrease;
            meAutoOrbitDirection.Selected += meAutoOrbitDirectionSelected;
            meAutoOrbitDirection.SmallIncrease += meAutoOrbitDirectionSelected;
            meAutoOrbitDirection.LargeIncrease += meAutoOrbitDirectionSelected;
            meAutoOrbitDirection.HugeIncrease += meAutoOrbitDirectionSelected;
            meAutoOrbitDirection.SmallDecrease += meAutoOrbitDirectionSelected;
            meAutoOrbitDirection.LargeDecrease += meAutoOrbitDirectionSelected;
            meAutoOrbitDirection.HugeDecrease += meAutoOrbitDirectionSelected;
            meCredits.Selected += meCreditsSelected;
            meShowControls.Selected += meShowControlsSelected;
            meResetToDefaults.Selected += meResetToDefaultsSelected;
            meBack.Selected += meBackSelected;
            meBackNoSave.Selected += meBackNoSaveSelected;

            // The order of these Add calls sets the on-screen order of the entries, not the order
            // of the field declarations.
            MenuEntries.Add(meCameraControlType);
            MenuEntries.Add(meAutoOrbitSpeed);
            MenuEntries.Add(meAutoOrbitDirection);
            MenuEntries.Add(meInvertXAxis);
            MenuEntries.Add(meInvertYAxis);
            MenuEntries.Add(meFieldOfView);
            MenuEntries.Add(meShuffleCustomMusic);
            MenuEntries.Add(meBackground);
            MenuEntries.Add(meShowControls);
            MenuEntries.Add(meCredits);
            MenuEntries.Add(meResetToDefaults);
            MenuEntries.Add(meBack);
            MenuEntries.Add(meBackNoSave);

        }

        /// <summary>
        /// Looks up the gamer tag for the controlling player's index through HELPER.
        /// </summary>
        public string GetGamerTag()
        {
            return (HELPER.GetGamerTag((int)ControllingPlayer));
        }

        /// <summary>
        /// Builds every option label from the current GLOBALS.Options values, so one call keeps all
        /// entries in sync after any change.
        /// </summary>
        void SetMenuEntryText()
        {
            string stringPictureMode = GLOBALS.Options.PictureMode.ToString();
            // The default picture mode is shown using GLOBALS.szRealNameForDefault rather than its
            // enum name.
            if (stringPictureMode == GLOBALS.PictureMode.Default.ToString())
            {
                stringPictureMode = GLOBALS.szRealNameForDefault;
            }

            meBackground.Text = "Background: < " + stringPictureMode + " >";
            // The camera control type is used as an index into szCameraControlTypes, so the array
            // needs an entry for every value the handlers can set.
            meCameraControlType.Text = "Camera Mode: < " + GLOBALS.szCameraControlTypes[(int)GLOBALS.Options.cct] + " >";
            meShuffleCustomMusic.Text = "Shuffle Custom Music: < " + (GLOBALS.Options.bShuffleCustomMusic ? "Yes" : "No") + " >";
            meInvertXAxis.Text = "Invert X Axis: < " + (GLOBALS.Options.bInvertXAxis ? "Yes" : "No") + " >";
            meInvertYAxis.Text = "Invert Y Axis: < " + (GLOBALS.Options.bInvertYAxis ? "Yes" : "No") + " >";
            meFieldOfView.Text = "Camera's Field of View: < " + GLOBALS.Options.iFieldOfView + " degrees >";
            meAutoOrbitSpeed.Text = "Auto-Orbit Speed:  < " + GLOBALS.Options.iAutoOrbitSpeed.ToString() + " >";
            meAutoOrbitDirection.Text = "Auto-Orbit Direction: < " + GLOBALS.Options.autoOrbitDirection.ToString() + " >";
        }

        #endregion

        #region Handle Input

        void mePictureModeSelected(object sender, PlayerIndexEventArgs e)
        {
            SetMenuEntryText();
        }

        /// <summary>
        /// Steps the picture mode forward and wraps to 0 on reaching PictureMode.MAX, e.g. the last
        /// value below MAX goes back to 0.
        /// </summary>
        void mePictureModeSmallIncrease(object sender, PlayerIndexEventArgs e)
        {
            int iPM = (int)GLOBALS.Options.PictureMode;
            iPM++;
            if (iPM >= (int)GLOBALS.PictureMode.MAX)
            {
                iPM = 0;
            }
            GLOBALS.Options.PictureMode = (GLOBALS.PictureMode)iPM;

            SetMenuEntryText();
        }

        /// <summary>
        /// Steps the picture mode back, and wraps from below 0 to 8.
        /// </summary>
        void mePictureModeSmallDecrease(object sender, PlayerIndexEventArgs e)
        {
            int iPM = (int)GLOBALS.Options.PictureMode;
            iPM--;
            if (iPM < 0)
            {
                iPM = 8;
            }

            GLOBALS.Options.PictureMode = (GLOBALS.PictureMode)iPM;
            SetMenuEntryText();
        }

        /// <summary>
        /// Steps the camera control type forward, and wraps to 0 on reaching CameraControlType.MAX.
        /// </summary>
        void meCameraControlTypeSmallIncrease(object sender, PlayerIndexEventArgs e)
        {
            int icct = (int)GLOBALS.Options.cct;
            icct++;
            if (icct == (int)CameraControlType.MAX)
            {
                icct = 0;
            }
            GLOBALS.Options.cct = (CameraControlType)icct;
            SetMenuEntryText();
        }
        /// <summary>
        /// Steps the camera control type back, and wraps from below 0 to 2.
        /// </summary>
        void meCameraControlTypeSmallDecrease(object sender, PlayerIndexEventArgs e)
        {
            int icct = (int)GLOBALS.Options.cct;
            icct--;
            if (icct < 0)
            {
                icct = 2;
            }
            GLOBALS.Options.cct = (CameraControlType)icct;
            SetMenuEntryText();
        }

        void meShuffleCustomMusicSelected(object sender, PlayerIndexEventArgs e)
        {
            GLOBALS.Options.bShuffleCustomMusic = !GLOBALS.Options.bShuffleCustomMusic;
            SetMenuEntryText();
        }

        void meInvertXAxisSelected(object sender, PlayerIndexEventArgs e)
        {
            GLOBALS.Options.bInvertXAxis = !GLOBALS.Options.bInvertXAxis;
            SetMenuEntryText();
        }

        void meInvertYAxisSelected(object sender, PlayerIndexEventArgs e)
        {
            GLOBALS.Options.bInvertYAxis = !GLOBALS.Options.bInvertYAxis;
            SetMenuEntryText();
        }

        /// <summary>
        /// Widens the field of view by 5 degrees, capped at iFieldOfViewMax; e.g. a value 2 below
        /// the maximum is set to the maximum, not past it.
        /// </summary>
        void meFieldOfViewSmallIncrease(object sender, PlayerIndexEventArgs e)
        {
            int iFoV = GLOBALS.Options.iFieldOfView;
            iFoV += 5;
            if (iFoV > GLOBALS.iFieldOfViewMax)
            {
                iFoV = GLOBALS.iFieldOfViewMax;
            }
            GLOBALS.Options.iFieldOfView = iFoV;
            SetMenuEntryText();
        }

        /// <summary>
        /// Narrows the field of view by 5 degrees, with a floor of iFieldOfViewMin.
        /// </summary>
        void meFieldOfViewSmallDecrease(object sender, PlayerIndexEventArgs e)
        {
            int iFoV = GLOBALS.Options.iFieldOfView;
            iFoV -= 5;
            if (iFoV < GLOBALS.iFieldOfViewMin)
            {
                iFoV = GLOBALS.iFieldOfViewMin;
            }
            GLOBALS.Options.iFieldOfView = iFoV;
            SetMenuEntryText();
        }

        /// <summary>
        /// Raises the auto-orbit speed by 1, kept at no more than 10.
        /// </summary>
        void meAutoOrbitSpeedSmallIncrease(object sender, PlayerIndexEventArgs e)
        {
            int iAutoOrbitSpeed = GLOBALS.Options.iAutoOrbitSpeed;
            iAutoOrbitSpeed++;
            if (iAutoOrbitSpeed > 10)
            {
                iAutoOrbitSpeed = 10;
            }
            GLOBALS.Options.iAutoOrbitSpeed = iAutoOrbitSpeed;
            SetMenuEntryText();
        }

        /// <summary>
        /// Lowers the auto-orbit speed by 1, kept at no less than 1, so the speed stays within 1 to
        /// 10.
        /// </summary>
        void meAutoOrbitSpeedSmallDecrease(object sender, PlayerIndexEventArgs e)
        {
            int iAutoOrbitSpeed = GLOBALS.Options.iAutoOrbitSpeed;
            iAutoOrbitSpeed--;
            if (iAutoOrbitSpeed < 1)
            {
                iAutoOrbitSpeed = 1;
            }
            GLOBALS.Options.iAutoOrbitSpeed = iAutoOrbitSpeed;
            SetMenuEntryText();
        }

        /// <summary>
        /// Any value other than Left becomes Left, so the direction always ends up as either Left
        /// or Right.
        /// </summary>
        void meAutoOrbitDirectionSelected(object sender, PlayerIndexEventArgs e)
        {
            if (GLOBALS.Options.autoOrbitDirection == AutoOrbitDirection.Left)
            {
                GLOBALS.Options.autoOrbitDirection = AutoOrbitDirection.Right;
            }
            else
            {
                GLOBALS.Options.autoOrbitDirection = AutoOrbitDirection.Left;
            }
            SetMenuEntryText();
        }

        /// <summary>
        /// Pushes the controls screen on top of this one, without naming a controlling player.
        /// </summary>
        void meShowControlsSelected(object sender, PlayerIndexEventArgs e)
        {
            ShowControlsScreen hcs = new ShowControlsScreen();
            ScreenManager.AddScreen(hcs, null);
        }

        /// <summary>
        /// Attached to the credits screen's MenuItemChosen event. The body is empty, so returning
        /// from the credits leaves this screen as it was.
        /// </summary>
        void meCalledWhenCreditsScreenExits(object sender, EventArgs e)
        {
        }

        void meCreditsSelected(object sender, PlayerIndexEventArgs e)
        {
            CreditsScreen cs = new CreditsScreen();
            cs.MenuItemChosen += new EventHandler(meCalledWhenCreditsScreenExits);
            ScreenManager.AddScreen(cs, null);
        }


        /// <summary>
        /// Resets the shared options in place and refreshes the labels; nothing is saved until the
        /// screen unloads.
        /// </summary>
        void meResetToDefaultsSelected(object sender, PlayerIndexEventArgs e)
        {
            GLOBALS.Options.SetDefaults();
            SetMenuEntryText();
        }

        /// <summary>
        /// Saving happens in UnloadContent once the screen has exited, not in this handler.
        /// </summary>
        void meBackSelected(object sender, PlayerIndexEventArgs e)
        {
            ExitScreen();
        }

        /// <summary>
        /// Puts back the options object captured at construction before exiting, because
        /// UnloadContent saves whatever GLOBALS.Options holds at that point.
        /// </summary>
        void meBackNoSaveSelected(object sender, PlayerIndexEventArgs e)
        {
            GLOBALS.Options = m_OptionsUponEntry;
            ExitScreen();
        }
        #endregion

        #region overrides

        public override void LoadContent()
        {
            // Resets the game's elapsed time so that time spent loading is not treated as a long
            // frame.
            ScreenManager.Game.ResetElapsedTime();
            GLOBALS.Options.Load();
        }

        /// <summary>
        /// Runs on every exit path, so the exit-without-saving path relies on the options having
        /// been put back first. The event is raised after the save completes.
        /// </summary>
        public override void UnloadContent()
        {
            GLOBALS.Options.Save();
            MenuItemChosen(null, null);
        }

        /// <summary>
        /// Rebuilds the labels every frame after the base update, so changes made outside these
        /// handlers also show.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                   bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            SetMenuEntryText();
        }

        #endregion
    }
}
