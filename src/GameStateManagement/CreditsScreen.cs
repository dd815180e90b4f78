/*
 * Shows a scrolling credits list read from Content\XML\Credits.xml. LoadContent parses the scroll
 * settings and one line per CL element. The first Update stamps the game time that scrolling
 * counts from, and Draw then places every line from the seconds elapsed since that stamp. Lines
 * move from just below the logical screen toward its top, and the clock restarts once the last
 * line has gone past. A new press of Start, Back, A, B, X or Y leaves the screen; unloading raises
 * MenuItemChosen and resets the global pitch.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SCENEMANAGEMENT;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace GameStateManagement
{
    class CreditsScreen : MenuScreen
    {
        // some stuff that's just for this screen that I don't want to spread across the whole .h (should I start doing that? still don't know)
        const float fStartBelowScreenAmount = 5.0f;
        /// <summary>
        /// Stays false until the first Update. Draw renders nothing until then, so no frame is
        /// drawn while tsInitial is still zero, which would offset the lines by all the game time
        /// elapsed so far.
        /// </summary>
        bool m_bFinishedDeferredInit = false;

		public event EventHandler MenuItemChosen;

        readonly float fTopOfScreenBuffer = 10;
        /// <summary>
        /// Half the logical height is the value DrawCredits uses as its bottom edge. For example, a
        /// height of 480 gives 245, which is five units past that edge and not yet drawn.
        /// </summary>
        float fStartScreenPosition = ScreenMath.m_vLogicalScreenDims.Y / 2 + fStartBelowScreenAmount; // start below desired screen at loadtime
        /// <summary>
        /// Left-justified lines start 80% of the half-width left of centre; for example, a width of
        /// 800 gives -320.
        /// </summary>
        readonly float fLeftJustify = - ScreenMath.m_vLogicalScreenDims.X / 2 * 0.8f;

        List<CREDITLINE> m_CreditsList = new List<CREDITLINE>();

        /// <summary>
        /// Game time at which scrolling began. DeferredInit sets it, and it is moved forward each
        /// time the list has fully scrolled off, which restarts the scroll.
        /// </summary>
        TimeSpan tsInitial = TimeSpan.Zero;
        CREDITSETTINGS m_CS = new CREDITSETTINGS();

        public CreditsScreen() : base("Credits", 1.0f)
        {
            MenuEntry creditsback = new MenuEntry("Dummy");

            MenuEntries.Add(creditsback);
        }


        void DeferredInit(GameTime gameTime)
        {
            tsInitial = gameTime.TotalGameTime;         // this let's us start the credits scrolling at zero (timespanwise)

            m_bFinishedDeferredInit = true;
        }

        public override void LoadContent()
        {
            XElement xmlDoc = XElement.Load(TitleContainer.OpenStream("Content\\XML\\Credits.xml"));

            // Each explicit float conversion throws if its element is missing, so all three
            // settings are required in the file.
            m_CS.fDefaultFontSize = (float)xmlDoc.Element("DEFAULTFONTSIZE");
            m_CS.fLineSpacing = (float)xmlDoc.Element("LINESPACING");
            m_CS.fScrollPerSecond = (float)xmlDoc.Element("SCROLLPERSECOND");

            IEnumerable<XElement> creditLines = xmlDoc.Elements("CL").Select(el => el);
            CREDITLINE cc = new CREDITLINE();
            foreach (var el in creditLines)
            {
                cc.sz = (string)el.Element("TEXT");
                string szJust = (string)el.Element("JUST");
                // A CL element with no JUST child makes szJust null, and ToLower then throws.
                switch (szJust.ToLower())
                {
                    case "left":
                        cc.eJust = eFontJustification.Left;
                        break;
                    case "center":
                        cc.eJust = eFontJustification.Center;
                        break;
                    // Any other JUST value leaves eJust as it was set for the previous line,
                    // because cc is reused across iterations. The match ignores case because of
                    // ToLower.
                    default:
                        break;
                }
                // SIZE is optional; a missing element falls back to DEFAULTFONTSIZE.
                if (el.Element("SIZE") == null) // use default
                {
                    cc.fSize = m_CS.fDefaultFontSize;
                }
                else
                {
                    cc.fSize = (float)el.Element("SIZE");
                }
                m_CreditsList.Add(cc);
            }

            // Resets the game's elapsed-time tracking so the time spent loading is not reported as
            // one long frame.
            ScreenManager.Game.ResetElapsedTime();
        }

        public override void UnloadContent()
        {
			// let everybody know
			MenuItemChosen(null, null);
			StopMusic();
        }

		void StopMusic()
		{
			// Only the global "Pitch" variable is touched, set back to 1.0 through SharedSounds.
			SharedSounds.SetGlobalVariable("Pitch", 1.0f);
		}

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Runs once, on the first Update, so tsInitial comes from the GameTime of the first
            // frame in which this screen is updated.
            if (!m_bFinishedDeferredInit)
            {
                DeferredInit(gameTime);
            }
            
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }


        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            // A new press of any of these six buttons by the controlling player closes the screen.
            // MenuScreen's own input handling runs only when none of them is pressed.
            if (input.IsNewButtonPress(Buttons.Start, ControllingPlayer, out playerIndex) ||
                input.IsNewButtonPress(Buttons.Back, ControllingPlayer, out playerIndex) ||
                input.IsNewButtonPress(Buttons.B, ControllingPlayer, out playerIndex) ||
                input.IsNewButtonPress(Buttons.Y, ControllingPlayer, out playerIndex) ||
                input.IsNewButtonPress(Buttons.A, ControllingPlayer, out playerIndex) ||
                input.IsNewButtonPress(Buttons.X, ControllingPlayer, out playerIndex))
            {
                ExitScreen();
            }
            else
            {
                base.HandleInput(input);
            }
        }

        void DrawCredits(GameTime gameTime)
        {
            Vector2 vPos = new Vector2();
            // The first line's Y moves up by fScrollPerSecond for each second since tsInitial. For
            // example, a start of 245 at 30 per second puts it at 185 after two seconds.
            vPos.Y = fStartScreenPosition - (float)(gameTime.TotalGameTime.TotalSeconds - tsInitial.TotalSeconds) * m_CS.fScrollPerSecond;

            // work out drawing order, when scrolling down, we are rendering the list backwards from the end. 
            float fYTopOfScreen = -((ScreenMath.m_vLogicalScreenDims.Y / 2) + fTopOfScreenBuffer);
            float fYBottomOfScreen = (ScreenMath.m_vLogicalScreenDims.Y / 2);

            for (int nCounter =0; nCounter < m_CreditsList.Count; nCounter++)
            {
                if (m_CreditsList[nCounter].eJust == eFontJustification.Center)
                {
                    vPos.X = 0;
                }
                else
                {
                    vPos.X = fLeftJustify;
                }

                // Only lines strictly between the two edges are drawn. The extra
                // fTopOfScreenBuffer lets a line keep being drawn for a short way past the top
                // edge.
                if ((vPos.Y < fYBottomOfScreen) && (vPos.Y > fYTopOfScreen))
                {
                    // render on screen
                    SharedFonts.DrawString(this.ScreenManager.SpriteBatch, eFonts.Miramonte_Bold, m_CreditsList[nCounter].sz, vPos, Color.White, m_CreditsList[nCounter].fSize * ScreenMath.ScaleFactorVs800(), m_CreditsList[nCounter].eJust);
                }
                // Each following line sits fLineSpacing further down, whether or not the current
                // one was drawn.
                vPos.Y += m_CS.fLineSpacing;
            }
            // After the loop, vPos.Y is one spacing below the last line, so this fires once the
            // last line is more than one spacing above the top limit. Restarting tsInitial sends
            // the whole list back below the bottom edge.
            if (vPos.Y < fYTopOfScreen) // if the final item in the list is completely off screen. 
            {
                // reset. This will cause it to hitch after first scrolling. Might want to consider continuing credits offset so we don't hitch.
                tsInitial = gameTime.TotalGameTime;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (m_bFinishedDeferredInit)
            {
                // Credits are drawn only while the screen is active or transitioning on, not while
                // it transitions off.
                if (this.ScreenState == GameStateManagement.ScreenState.Active || this.ScreenState == GameStateManagement.ScreenState.TransitionOn)
                {
                    // Straight-alpha blending is used for the font sprites.
                    ScreenManager.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                    DrawCredits(gameTime);
                    ScreenManager.SpriteBatch.End();
                }
            }
        }
    }
}
