using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace GameStateManagement
{
    /// <summary>
    /// Base class for screens that contain a menu of options. The user can
    /// move up and down to select an entry, or cancel to back out of the screen.
    /// </summary>
    abstract class MenuScreen : GameScreen
    {
        /// <summary>
        /// Index into menuEntries of the highlighted entry.
        /// </summary>
        protected int selectedEntry = 0;

        /// <summary>
        /// Number of entries drawn at once. iScrollAmount is the index of the first drawn entry.
        /// </summary>
        private int iScrollWindow = GLOBALS.iDefaultScrollWindowSize;
        private int iScrollAmount = 0;

        #region Properties


        /// <summary>
        /// Gets the list of menu entries, so derived classes can add
        /// or change the menu contents.
        /// </summary>
        protected IList<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }


        protected int ScrollWindow
        {
            get { return iScrollWindow; }
            set { iScrollWindow = value; }
        }

        protected bool AutoFadeOut
        {
            get { return m_MenuVisibilityState.AutoFadeOut; }
            set { m_MenuVisibilityState.AutoFadeOut = value; }
        }

        #endregion


        protected List<MenuEntry> menuEntries = new List<MenuEntry>();

        string menuTitle;
        float fScale = 1.0f;
        protected MENUVISIBILITYSTATE m_MenuVisibilityState = new MENUVISIBILITYSTATE(5000, 2000);

        /// <summary>
        /// Constructor.
        /// </summary>
        public MenuScreen(string menuTitle, float p_fScale)
        {
            this.menuTitle = menuTitle;
            fScale = p_fScale;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Keeps selectedEntry inside the drawn window by moving the window as little as possible.
        /// Example: window 5, scroll 0 and selection 7 give scroll 7 - 4 = 3, which shows entries 3
        /// to 7.
        /// </summary>
        private void AdjustScrollWindow()
        {
            if (selectedEntry < iScrollAmount)
            {
                iScrollAmount = selectedEntry;
            }
            if (selectedEntry >= iScrollAmount + iScrollWindow)
            {
                iScrollAmount = (selectedEntry - (iScrollWindow-1));
            }
        }

        

        /// <summary>
        /// Responds to user input, changing the selected entry and accepting
        /// or cancelling the menu.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // While the menu is faded out it takes no input at all.
            if (m_MenuVisibilityState.GetState() == MenuVisibilityState.Invisible)
            {
                return;
            }

            // Move to the previous menu entry?
            if (input.IsMenuUp(ControllingPlayer))
            {
                // Single steps wrap around: up from the first entry goes to the last, and down
                // from the last goes to the first.
                selectedEntry--;

                if (selectedEntry < 0)
                {
                    selectedEntry = menuEntries.Count - 1;
                }
            }

            //these functions shouldn't move the cursor off the end of the screen,
            //so they use zero and size-1 to bail out
            if (input.IsMenuUpBig(ControllingPlayer))
            {
                // Big steps move a whole window and clamp at the ends instead of wrapping. With 12
                // entries and a window of 5, a big step down from entry 9 stops at 11.
                selectedEntry -= iScrollWindow;
                if (selectedEntry < 0)
                {
                    selectedEntry = 0;
                }
            }

            // Move to the next menu entry?
            if (input.IsMenuDown(ControllingPlayer))
            {
                selectedEntry++;

                if (selectedEntry >= menuEntries.Count)
                {
                    selectedEntry = 0;
                }
            }

            if (input.IsMenuDownBig(ControllingPlayer))
            {
                selectedEntry += iScrollWindow;
                if (selectedEntry >= menuEntries.Count)
                {
                    selectedEntry = (menuEntries.Count - 1);
                }
            }

            // The move sound plays for any movement press. It stays silent for a placeholder list:
            // first entry "Dummy" (any case) or blank, or fewer than two entries.
            if (input.IsMenuUp(ControllingPlayer) ||
                input.IsMenuUpBig(ControllingPlayer) ||
                input.IsMenuDown(ControllingPlayer) ||
                input.IsMenuDownBig(ControllingPlayer))
            {
                bool bShouldBeep = true;
                //make sure that the move is valid
                if (menuEntries.Count > 0 && HELPER.StringsAreIdenticalI(menuEntries[0].Text, "Dummy"))
                {
                    bShouldBeep = false;
                }
                if (menuEntries.Count > 0 && HELPER.StringsAreIdenticalI(menuEntries[0].Text, ""))
                {
                    bShouldBeep = false;
                }
                if (menuEntries.Count < 2)
                {
                    bShouldBeep = false;
                }
                if (bShouldBeep)
                {
                    SharedSounds.PlayCue("MenuMove");
                }
        
            }

            // Runs after every possible move, so the drawn window always contains the selection
            // before Draw.
            AdjustScrollWindow();

            // The checks below form one chain, so at most one action fires per frame, in the order
            // select, right/left, shoulders, triggers, cancel.
            PlayerIndex playerIndex;

            // Accept or cancel the menu? We pass in our ControllingPlayer, which may
            // either be null (to accept input from any player) or a specific index.
            // If we pass a null controlling player, the InputState helper returns to
            // us which player actually provided the input. We pass that through to
            // OnSelectEntry and OnCancel, so they can tell which player triggered them.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                OnSelectEntry(selectedEntry, playerIndex);
            }
            else if (input.IsMenuRight(ControllingPlayer, out playerIndex))
            {
                OnSmallIncreaseEntry(selectedEntry, playerIndex);
            }
            else if (input.IsMenuLeft(ControllingPlayer, out playerIndex))
            {
                OnSmallDecreaseEntry(selectedEntry, playerIndex);
            }
            else if (input.IsMenuRightShoulder(ControllingPlayer))
            {
                OnLargeIncreaseEntry(selectedEntry, playerIndex);
            }
            else if (input.IsMenuLeftShoulder(ControllingPlayer))
            {
                OnLargeDecreaseEntry(selectedEntry, playerIndex);
            }
            else if (input.IsMenuRightTrigger(ControllingPlayer))
            {
                OnHugeIncreaseEntry(selectedEntry, playerIndex);
            }
            else if (input.IsMenuLeftTrigger(ControllingPlayer))
            {
                OnHugeDecreaseEntry(selectedEntry, playerIndex);
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                OnCancel(playerIndex);
            }

        }


        /// <summary>
        /// This menu only handles select
        /// </summary>
        /// <param name="entryIndex"></param>
        /// <param name="playerIndex"></param>
        protected virtual void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
        {
            // Each handler does nothing on an empty menu and otherwise forwards to the selected
            // entry.
            if (menuEntries.Count == 0)
            {
                return;
            }
            menuEntries[selectedEntry].OnSelectEntry(playerIndex);
        }

        protected virtual void OnSmallIncreaseEntry(int entryIndex, PlayerIndex playerIndex)
        {
            if (menuEntries.Count == 0)
            {
                return;
            }
            menuEntries[selectedEntry].OnSmallIncreaseEntry(playerIndex);
        }

        protected virtual void OnSmallDecreaseEntry(int entryIndex, PlayerIndex playerIndex)
        {
            if (menuEntries.Count == 0)
            {
                return;
            }
            menuEntries[selectedEntry].OnSmallDecreaseEntry(playerIndex);
        }

        protected virtual void OnLargeIncreaseEntry(int entryIndex, PlayerIndex playerIndex)
        {
            if (menuEntries.Count == 0)
            {
                return;
            }
            menuEntries[selectedEntry].OnLargeIncreaseEntry(playerIndex);
        }

        protected virtual void OnLargeDecreaseEntry(int entryIndex, PlayerIndex playerIndex)
        {
            if (menuEntries.Count == 0)
            {
                return;
            }
            menuEntries[selectedEntry].OnLargeDecreaseEntry(playerIndex);
        }

        protected virtual void OnHugeIncreaseEntry(int entryIndex, PlayerIndex playerIndex)
        {
            if (menuEntries.Count == 0)
            {
                return;
            }
            menuEntries[selectedEntry].OnHugeIncreaseEntry(playerIndex);
        }

        protected virtual void OnHugeDecreaseEntry(int entryIndex, PlayerIndex playerIndex)
        {
            if (menuEntries.Count == 0)
            {
                return;
            }
            menuEntries[selectedEntry].OnHugeDecreaseEntry(playerIndex);
        }

        /// <summary>
        /// Handler for when the user has cancelled the menu.
        /// </summary>
        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();
        }

        /// <summary>
        /// Helper overload makes it easy to use OnCancel as a MenuEntry event handler.
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            OnCancel(e.PlayerIndex);
        }

        /// <summary>
        /// Lets the test executor pick an entry by its text, compared case-insensitively. The first
        /// match is highlighted and selected as player one, and the executor is told the selection is done. With no
        /// match the executor is not told.
        /// </summary>
        void CheckTestExecutorForAutomatedSelection()
        {
            string szSelection = "";
            if (GLOBALS.TestExecutorComponent.ScreenNeedsToMakeSelection(out szSelection))
            {
                for (int i = 0; i < menuEntries.Count; ++i)
                {
                    if (HELPER.StringsAreIdenticalI(menuEntries[i].Text, szSelection))
                    {
                        selectedEntry = i;
                        menuEntries[i].OnSelectEntry(PlayerIndex.One);
                        GLOBALS.TestExecutorComponent.ScreenIsDoneMakingSelection();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the menu.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            m_MenuVisibilityState.Update();

            // Update each nested MenuEntry object.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                // Entries update every frame, even those scrolled out of view. None counts as
                // selected while the screen is inactive.
                bool isSelected = IsActive && (i == selectedEntry);

                menuEntries[i].Update(this, isSelected, gameTime);
            }

            CheckTestExecutorForAutomatedSelection();
        }

        /// <summary>
        /// The result is on the 0-255 scale of TransitionAlpha, scaled by the menu's fade. For
        /// example, 200 with fMenuAlpha 0.5 gives 100.
        /// </summary>
        protected float GetAlphaAsFloat()
        {
            return TransitionAlpha * m_MenuVisibilityState.GetInfo().fMenuAlpha;
        }

        protected byte GetAlphaAsByte()
        {
            // The cast truncates, so 99.9 becomes 99.
            return (byte)(TransitionAlpha * m_MenuVisibilityState.GetInfo().fMenuAlpha);
        }

        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            //only draw if we should
            if (m_MenuVisibilityState.GetState() == MenuVisibilityState.Invisible)
            {
                return;
            }

            // While the screen is not active the menu is not drawn, except as it transitions off.
            if (IsActive == false && ScreenState != ScreenState.TransitionOff)
            {
                return;
            }

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // Entries start at the top-left of the safe area, pushed down by the title's line
            // height. For example, a logical height of 720 with fSafeAreaPercentage 0.9 puts the
            // top at -324 before the title bar is added, so the origin is the screen centre.
            float fTitleBarHeight = ScreenMath.ScreenToLogicalSize(GLOBALS.fTitleMenuScale * ScreenManager.Font.LineSpacing * ScreenMath.ScaleFactorVs800());
            float fAnchorLeft = -(ScreenMath.m_vLogicalScreenDims.X / 2.0f) * GLOBALS.fSafeAreaPercentage;
            float fAnchorTop = ((-ScreenMath.m_vLogicalScreenDims.Y / 2.0f) * GLOBALS.fSafeAreaPercentage) + fTitleBarHeight;
            Vector2 vAnchorPt = new Vector2(fAnchorLeft, fAnchorTop);

            //adjustment for the transition animation
            float fAnchorAdjust = (float)(Math.Pow(TransitionPosition, 2));
            // The offset grows with the square of TransitionPosition. Entries slide in from the
            // left by up to 64 units and otherwise shift right by up to 128. At position 0.5 the
            // inward shift is 0.25 × 64 = 16.
            if (ScreenState == ScreenState.TransitionOn)
            {
                vAnchorPt.X = vAnchorPt.X - (64.0f * fAnchorAdjust); 
            }
            else
            {
                vAnchorPt.X = vAnchorPt.X + (128.0f * fAnchorAdjust);
            }
           
            Vector2 vEntryPos = vAnchorPt;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            //only draw the menu items we need
            int iIndexLowerBound, iIndexUpperBound;

            // When there are no more entries than the window holds, all are drawn. Otherwise
            // exactly iScrollWindow entries are drawn, starting at iScrollAmount.
            if (menuEntries.Count <= iScrollWindow)
            {
                iIndexLowerBound = 0;
                iIndexUpperBound = MenuEntries.Count - 1;
            }
            else
            {
                iIndexLowerBound = iScrollAmount;
                iIndexUpperBound = iScrollAmount + iScrollWindow - 1;
            }

            for (int i = iIndexLowerBound; i <= iIndexUpperBound; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                bool isSelected = IsActive && (i == selectedEntry);
                menuEntries[i].SetScale(fScale);
                menuEntry.Draw(this, vEntryPos, m_MenuVisibilityState.GetInfo().fMenuAlpha, isSelected, gameTime);
                // Rows are spaced 1.2 times each entry's own height, so entries of mixed size
                // stack without overlap.
                vEntryPos.Y = vEntryPos.Y + (GLOBALS.fExtraMenuSpaceFactor*ScreenMath.ScreenToLogicalSize(menuEntry.GetHeight(this)));
            }

            //draw the menu indicators
            if (menuEntries.Count > 0)
            {
                float fTriSize = 10;
                float fTriHeight = ScreenMath.ScreenToLogicalSize(menuEntries[0].GetHeight(this));

                // The up arrow shows when entries are scrolled off the top. The down arrow shows
                // when any remain below the last drawn row, and it is placed below that row.
                if (iScrollAmount > 0)
                {
                    Vector2 vUpPos = new Vector2(vAnchorPt.X + (fTriSize / 2.0f), vAnchorPt.Y - ((fTriHeight / 2.0f) * GLOBALS.fExtraMenuSpaceFactor));
                    HELPER.DrawSprite(spriteBatch, SharedGraphics.m_YellowTri, fTriSize, vUpPos, 0.0f, SpriteEffects.None, Color.White);
                }
                if (iIndexUpperBound < (menuEntries.Count - 1))
                {
                    Vector2 vDownPos = new Vector2(vAnchorPt.X + (fTriSize / 2.0f), vEntryPos.Y + ((fTriHeight / 2.0f) * GLOBALS.fExtraMenuSpaceFactor * (1.0f + GLOBALS.fMenuScaleAddForSelected*2.0f)));
                    HELPER.DrawSprite(spriteBatch, SharedGraphics.m_YellowTri, fTriSize, vDownPos, 0.0f, SpriteEffects.FlipVertically, Color.White);
                }
            }

            float fMenuCenterX = 0.0f;

            float fMenuCenterY = (-ScreenMath.m_vLogicalScreenDims.Y / 2.0f) * GLOBALS.fSafeAreaPercentage; 
           

            fMenuCenterY += fTitleBarHeight / 2.0f;

            Vector2 vMenuCenter = new Vector2(fMenuCenterX, fMenuCenterY);

            // The title fades with the screen transition only, not with the menu's own fade.
            Color color = new Color(255, 255, 255, (int)TransitionAlpha);
            Color colorShadow = new Color(0, 0, 0, (int)TransitionAlpha);


            // Make the menu slide into place during transitions, using a
            // power curve to make things look more interesting (this makes
            // the movement slow down as it nears the end).
            vMenuCenter.Y -= fAnchorAdjust * 10.0f;

            Vector2 vMenuCenterShadow = vMenuCenter + GLOBALS.vMenuShadowOffset;

            // The shadow is drawn first so the title text lands on top of it.
            SharedFonts.DrawString(spriteBatch, eFonts.Miramonte_Bold, menuTitle, vMenuCenterShadow, colorShadow, GLOBALS.fTitleMenuScale * ScreenMath.ScaleFactorVs800(), eFontJustification.Center, false); 
            SharedFonts.DrawString(spriteBatch, eFonts.Miramonte_Bold, menuTitle, vMenuCenter, color, GLOBALS.fTitleMenuScale * ScreenMath.ScaleFactorVs800() , eFontJustification.Center, false); 

            spriteBatch.End();
        }

    }
}
