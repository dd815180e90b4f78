using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameStateManagement
{
    // -------------------------------------------------------------------

    /// <summary>
    /// Helper class represents a single entry in a MenuScreen. By default this
    /// just draws the entry text string, but it can be customized to display menu
    /// entries in different ways. This also provides an event that will be raised
    /// when the menu entry is selected.
    /// </summary>
    class MenuEntry : IComparable<MenuEntry>
    {
        private bool bEnabled = true;

        public bool Enabled
        {
            get
            {
                return bEnabled;
            }
            set
            {
                bEnabled = value;
            }
        }

        /// <summary>
        /// The text rendered for this entry.
        /// </summary>
        string text;
        string[] helptext;
        float m_fScale;

        /// <summary>
        /// Gets or sets the text of this menu entry.
        /// </summary>
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }
        public string HelpText
        {
            get
            {
                String ret = "";
                // Rebuilds the text from the split lines; reading it before any setter call
                // throws, because helptext is still null.
                foreach (string s in helptext)
                {
                    ret += s;
                    ret += '\n';
                }
                // Removes the trailing newline added after the last line so the result matches
                // what was set.
                ret = ret.TrimEnd('\n');
                return ret;
            }
            set
            {
                // Help text is stored one line per element so the help drawer can lay out each
                // line.
                helptext = value.Split('\n');
            }
        }

        object m_Object;

        public object Tag
        {
            set
            {
                m_Object = value;
            }
            get
            {
                return m_Object;
            }
        }


        /// <summary>
        /// Gets or sets the text font to use for this menu item.
        /// If this is null, we default it to the screen manager's font
        /// when the entry is drawn.
        /// </summary>
        SpriteFont m_StoredFont;


        /// <summary>
        /// Stores the percentage of the selection fade for the current
        /// selector
        /// </summary>
        float selectionFade;


        #region Events

        /// <summary>
        /// Event raised when the menu entry is selected.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Selected;
        public event EventHandler<PlayerIndexEventArgs> SmallIncrease;
        public event EventHandler<PlayerIndexEventArgs> SmallDecrease;
        public event EventHandler<PlayerIndexEventArgs> LargeIncrease;
        public event EventHandler<PlayerIndexEventArgs> LargeDecrease;
        public event EventHandler<PlayerIndexEventArgs> HugeIncrease;
        public event EventHandler<PlayerIndexEventArgs> HugeDecrease;

        /// <summary>
        /// Method for raising the Selected event.
        /// </summary>
        protected internal virtual void OnSelectEntry(PlayerIndex playerIndex)
        {
            if (Selected != null)
                Selected(this, new PlayerIndexEventArgs(playerIndex));
        }
        protected internal virtual void OnSmallIncreaseEntry(PlayerIndex playerIndex)
        {
            if (SmallIncrease != null)
                SmallIncrease(this, new PlayerIndexEventArgs(playerIndex));
        }
        protected internal virtual void OnSmallDecreaseEntry(PlayerIndex playerIndex)
        {
            if (SmallDecrease != null)
                SmallDecrease(this, new PlayerIndexEventArgs(playerIndex));
        }
        protected internal virtual void OnLargeDecreaseEntry(PlayerIndex playerIndex)
        {
            if (LargeDecrease != null)
                LargeDecrease(this, new PlayerIndexEventArgs(playerIndex));
        }
        protected internal virtual void OnLargeIncreaseEntry(PlayerIndex playerIndex)
        {
            if (LargeIncrease != null)
                LargeIncrease(this, new PlayerIndexEventArgs(playerIndex));
        }
        protected internal virtual void OnHugeDecreaseEntry(PlayerIndex playerIndex)
        {
            if (HugeDecrease != null)
                HugeDecrease(this, new PlayerIndexEventArgs(playerIndex));
        }
        protected internal virtual void OnHugeIncreaseEntry(PlayerIndex playerIndex)
        {
            if (HugeIncrease != null)
                HugeIncrease(this, new PlayerIndexEventArgs(playerIndex));
        }
        #endregion

        /// <summary>
        /// Constructs a new menu entry with the specified text.
        /// </summary>
        public MenuEntry(string text)
        {
            this.text = text;
            m_fScale = 1.0f;
        }


        #region Update and Draw


        /// <summary>
        /// Updates the menu entry modifying the current selectionFade value.
        /// </summary>
        public virtual void Update(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            // Fade runs at 4 per second, so a full 0 to 1 selection fade takes 0.25 s.
            float fade = (float)gameTime.ElapsedGameTime.TotalSeconds * 4;

            if (isSelected)
                selectionFade = Math.Min(selectionFade + fade, 1f);
            else
                selectionFade = Math.Max(selectionFade - fade, 0);
        }

        /// <summary>
        /// Draws the menu entry. This can be overridden to customize the appearance.
        /// </summary>
        /// <param name="screen"></param>
        /// <param name="position"></param>
        /// <param name="fAlpha">this is 1 except  when we are transitioning one on/off the screen</param>
        /// <param name="isSelected"></param>
        /// <param name="gameTime"></param>
        public virtual void Draw(MenuScreen screen, Vector2 position,
                                 float fAlpha, bool isSelected, GameTime gameTime)
        {
            // this call is drawing
            ScreenManager mgr = screen.ScreenManager;
            SpriteBatch spriteBatch = mgr.SpriteBatch;

            if (m_StoredFont == null)
                m_StoredFont = mgr.Font;

            Color color;
            float fScale;
            eFontJustification justification;

            // For example, fAlpha 1 gives 0 to subtract and fAlpha 0.5 gives 127; both colour
            // alphas below drop by this amount.
            byte byAlphaDrop = (byte)(255 * (1 - fAlpha));

            // A MENUENTRYINFO tag overrides the passed position, colour, scale and justification,
            // and skips the alpha fading applied below.
            if (Tag != null && Tag is MENUENTRYINFO)
            {
                MENUENTRYINFO p_MenuEntryInfo = (Tag as MENUENTRYINFO);
                //  overwrite the color color
                color = p_MenuEntryInfo.TextColor;
                fScale = p_MenuEntryInfo.fScale;
                position = p_MenuEntryInfo.vPosition;
                justification = p_MenuEntryInfo.eJust;
            }
            else
            {
                // Draw the selected entry in the selected color, otherwise the unselected one.
                if (Enabled)
                {
                    color = isSelected ? GLOBALS.MenuColorSelected : GLOBALS.MenuColorUnselected;
                }
                else
                {
                    color = isSelected ? GLOBALS.MenuColorSelectedDisabled : GLOBALS.MenuColorUnselectedDisabled;
                }

                // The menu's own fade comes off the transition alpha, down to 0 and not below.
                color.A = (byte)Math.Max(screen.TransitionAlpha - byAlphaDrop, 0);

                // Grow the selected menu entry.
                fScale = m_fScale +
                    GLOBALS.fMenuScaleAddForSelected * selectionFade;

                justification = eFontJustification.Left;

            }

            // Half the extra line height from growing the text is moved up below so a scaled entry
            // stays vertically centred.
            float offsetForTextSwap = (ScreenMath.ScreenToLogicalSize(ScreenMath.ScaleFactorVs800() * (fScale - m_fScale) * SharedFonts.m_Fonts[0].LineSpacing));

            position -= new Vector2(0, offsetForTextSwap / 2);
            string TrueText = HELPER.GetCleanedText(text, m_StoredFont);


            // Draw text, centered on the middle of each line.
            Color ShadowColor = new Color((byte)(0), (byte)(0), (byte)(0), screen.TransitionAlpha);
            ShadowColor.A = (byte)Math.Max(ShadowColor.A - byAlphaDrop, 0);
            Vector2 NewPosition = position + GLOBALS.vMenuShadowOffset;
            float fTextScale = fScale * ScreenMath.ScaleFactorVs800();
            // The shadow is drawn first with the same scale, so the main text lands on top of it.
            SharedFonts.DrawString(spriteBatch, eFonts.Miramonte_Bold, TrueText, NewPosition, ShadowColor, fTextScale,
                justification);

            SharedFonts.DrawString(spriteBatch, eFonts.Miramonte_Bold, TrueText, position, color, fTextScale,
                justification);

            // A MENUENTRYISBAR tag draws its bar after the text, centred on the line: the filled
            // fraction in SolidColor and the rest in BackgroundColor, faded with the entry.
            if (Tag is MENUENTRYISBAR)
            {
                MENUENTRYISBAR bar = (MENUENTRYISBAR)Tag;
                Vector2 vText = SharedFonts.m_Fonts[(int)eFonts.Miramonte_Bold].MeasureString(TrueText) * fTextScale;
                Vector2 vBar = bar.vBarSize * ScreenMath.ScaleFactorVs800();
                Vector2 vCorner = ScreenMath.LogicalToScreenPoint(position) + new Vector2(vText.X + vBar.Y, (vText.Y - vBar.Y) / 2);
                int iFilled = (int)(vBar.X * bar.fPercentage);
                Color solid = bar.SolidColor, background = bar.BackgroundColor;
                solid.A = (byte)(solid.A * color.A / 255);
                background.A = (byte)(background.A * color.A / 255);
                spriteBatch.Draw(SharedGraphics.m_WhitePixel, new Rectangle((int)vCorner.X, (int)vCorner.Y, iFilled, (int)vBar.Y), solid);
                spriteBatch.Draw(SharedGraphics.m_WhitePixel, new Rectangle((int)vCorner.X + iFilled, (int)vCorner.Y, (int)vBar.X - iFilled, (int)vBar.Y), background);
            }

            if (isSelected)
            {
                Color p_Color = Color.White;
                p_Color.A -= byAlphaDrop;
                // Help text is drawn only for the selected entry and only when it has been set.
                if (helptext != null)
                    SharedFonts.DrawHelpText(spriteBatch, eFonts.Miramonte_Bold, helptext, p_Color, false);
            }
        }


        /// <summary>
        /// Queries how much space this menu entry requires.
        /// </summary>
        public virtual int GetHeight(MenuScreen screen)
        {
            // we could drop this function, but I want to keep the member variable
            // that is set by the bigger/smaller functions below
            //
            return (int)(screen.ScreenManager.Font.LineSpacing * m_fScale * ScreenMath.ScaleFactorVs800());
        }

        public void SetScale(float fScale)
        {
            m_fScale = fScale;
        }

        #endregion

        #region IComparable<MenuEntry> Members

        /// <summary>
        /// Comparing MenuEntries is just comparing the names, case-insensitive.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(MenuEntry other)
        {
            // Case-insensitive compare, so sorted menus ignore letter case.
            return string.Compare(text, other.text, true);
        }

        #endregion
    }
}
