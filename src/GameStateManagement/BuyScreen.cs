/*
 * Runs a purchase prompt, laid out from an XML file, as a small state machine. HandleInput acts
 * only while waiting for a button press. On select, it asks HELPER to show the marketplace for
 * that controller; if that fails, it pushes an error message box and stays in the same state. On
 * cancel, it exits. Update then watches the Guide overlay: when the overlay closes, the screen
 * goes back to waiting for input if the game is still in trial mode, or exits otherwise.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;

namespace GameStateManagement
{
    class BuyScreen : DisplayXMLScreen
    {
        enum BuyScreenState
        {
            WaitingForButtonPress,
            WaitingForGuideUp,
            WaitingForGuideDown,
            Exitting,
        }

        /// <summary>
        /// Starts at WaitingForButtonPress, the enum's first value, because the field defaults to
        /// zero.
        /// </summary>
        BuyScreenState m_BuyScreenState;

        // Constructor.
        public BuyScreen()
            : base("Content\\XML\\BuyScreen.XML")
        {
        }

        public override void LoadContent()
        {
            base.LoadContent();
        }


        // Handles input for this screen.
        public override void HandleInput(InputState input)
        {
            if (m_BuyScreenState == BuyScreenState.WaitingForButtonPress)
            {
                PlayerIndex playerIndex;

                if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
                {
                    if (HELPER.ShowMarketplaceUIForSignedInGamerOrNot(playerIndex) == false)
                    {
                        ScreenManager.AddScreen(new MessageBoxScreen("Sorry, this controller's profile\ncannot purchase content"), playerIndex);
                        return;
                    }
                    // Otherwise move to the result state.
                    m_BuyScreenState = BuyScreenState.WaitingForGuideUp;
                }
                else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
                {
                    m_BuyScreenState = BuyScreenState.Exitting;
                    ExitScreen();
                }
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            switch (m_BuyScreenState)
            {
                case BuyScreenState.WaitingForGuideUp:
                    // The Guide may not be visible yet on the frame after the request. Waiting for
                    // it to appear before checking for it to close stops the closed check from
                    // passing at once.
                    if (Guide.IsVisible)
                    {
                        m_BuyScreenState = BuyScreenState.WaitingForGuideDown;
                    }
                    break;
                case BuyScreenState.WaitingForGuideDown:
                    if (Guide.IsVisible == false)
                    {
                        // Still being in trial mode once the Guide closes means no purchase took
                        // effect, so the player can try again.
                        if (Guide.IsTrialMode)
                        {
                            m_BuyScreenState = BuyScreenState.WaitingForButtonPress;
                        }
                        else
                        {
                            m_BuyScreenState = BuyScreenState.Exitting;
                            ExitScreen();
                        }
                    }
                    break;
                default:
                    break;
            }
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
    }
}
