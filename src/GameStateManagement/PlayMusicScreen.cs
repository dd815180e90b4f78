/*
 * Shows a confirm screen laid out from XML and turns menu select or cancel input into its Accepted
 * or Cancelled event before closing. LoadContent, Update and Draw only pass through to
 * DisplayXMLScreen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GameStateManagement
{
    /// <summary>
    /// Confirm/cancel screen laid out from XML; A (or Enter) raises Accepted and B (or Esc) raises
    /// Cancelled, then the screen closes.
    /// </summary>
    internal class PlayMusicScreen : DisplayXMLScreen
    {
        public event EventHandler<PlayerIndexEventArgs> Accepted;

        public event EventHandler<PlayerIndexEventArgs> Cancelled;

        /// <summary>
        /// The layout path is relative, written with escaped backslashes, and is handed to
        /// DisplayXMLScreen unchanged.
        /// </summary>
        public PlayMusicScreen()
            : base("Content\\XML\\PlayMusicScreen.XML")
        {
        }


        public override void LoadContent()
        {
            base.LoadContent();
        }


        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;
            // Select is checked first, so when select and cancel both register in one call only
            // Accepted is raised.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                PlayerIndexEventArgs e = new PlayerIndexEventArgs(playerIndex);
                // Handlers run before ExitScreen is called, so they can add screens of their own
                // first.
                Accepted(this, e);
                ExitScreen();
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                PlayerIndexEventArgs arg = new PlayerIndexEventArgs(playerIndex);
                Cancelled(this, arg);
                ExitScreen();
            }
        }


        public override void Update(GameTime gameTime,
                                                           bool otherScreenHasFocus,
                                                           bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }


        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
    }
}
