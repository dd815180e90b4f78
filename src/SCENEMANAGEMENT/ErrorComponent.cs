using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace SCENEMANAGEMENT
{
    /// <summary>
    /// Debug overlay that shows the last six messages. They stay fully visible for 2 seconds, then
    /// fade out over 1.5 seconds.
    /// </summary>
    public class ErrorComponent : DrawableGameComponent
    {
        public const uint uiNumDebugScreenTextMessages = 6;

        private string[] m_szDebugMessages;

        private SpriteBatch spriteBatch;
        private bool m_bInitialized = false;

        private ErrorComponentState m_State;
        private readonly int iMessageDurationMS = 2000; // no change
        private readonly int iMessageFadeoutMS = 1500; // no change

        private Timer m_TimerSinceLastUpdated = new Timer(); // time since we visited this state last

        enum ErrorComponentState
        {
            NonVisible = 0,
            Displaying,
            Fading
        }


        /// <summary>
        /// The timer starts here, but m_State defaults to NonVisible, so nothing shows until the
        /// first message arrives.
        /// </summary>
        public ErrorComponent(Game game)
            : base(game)
        {
            m_bInitialized = false;
            m_TimerSinceLastUpdated.Start(); // start the timer when we create it
        }

        public override void Initialize()
        {
            base.Initialize();

            // Create the debug screen text items
            m_szDebugMessages = new string[uiNumDebugScreenTextMessages];

            for (int idx = 0; idx < m_szDebugMessages.Length; idx++)
            {
                m_szDebugMessages[idx] = null;
            }

            // set_up the sprite_batch
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // we are now ready to go
            m_bInitialized = true;
        }

        public override void Update(GameTime gameTime)
        {
            switch (m_State)
            {
                case ErrorComponentState.NonVisible:
                    return; // no processing to do
                case ErrorComponentState.Displaying:
                    {
                        if (m_TimerSinceLastUpdated.GetElapsedMS() > iMessageDurationMS)
                        {
                            m_State = ErrorComponentState.Fading;
                        }
                    }
                    break;
                case ErrorComponentState.Fading:
                    {
                        // Both thresholds are measured from the last message, so fading ends 3500
                        // ms after it was added.
                        if (m_TimerSinceLastUpdated.GetElapsedMS() > (iMessageDurationMS + iMessageFadeoutMS))
                        {
                            m_State = ErrorComponentState.NonVisible;
                            // clear all of the text out so it doesn't pop back in
                            for (int idx = 0; idx < m_szDebugMessages.Length; idx++)
                            {
                                m_szDebugMessages[idx] = null;
                            }
                        }
                    }
                    break;
            }

            base.Update(gameTime);
        }


        public override void Draw(GameTime gameTime)
        {
            int iCounter = 0;

            // iCounter is always 0 here, so yAdjust is always -46.
            float yAdjust = GLOBALS.fDebugTextY + (GLOBALS.fDebugTextSpacing * iCounter); // kinda hacky. -46 is half the debug screen size , 5 is font desired line spacing bla bla
            Color textColor;
            textColor = new Color();


            switch(m_State)
            {
                case ErrorComponentState.NonVisible:
                    return;
                case ErrorComponentState.Displaying:
                    {
                        textColor = Color.White;
                        textColor.A = 255;
                    }
                    break;
                case ErrorComponentState.Fading:
                    {
                        textColor = Color.White;
                        float fTime = (float)m_TimerSinceLastUpdated.GetElapsedMS() - iMessageDurationMS;
                        // Worked example: 750 ms into the fade gives 1 - 750/1500 = 0.5, so alpha
                        // is 127. The clamp stops alpha going negative if Draw runs after the fade
                        // but before Update resets the state.
                        float alpha = 1.0f - fTime / iMessageFadeoutMS;
                        alpha = MathHelper.Clamp(alpha, 0.0f, 1.0f);
                        textColor.A = (byte)(255 * alpha);
                    }
                    break;
            }
            for (int idx = 0; idx < m_szDebugMessages.Length; idx++)
            {
                if (m_szDebugMessages[idx] != null)
                {
                    SharedFonts.DrawString(this.spriteBatch, eFonts.Miramonte_Bold, m_szDebugMessages[idx], new Vector2(GLOBALS.fDebugTextX, yAdjust + (GLOBALS.fDebugTextSpacing * idx)), textColor, GLOBALS.fDebugTextSize, eFontJustification.Left);
                }
            }
        }

        /// <summary>
        /// Adds a line of text to the debug screen.
        /// </summary>
        [System.Diagnostics.ConditionalAttribute("DEBUG")]
        public void AddDebugMessage(string szMessage)
        {
            // Messages added before Initialize are dropped, because the array does not exist yet.
            if (m_bInitialized)             // ban the idiots from calling us before we have been initialized. sigh . Comes down to correct usage of the class, sorry
            {
                // Shifts every message up one slot so the newest always goes at the bottom and the
                // oldest falls off the top.
                for (int idx = 0; idx < m_szDebugMessages.Length - 1; idx++)
                {
                    m_szDebugMessages[idx] = m_szDebugMessages[idx + 1];
                }
                m_szDebugMessages[m_szDebugMessages.Length - 1] = szMessage;

                // Each new message restarts the display and fade timing.
                m_TimerSinceLastUpdated.Start(); // start the timer 
                m_State = ErrorComponentState.Displaying; // time for some action. Just in case we are in non-visible state to show some error you never saw that the user reported.
            }
        }

        [System.Diagnostics.ConditionalAttribute("DEBUG")]
        public void AddWarningScreen(string szMessage)
        {
        }
    }
}
