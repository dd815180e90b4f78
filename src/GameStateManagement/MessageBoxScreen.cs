using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace GameStateManagement
{
    // --------------------------------------------------------------


    /// <summary>
    /// A popup message box screen, used to display "are you sure?"
    /// confirmation messages.
    /// </summary>
    class MessageBoxScreen : GameScreen
    {
        string message;
        Texture2D texBackground;

        #region Events

        public event EventHandler<PlayerIndexEventArgs> Accepted;
        public event EventHandler<PlayerIndexEventArgs> Cancelled;

        #endregion

        #region Initialization

        public MessageBoxScreen(string message)
        {
            this.message = message;

            // Marks the screen as a popup so the screens underneath keep drawing.
            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        public override void LoadContent()
        {
            texBackground = SharedGraphics.m_Black;
        }

        #endregion

        /// <summary>
        /// Responds to user Select and Cancel button presses.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;


            // Select takes priority over cancel when both are pressed in the same frame.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // Raise the accepted event, then exit the message box.
                if (Accepted != null)
                    Accepted(this, new PlayerIndexEventArgs(playerIndex));
                // The screen exits on either button even when nobody subscribes to the event.
                ExitScreen();
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                if (Cancelled != null)
                    Cancelled(this, new PlayerIndexEventArgs(playerIndex));
                ExitScreen();
            }
        }

        /// <summary>
        /// Draws the message box.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = SharedFonts.m_Fonts[0];

            // Darken down any other screens that were drawn beneath the popup.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            // Center the message text in the viewport.
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
            // Text is measured at the same scale used to draw it, so centering and the backing box
            // match what appears on screen.
            Vector2 textSize = (font.MeasureString(message) * GLOBALS.fMessageBoxScale * ScreenMath.ScaleFactorVs800());
            Vector2 textPosition = (viewportSize - textSize) / 2;

            // The background includes a border somewhat larger than the text itself.
            const int hPad = 32;
            const int vPad = 16;

            // For example, 200x40 text gives a 264x72 box, 32 px wider on each side and 16 px
            // taller above and below.
            Rectangle backgroundRectangle = new Rectangle((int)textPosition.X - hPad,
                                                          (int)textPosition.Y - vPad,
                                                          (int)textSize.X + hPad * 2,
                                                          (int)textSize.Y + vPad * 2);
            // White tint with TransitionAlpha fades both the box and the text as the popup moves
            // in and out.
            Color color = new Color(255, 255, 255, (int)TransitionAlpha);
            // Fade the popup alpha during transitions.

            // Draw the background rectangle.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            spriteBatch.Draw(texBackground, backgroundRectangle, color);

            // Draw the message box text.
            spriteBatch.DrawString(font, message, textPosition, color, 0.0f, Vector2.Zero, GLOBALS.fMessageBoxScale * ScreenMath.ScaleFactorVs800(), SpriteEffects.None, 0);
            spriteBatch.End();
        }
    }
}
