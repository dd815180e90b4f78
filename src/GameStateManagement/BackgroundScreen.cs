using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


namespace GameStateManagement
{
    /// <summary>
    /// The background screen sits behind all the other menu screens.
    /// It draws a background image that remains fixed in place regardless
    /// of whatever transitions the screens on top of it are doing.
    /// </summary>
    class BackgroundScreen : GameScreen
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public BackgroundScreen()
        {
            // Both transitions take half a second, matching the menu screens drawn over this one.
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Loads graphics content for this screen, using its own ContentManager.
        /// </summary>
        public override void LoadContent()
        {
            // Created once and reused if content is loaded again. A private ContentManager means
            // Unload releases only this screen's assets.
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            backgroundTexture = content.Load<Texture2D>("Bitmaps\\Other\\LoadingScreen");
        
        }


        /// <summary>
        /// Unloads graphics content for this screen.
        /// </summary>
        public override void UnloadContent()
        {
            content.Unload();
        }


        /// <summary>
        /// Updates the background screen. Unlike most screens, this should not
        /// transition off even if it has been covered by another screen: it is
        /// supposed to be covered, after all! This overload forces the
        /// coveredByOtherScreen parameter to false in order to stop the base
        /// Update method wanting to transition off.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Passing false keeps this screen from transitioning off while the menus cover it.
            base.Update(gameTime, otherScreenHasFocus, false);
        }


        /// <summary>
        /// Draws the background screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            // Drawn at the full logical screen width in plain white, so transitions on the screens
            // above never fade or move it.
            HELPER.DrawSprite(spriteBatch, backgroundTexture, ScreenMath.m_vLogicalScreenDims.X, Vector2.Zero, 0.0f, SpriteEffects.None, Color.White);
            
            spriteBatch.End();
        }

        private ContentManager content;

        Texture2D backgroundTexture;

    }
}
