using System;
using Microsoft.Xna.Framework;

namespace GameStateManagement
{
    /// <summary>
    /// One layer of the screen stack: a menu, a popup or the game itself. The ScreenManager
    /// updates and draws it, and moves it through ScreenState as it transitions on and off.
    /// </summary>
    abstract class GameScreen
    {
        #region Properties

        /// <summary>
        /// A popup doesn't cover the screens beneath it, so they keep drawing.
        /// </summary>
        public bool IsPopup
        {
            get { return m_bIsPopup; }
            protected set { m_bIsPopup = value; }
        }
        bool m_bIsPopup = false;

        public TimeSpan TransitionOnTime
        {
            get { return m_TransitionOnTime; }
            protected set { m_TransitionOnTime = value; }
        }
        TimeSpan m_TransitionOnTime = TimeSpan.Zero;

        public TimeSpan TransitionOffTime
        {
            get { return m_TransitionOffTime; }
            protected set { m_TransitionOffTime = value; }
        }
        TimeSpan m_TransitionOffTime = TimeSpan.Zero;

        /// <summary>
        /// 0 when the screen is fully on, 1 when it is fully off.
        /// </summary>
        public float TransitionPosition
        {
            get { return m_fTransitionPosition; }
            protected set { m_fTransitionPosition = value; }
        }
        float m_fTransitionPosition = 1;

        /// <summary>
        /// 255 when the screen is fully on, 0 when it is fully off.
        /// </summary>
        public byte TransitionAlpha
        {
            get { return (byte)(255 - TransitionPosition * 255); }
        }

        public ScreenState ScreenState
        {
            get { return m_ScreenState; }
            protected set { m_ScreenState = value; }
        }
        ScreenState m_ScreenState = ScreenState.TransitionOn;

        /// <summary>
        /// Set by ExitScreen: the screen transitions off, then removes itself.
        /// </summary>
        public bool IsExiting
        {
            get { return m_bIsExiting; }
            protected internal set { m_bIsExiting = value; }
        }
        bool m_bIsExiting = false;

        /// <summary>
        /// True while the screen is on (or coming on) and no other screen has the focus.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return !m_bOtherScreenHasFocus &&
                       (m_ScreenState == ScreenState.TransitionOn ||
                        m_ScreenState == ScreenState.Active);
            }
        }
        bool m_bOtherScreenHasFocus;

        public ScreenManager ScreenManager
        {
            get { return m_ScreenManager; }
            internal set { m_ScreenManager = value; }
        }
        ScreenManager m_ScreenManager;

        /// <summary>
        /// The player whose input this screen takes; null takes any player's.
        /// </summary>
        public PlayerIndex? ControllingPlayer
        {
            get { return m_ControllingPlayer; }
            internal set { m_ControllingPlayer = value; }
        }
        PlayerIndex? m_ControllingPlayer;

        #endregion

        #region Initialization

        public virtual void LoadContent() { }

        public virtual void UnloadContent() { }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Runs whatever the screen's state; moves the transition on or off.
        /// </summary>
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            m_bOtherScreenHasFocus = otherScreenHasFocus;

            if (m_bIsExiting)
            {
                m_ScreenState = ScreenState.TransitionOff;

                if (!UpdateTransition(gameTime, m_TransitionOffTime, 1))
                {
                    ScreenManager.RemoveScreen(this);
                }
            }
            else if (coveredByOtherScreen)
            {
                if (UpdateTransition(gameTime, m_TransitionOffTime, 1))
                {
                    m_ScreenState = ScreenState.TransitionOff;
                }
                else
                {
                    m_ScreenState = ScreenState.Hidden;
                }
            }
            else
            {
                if (UpdateTransition(gameTime, m_TransitionOnTime, -1))
                {
                    m_ScreenState = ScreenState.TransitionOn;
                }
                else
                {
                    m_ScreenState = ScreenState.Active;
                }
            }
        }

        /// <summary>
        /// Moves TransitionPosition towards 0 (direction -1) or 1 (direction 1); false once it
        /// has arrived.
        /// </summary>
        bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float fDelta;

            if (time == TimeSpan.Zero)
                fDelta = 1;
            else
                fDelta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);

            m_fTransitionPosition += fDelta * direction;

            if (((direction < 0) && (m_fTransitionPosition <= 0)) ||
                ((direction > 0) && (m_fTransitionPosition >= 1)))
            {
                m_fTransitionPosition = MathHelper.Clamp(m_fTransitionPosition, 0, 1);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the top screen that has the focus is given input.
        /// </summary>
        public virtual void HandleInput(InputState input) { }

        public virtual void Draw(GameTime gameTime) { }

        #endregion

        /// <summary>
        /// Transitions the screen off; it is removed once the transition ends.
        /// </summary>
        public void ExitScreen()
        {
            if (m_TransitionOffTime == TimeSpan.Zero)
            {
                ScreenManager.RemoveScreen(this);
            }
            else
            {
                m_bIsExiting = true;
            }
        }
    }
}
