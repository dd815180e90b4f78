using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameStateManagement
{
    /// <summary>
    /// Holds the stack of screens, updates them, gives input to the top screen that has the
    /// focus, and draws them bottom to top.
    /// </summary>
    class ScreenManager : DrawableGameComponent
    {
        List<GameScreen> m_Screens = new List<GameScreen>();
        List<GameScreen> m_ScreensToUpdate = new List<GameScreen>();

        InputState m_Input = new InputState();

        SpriteBatch m_SpriteBatch;
        bool m_bIsInitialized;

        public ScreenManager(Game game)
            : base(game)
        {
        }

        public SpriteBatch SpriteBatch
        {
            get { return m_SpriteBatch; }
        }

        /// <summary>
        /// The menu font: the same font as SharedFonts.m_Fonts[0].
        /// </summary>
        public SpriteFont Font
        {
            get { return SharedFonts.m_Fonts[(int)eFonts.Miramonte_Bold]; }
        }

        public override void Initialize()
        {
            base.Initialize();
            m_bIsInitialized = true;
        }

        protected override void LoadContent()
        {
            m_SpriteBatch = new SpriteBatch(GraphicsDevice);

            foreach (GameScreen screen in m_Screens)
            {
                screen.LoadContent();
            }
        }

        protected override void UnloadContent()
        {
            foreach (GameScreen screen in m_Screens)
            {
                screen.UnloadContent();
            }
        }

        public override void Update(GameTime gameTime)
        {
            m_Input.Update();
            SharedSounds.Update();

            // A copy, since screens add and remove screens while they update.
            m_ScreensToUpdate.Clear();
            m_ScreensToUpdate.AddRange(m_Screens);

            bool bOtherScreenHasFocus = false;
            bool bCoveredByOtherScreen = false;

            // From the top of the stack down.
            while (m_ScreensToUpdate.Count > 0)
            {
                GameScreen screen = m_ScreensToUpdate[m_ScreensToUpdate.Count - 1];
                m_ScreensToUpdate.RemoveAt(m_ScreensToUpdate.Count - 1);

                screen.Update(gameTime, bOtherScreenHasFocus, bCoveredByOtherScreen);

                if (screen.ScreenState == ScreenState.TransitionOn ||
                    screen.ScreenState == ScreenState.Active)
                {
                    if (!bOtherScreenHasFocus)
                    {
                        screen.HandleInput(m_Input);
                        bOtherScreenHasFocus = true;
                    }

                    if (!screen.IsPopup)
                    {
                        bCoveredByOtherScreen = true;
                    }
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (GameScreen screen in GetScreens())
            {
                if (screen.ScreenState == ScreenState.Hidden)
                    continue;

                screen.Draw(gameTime);
            }
        }

        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer)
        {
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;
            screen.IsExiting = false;

            if (m_bIsInitialized)
            {
                screen.LoadContent();
            }

            m_Screens.Add(screen);
        }

        /// <summary>
        /// Removes a screen at once, with no transition; ExitScreen is the gradual way.
        /// </summary>
        public void RemoveScreen(GameScreen screen)
        {
            if (m_bIsInitialized)
            {
                screen.UnloadContent();
            }

            m_Screens.Remove(screen);
            m_ScreensToUpdate.Remove(screen);
        }

        /// <summary>
        /// A copy of the stack, so callers may add or remove screens while looping over it.
        /// </summary>
        public GameScreen[] GetScreens()
        {
            return m_Screens.ToArray();
        }

        public void SetAutoRepeatFrequency(int i)
        {
            m_Input.SetAutoRepeatFrequency(i);
        }

        /// <summary>
        /// Darkens the whole screen by alpha (0 to 255), for popups and transitions.
        /// </summary>
        public void FadeBackBufferToBlack(int alpha)
        {
            Viewport viewport = GraphicsDevice.Viewport;

            m_SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            m_SpriteBatch.Draw(SharedGraphics.m_WhitePixel,
                               new Rectangle(0, 0, viewport.Width, viewport.Height),
                               new Color((byte)0, (byte)0, (byte)0, (byte)alpha));
            m_SpriteBatch.End();
        }
    }
}
