/*
 * Shows the information popup described by the InfoScreen XML file. The popup closes on a select,
 * a cancel or a Y press from the controlling player, and draws a "Back" button hint over the
 * layout.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace GameStateManagement
{
    class InfoScreen : DisplayXMLScreen
    {
        public InfoScreen() : base("Content\\XML\\InfoScreen.XML")
        {
        }
        public override void LoadContent()
        {
            base.LoadContent();
         }
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            // Any of the three presses closes the screen. base.HandleInput is not called, so these
            // are the only inputs handled.
            if (input.IsMenuSelect(ControllingPlayer,  out playerIndex))
            {
                ExitScreen();
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                ExitScreen();
            }else if (input.IsNewButtonPress(Buttons.Y,ControllingPlayer, out playerIndex))
                {
                    ExitScreen();
                }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

         }
        public void DrawHelp()
        {
            List<TEXTUREANDSTRING> rgHelp = new List<TEXTUREANDSTRING>();
     
            rgHelp.Add(new TEXTUREANDSTRING(SharedGraphics.m_texButtonB, "Back"));

            if (rgHelp.Count == 0)
                return;

            float fMarginVs640x480 = 7;
            float fSizeOfGlyphVsScreenHeight = .2f;

            HELPER.DrawHelpGlyphs(  this.ScreenManager.SpriteBatch, 
                                    rgHelp,
                                    fMarginVs640x480,
                                    fSizeOfGlyphVsScreenHeight,
                                    (float)this.TransitionAlpha * 1);
        }
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);


            // Drawn after the base layout, so the hint sits over the XML content.
            DrawHelp();
        }
    }
}
