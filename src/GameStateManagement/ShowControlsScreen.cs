/*
 * Shows the help image over a backbuffer faded by the transition, drawn with an X offset that
 * shrinks to zero as the screen transitions on, and exits on a fresh press of A, B, X, Y, Start or
 * Back by the controlling player.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GameStateManagement
{
    class ShowControlsScreen : MenuScreen
    {
        public ShowControlsScreen()
            : base("Controls", 1.0f)
        {
            // The only entry is a placeholder; Draw here never calls the base Draw, so this screen
            // does not draw the menu entries.
            MenuEntries.Add(new MenuEntry("Dummy" ));
        }

        public override void LoadContent()
        {
        }

        public override void UnloadContent()
        {
        }


        // Update the logic of the menu
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Let the menu do its thing
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (IsActive == false)
            {
                return;
            }

        }


        /// <summary>
        /// Any of these buttons closes the controls screen
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;


            // Short-circuit evaluation stops at the first new press, so playerIndex holds that
            // button's player; any other input goes to MenuScreen's handling.
            if ( (input.IsNewButtonPress(Buttons.A, ControllingPlayer, out playerIndex)) ||
                 (input.IsNewButtonPress(Buttons.B, ControllingPlayer, out playerIndex)) ||
                 (input.IsNewButtonPress(Buttons.X, ControllingPlayer, out playerIndex)) ||
                 (input.IsNewButtonPress(Buttons.Y, ControllingPlayer, out playerIndex)) ||
                 (input.IsNewButtonPress(Buttons.Start, ControllingPlayer, out playerIndex)) ||
                 (input.IsNewButtonPress(Buttons.Back, ControllingPlayer, out playerIndex)))
            {
                ExitScreen();
            }
            else
            {
                base.HandleInput(input);
            }


        }


        private void DrawStuffs(GameTime gameTime)
        {
        }


        // Draws the menu    
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            ScreenManager.FadeBackBufferToBlack(this.TransitionAlpha);

            // TransitionAlpha runs from 0 to 255, so fAlpha runs from 0 to 1.
            float fAlpha = TransitionAlpha / 255.0f;

            // The offset passed to DrawSprite runs from -512 on X at fAlpha 0 to 0 at fAlpha 1; at
            // fAlpha 0.5 it is -256.
            Vector2 vOffset = new Vector2(-512f * (1 - fAlpha), 0);

            // NonPremultiplied blending treats the sprite's colours as straight alpha rather than
            // premultiplied alpha.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            HELPER.DrawSprite(spriteBatch, SharedGraphics.m_HelpScreen, ScreenMath.m_vLogicalScreenDims.X , vOffset, 0f, SpriteEffects.None, Color.White );
            spriteBatch.End();

        }


    }



}
