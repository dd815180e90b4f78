/*
 * Shows a carousel of three randomly chosen avatars, lets the player scroll it left or right, and
 * passes the centre avatar on to the next menu. The screen owns a single blank menu entry, and
 * that entry's SmallIncrease, SmallDecrease and Selected events drive everything. A scroll shifts
 * the frame array by one slot, creates a new random avatar in the vacated slot, restyles the new
 * centre and its old occupant, and starts a short timed slide that UpdateAndSetAvatarPositions
 * advances every frame. Selecting opens an AddAvatarChoices screen with the centre avatar's
 * description and forwards MenuItemsChosen to it, while cancelling reports -1 through
 * MenuItemsChosen. Both exits restore the global auto-repeat frequency that Update changed on
 * first activation.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace GameStateManagement
{
    internal class AddAvatarPickAvatar : MenuScreen
    {
        /// <summary>
        /// Raised with a list holding -1 on cancel; on select it is not raised here, but its
        /// current subscribers are added to the AddAvatarChoices screen's own MenuItemsChosen.
        /// </summary>
        public event EventHandler<NestedMenuChoiceEventArgs> MenuItemsChosen;

        /// <summary>
        /// Started by StartTransition and read every frame to turn elapsed milliseconds into slide
        /// progress.
        /// </summary>
        private Timer m_TransitionTimer = new Timer();
        /// <summary>
        /// One avatar on each side of the centre gives three slots, indices 0, 1 and 2, with 1 as
        /// the middle.
        /// </summary>
        private readonly int ciNumAvatarsOnEachSide = 1;
        private readonly float cfAvatarSpacing = 7;
        private readonly Vector3 cvCenterAvatarPosition = Vector3.Zero;
        /// <summary>
        /// With vDefaultCameraFocus at (0, 5, 0), the camera sits at (0, 5, -40) and looks straight
        /// along Z at the avatars' focus height from 40 units back.
        /// </summary>
        private readonly Vector3 cvCameraPosition = new Vector3(0, GLOBALS.vDefaultCameraFocus.Y, -40);
        private readonly Vector3 cvCameraInterest = GLOBALS.vDefaultCameraFocus;
        /// <summary>
        /// Holds Uninitialized, the enum's first value, until InitAvatars sets Viewing;
        /// Transitioning makes UpdateAndSetAvatarPositions apply a shrinking offset.
        /// </summary>
        private eViewerState m_ViewerState;
        /// <summary>
        /// The centre avatar gets the brighter Chosen lights and the side avatars get the dimmer
        /// Waiting ones, so the current pick stands out.
        /// </summary>
        private readonly Color cAmbientColorChosen = new Color(0.75f, 0.75f, 0.75f);
        private readonly Color cAmbientColorWaiting = new Color(0.2f, 0.2f, 0.2f);
        private readonly Color cDirectionalColorChosen = new Color(0.4f, 0.4f, 0.4f);
        private readonly Color cDirectionalColorWaiting = new Color(0.2f, 0.2f, 0.2f);
        private readonly Vector3 cvLightDirection = new Vector3(-0.5f, -0.6123f, -0.7f);
        private readonly float cfFOV = 20f;
        private readonly float cfAvatarSize = 6f;
        private List<int> m_PreviousChoices;
        /// <summary>
        /// A slide lasts 100 ms, so at 50 ms the avatars are halfway between their old and new
        /// slots.
        /// </summary>
        private readonly int ciTransitionTimeMS = 100;
        private int m_iMaxAvailableAvatars;
        private string m_szTitle;
        private int m_iTotalAvatarSlots;
        private int m_iMiddleSlot;
        private AvatarFrame[] m_AvatarFrame;
        private Vector3[] m_vAvatarPositions;
        private Camera m_Camera;
        private int m_iTransitionDirection;
        /// <summary>
        /// Applied to the ScreenManager while this screen is active;
        /// GLOBALS.iDefaultAutoRepeatFrequency (3) is put back on leaving, and its comment says
        /// higher means slower repeat.
        /// </summary>
        private readonly int ciAutoRepeatFrequency = 60;
        /// <summary>
        /// Makes the auto-repeat change happen once, on the first Update in which IsActive is true.
        /// </summary>
        private bool bDeferredInit = false;

        /// <summary>
        /// Sizes the slot arrays from ciNumAvatarsOnEachSide, then builds the camera before the
        /// avatars, because each new AvatarFrame is given the camera through UpdateCamera.
        /// </summary>
        public AddAvatarPickAvatar(string p_szTitle, List<int> PreviousChoices, int iMaxAvailableAvatars)
            : base(p_szTitle, GLOBALS.fAddAvatarMenuScale)
        {

            // Runs in the constructor, where a readonly field can still be changed in place, so
            // the light direction given to every avatar is a unit vector.
            cvLightDirection.Normalize();

            m_iTotalAvatarSlots = 1 + (ciNumAvatarsOnEachSide * 2);
            m_iMiddleSlot = ciNumAvatarsOnEachSide;
            m_AvatarFrame = new AvatarFrame[m_iTotalAvatarSlots];
            m_vAvatarPositions = new Vector3[m_iTotalAvatarSlots];


            m_iMaxAvailableAvatars = iMaxAvailableAvatars;
            m_PreviousChoices = PreviousChoices;
            m_szTitle = p_szTitle;
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);

            // This single blank entry is the only menu item, and its Selected, SmallIncrease and
            // SmallDecrease handlers carry all of this screen's input.
            AddMenuEntry("", "");
            InitCamera();
            InitAvatars();
        }


        private void InitCamera()
        {
            float aspectRatio = GLOBALS.GraphicsDevice.DisplayMode.AspectRatio;
            m_Camera = new Camera(cvCameraPosition, cvCameraInterest, cfFOV, aspectRatio, GLOBALS.m_fDefaultClipPlaneNear, GLOBALS.m_fDefaultClipPlaneFar);
        }


        /// <summary>
        /// Computes each slot's resting X as spacing times its offset from the middle. With spacing
        /// 7 and middle 1, slots 0, 1 and 2 rest at X = -7, 0 and 7, and Y and Z come from the
        /// centre position.
        /// </summary>
        private void UpdateRootPositionsForAllSlots()
        {
            for (int i = 0; i < m_AvatarFrame.Length; i++)
            {
                int iIndex = i - m_iMiddleSlot;
                m_vAvatarPositions[i] = cvCenterAvatarPosition;
                m_vAvatarPositions[i].X = cfAvatarSpacing * iIndex;
                AvatarPosition ap = new AvatarPosition(m_vAvatarPositions[i], cfAvatarSize);
            }
        }

        /// <summary>
        /// Places each frame at its resting slot position plus a slide offset of direction ×
        /// spacing × (1 − progress). Progress is elapsed/100 ms while Transitioning and 1
        /// otherwise, and reaching 1 switches the state back to Viewing.
        /// </summary>
        private void UpdateAndSetAvatarPositions()
        {
            float fLerpAmount = 1;

            if (m_ViewerState == eViewerState.Transitioning)
            {
                fLerpAmount = (float)m_TransitionTimer.GetElapsedMS() / ciTransitionTimeMS;
                if (fLerpAmount >= 1f)
                {
                    m_ViewerState = eViewerState.Viewing;
                    fLerpAmount = 1;
                }
            }

            float fLerpRemaining = 1f - fLerpAmount;
            // t = (t0)(1-c) + t1c
            for (int i = 0; i < m_AvatarFrame.Length; i++)
            {
                Vector3 vCurrentPos = m_vAvatarPositions[i];
                // Just after a right-press, direction -1 and progress near 0 give an offset of -7.
                // Slot 2 (rest X 7) therefore starts at X 0, where that avatar stood before the
                // shift, and the offset then shrinks to 0.
                vCurrentPos.X += (m_iTransitionDirection * cfAvatarSpacing * fLerpRemaining);

                m_AvatarFrame[i].SetPosition(new AvatarPosition(vCurrentPos, GLOBALS.fAvatarScale));
            }
        }

        /// <summary>
        /// Fills one slot with a fresh random avatar: the middle slot gets a looping happy
        /// animation and bright lights, any other slot a looping standing animation and dim lights.
        /// It then starts the idle animation and hands the frame the shared camera.
        /// </summary>
        private void CreateNewAvatarAtSlot(int iPosition)
        {
            AvatarAnimationPreset eAnimation;
            if (iPosition == m_iMiddleSlot)
            {
                eAnimation = HELPER.GetRandomHappyAnimation();
                m_AvatarFrame[iPosition] = new AvatarFrame(HELPAVATAR.GetRandomAvatarAndOwner(), true, new GenericAnimation(eAnimation, true), default(GenericAnimation));

                m_AvatarFrame[iPosition].AmbientLightColor = cAmbientColorChosen.ToVector3();
                m_AvatarFrame[iPosition].LightColor = cDirectionalColorChosen.ToVector3();
                m_AvatarFrame[iPosition].LightDirection = cvLightDirection;

            }
            else
            {
                eAnimation = HELPER.GetRandomStandAnimation();
                m_AvatarFrame[iPosition] = new AvatarFrame(HELPAVATAR.GetRandomAvatarAndOwner(), true, new GenericAnimation(eAnimation, true), default(GenericAnimation));
                m_AvatarFrame[iPosition].AmbientLightColor = cAmbientColorWaiting.ToVector3();
                m_AvatarFrame[iPosition].LightColor = cDirectionalColorWaiting.ToVector3();
                m_AvatarFrame[iPosition].LightDirection = cvLightDirection;
            }

            m_AvatarFrame[iPosition].StartIdleAnimation();

            // Needs m_Camera to exist, which is why the constructor calls InitCamera before
            // InitAvatars.
            m_AvatarFrame[iPosition].UpdateCamera(m_Camera);
        }

        private void InitAvatars()
        {
            for (int i = 0; i < m_AvatarFrame.Length; i++)
            {
                CreateNewAvatarAtSlot(i);
            }

            // Setting Viewing before placing the avatars makes progress 1, so they appear at their
            // resting positions with no slide.
            m_ViewerState = eViewerState.Viewing;
            UpdateRootPositionsForAllSlots();
            UpdateAndSetAvatarPositions();
        }

        public void SetMenuText()
        {
        }

        enum eViewerState
        {
            Uninitialized,
            Viewing,
            Transitioning,
        }



        /// <summary>
        /// Wires all three handlers to each entry built here, so any entry added through either
        /// overload scrolls and selects the carousel.
        /// </summary>
        private void AddMenuEntry(string szText, string szHelpText, object tag)
        {
            MenuEntry entry = new MenuEntry(szText);
            entry.HelpText = szHelpText;
            entry.Selected += meSelected;
            entry.SmallIncrease += meSmallIncrease;
            entry.SmallDecrease += meSmallDecrease;
            entry.Tag = tag;
            MenuEntries.Add(entry);
        }

        /// <summary>
        /// Restarts the timer and records which way the avatars came from; the callers then
        /// recompute positions at once, so the first frame already shows the starting offset.
        /// </summary>
        private void StartTransition(int iDirection)
        {
            m_TransitionTimer.Start();
            m_iTransitionDirection = iDirection;
            m_ViewerState = eViewerState.Transitioning;
        }

        private void AddMenuEntry(string szText, string szHelpText)
        {
            AddMenuEntry(szText, szHelpText, null);
        }

        // when the player presses right, they have in effect slid the "middle" avatar to the left
        // move them all over, make a new avatar, and animate

        private void meSmallIncrease(object sender, PlayerIndexEventArgs e)
        {
            // Copies from the end downward, so each frame is moved before its source slot is
            // overwritten; slot 0 holds a duplicate reference until CreateNewAvatarAtSlot replaces
            // it.
            for (int i = m_AvatarFrame.Length - 1; i > 0; i--)
            {
                m_AvatarFrame[i] = m_AvatarFrame[i - 1];
            }

            // make sure to set the color right on the one we just played with
            m_AvatarFrame[m_iMiddleSlot].SetIdleAnimation(true, true, new GenericAnimation(HELPER.GetRandomHappyAnimation(), true));
            m_AvatarFrame[m_iMiddleSlot].StartIdleAnimation();
            m_AvatarFrame[m_iMiddleSlot].AmbientLightColor = cAmbientColorChosen.ToVector3();
            m_AvatarFrame[m_iMiddleSlot].LightColor = cDirectionalColorChosen.ToVector3();
            // The old centre now sits one slot to the right, so it gets back the standing
            // animation and dim lights.
            m_AvatarFrame[m_iMiddleSlot + 1].SetIdleAnimation(true, true, new GenericAnimation(HELPER.GetRandomStandAnimation(), true));
            m_AvatarFrame[m_iMiddleSlot + 1].StartIdleAnimation();
            m_AvatarFrame[m_iMiddleSlot + 1].AmbientLightColor = cAmbientColorWaiting.ToVector3();
            m_AvatarFrame[m_iMiddleSlot + 1].LightColor = cDirectionalColorWaiting.ToVector3();

            // Only the vacated slot 0 gets a new random avatar; the others are the same frames
            // moved along.
            CreateNewAvatarAtSlot(0);
            UpdateRootPositionsForAllSlots();
            // Direction -1 because the frames moved to higher slots, so each one starts one
            // spacing below its new resting X.
            StartTransition(-1);
            UpdateAndSetAvatarPositions();
        }

        private void meSmallDecrease(object sender, PlayerIndexEventArgs e)
        {
            // Mirror of meSmallIncrease: frames move down one index from the start, the old centre
            // lands left of the middle, the last slot gets the new avatar, and the slide starts
            // from +7.
            for (int i = 0; i < m_AvatarFrame.Length - 1; i++)
            {
                m_AvatarFrame[i] = m_AvatarFrame[i + 1];
            }

            m_AvatarFrame[m_iMiddleSlot].SetIdleAnimation(true, true, new GenericAnimation(HELPER.GetRandomHappyAnimation(), true));
            m_AvatarFrame[m_iMiddleSlot].StartIdleAnimation();
            m_AvatarFrame[m_iMiddleSlot].AmbientLightColor = cAmbientColorChosen.ToVector3();
            m_AvatarFrame[m_iMiddleSlot].LightColor = cDirectionalColorChosen.ToVector3();
            m_AvatarFrame[m_iMiddleSlot - 1].SetIdleAnimation(true, true, new GenericAnimation(HELPER.GetRandomStandAnimation(), true));
            m_AvatarFrame[m_iMiddleSlot - 1].StartIdleAnimation();
            m_AvatarFrame[m_iMiddleSlot - 1].AmbientLightColor = cAmbientColorWaiting.ToVector3();
            m_AvatarFrame[m_iMiddleSlot - 1].LightColor = cDirectionalColorWaiting.ToVector3();

            CreateNewAvatarAtSlot(m_AvatarFrame.Length - 1);
            UpdateRootPositionsForAllSlots();
            StartTransition(1);
            UpdateAndSetAvatarPositions();
        }

        /// <summary>
        /// Hands the centre avatar's description to a new AddAvatarChoices screen, adds that screen
        /// to the ScreenManager, restores the default auto-repeat frequency and closes this screen.
        /// </summary>
        void meSelected(object sender, PlayerIndexEventArgs e)
        {
            AvatarDescription d = m_AvatarFrame[m_iMiddleSlot].AvatarDescription;
            AddAvatarChoices PopulationMenu = new AddAvatarChoices(
                GLOBALS.szChooseAvatarDance,
                m_PreviousChoices,
                d, // pass in the avatar description so we know which to add to the library
                m_iMaxAvailableAvatars);
            // Adds whichever handlers are subscribed to this screen's event at this moment, so the
            // next screen's result reaches the original subscribers.
            PopulationMenu.MenuItemsChosen += MenuItemsChosen;
            ScreenManager.AddScreen(PopulationMenu, null);
            ScreenManager.SetAutoRepeatFrequency(GLOBALS.iDefaultAutoRepeatFrequency);
            ExitScreen();
        }

        #region Initialization

        public override void LoadContent()
        {
        }

        /// <summary>
        /// Reports a list holding only -1, with PlayerIndex.Four, through MenuItemsChosen, then
        /// restores the default auto-repeat frequency and exits, the same cleanup that meSelected
        /// does.
        /// </summary>
        void BailOut()
        {
            // let the previous menu handle the no avatar case
            List<int> iArray = new List<int>();
            iArray.Add(-1);
            NestedMenuChoiceEventArgs e = new NestedMenuChoiceEventArgs(PlayerIndex.Four, iArray);
            MenuItemsChosen(this, e);
            ScreenManager.SetAutoRepeatFrequency(GLOBALS.iDefaultAutoRepeatFrequency);
            ExitScreen();
            return;
        }

        #endregion

        #region HandleInput
        /// <summary>
        /// Cancel calls BailOut; Y opens an InfoScreen and skips base.HandleInput for that call;
        /// any other input goes to base.HandleInput.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            // Cancel this menu and inform previous menu screen of our doleful decision
            if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                BailOut();
            }

            if (input.IsNewButtonPress(Buttons.Y, ControllingPlayer, out playerIndex))
            {
                InfoScreen infoMenuScreen = new InfoScreen();
                ScreenManager.AddScreen(infoMenuScreen, ControllingPlayer);
            }
            else
                base.HandleInput(input);
        }
        #endregion

        #region Update & Draw
        /// <summary>
        /// Calls base first, then returns early while inactive, so neither the deferred frequency
        /// change nor the avatar updates run until the screen is active.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Defer the auto-repeat frequency call until we've actually reached this screen.
            if (!IsActive)
                return;

            if (!bDeferredInit)
            {
                ScreenManager.SetAutoRepeatFrequency(ciAutoRepeatFrequency);
                bDeferredInit = true;
            }

            // Advances the slide before each avatar's own Update, so positions and animation move
            // in the same frame.
            UpdateAndSetAvatarPositions();
            foreach (var af in m_AvatarFrame)
            {
                af.Update(gameTime);
            }
        }
        public void DrawHelp()
        {
            // Draws nothing while the menu visibility state is Invisible; otherwise it shows A, B
            // and Y glyphs with labels, faded by the screen's alpha.
            if (m_MenuVisibilityState.GetState() == MenuVisibilityState.Invisible)
                return;

            List<TEXTUREANDSTRING> l = new List<TEXTUREANDSTRING>();
            l.Add(new TEXTUREANDSTRING(
                SharedGraphics.m_texButtonA,
                "Select"));
            l.Add(new TEXTUREANDSTRING(
                SharedGraphics.m_texButtonB,
                "Cancel"));
            l.Add(new TEXTUREANDSTRING(
                SharedGraphics.m_texButtonY,
                "Info"));
            if (l.Count == 0)
                return;
            float fButtonWidth = GLOBALS.fStandardHelpGlyphButtonSize;
            float fTextScale = 0.2f;
            HELPER.DrawHelpGlyphs(ScreenManager.SpriteBatch, l, fButtonWidth, fTextScale, GetAlphaAsFloat());
        }

        public override void Draw(GameTime gameTime)
        {
            // Darkens the back buffer by two thirds of the transition alpha, so earlier screens
            // show dimly behind the carousel.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            // Avatars are drawn only while IsActive is true, and before base.Draw and DrawHelp, so
            // the menu and help glyphs come after them.
            if (IsActive)
            {
                foreach (AvatarFrame af in m_AvatarFrame)
                {
                    af.Draw(ScreenManager.SpriteBatch);
                }
            }

            base.Draw(gameTime);

            DrawHelp();
        }
        #endregion
    }
}
