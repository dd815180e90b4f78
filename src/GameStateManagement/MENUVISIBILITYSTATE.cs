using Microsoft.Xna.Framework;

namespace GameStateManagement
{
    /// <summary>
    /// The menu has 3 states: off screen, visible, or fading
    /// </summary>
    enum MenuVisibilityState
    {    
        Visible,
        Fading,
        Invisible,
    }

    /// <summary>
    /// The state advances only when Update is called: Visible, then Fading once the delay has
    /// passed (only if AutoFadeOut is set), then Invisible once the fade duration has passed.
    /// </summary>
    class MENUVISIBILITYSTATE
    {
        /// <summary>
        /// This starts as Visible, the enum's default value, until SetState is called.
        /// </summary>
        MenuVisibilityState m_state;

        int m_iDelayBeforeFading;   // constant
        int m_iFadeDuration;        // constant

        /// <summary>
        /// set this to change whether the menu auto fades out over time
        /// normally its on when there are players using voice commands 
        /// when there are no players, set this to false
        /// </summary>
        bool m_bAutoFadeOut;
        public bool AutoFadeOut
        {
            get { return m_bAutoFadeOut; }
            set { m_bAutoFadeOut = value; }
        }

        Timer m_Timer = new Timer();


        public MENUVISIBILITYSTATE(int iDelayBeforeFading, int iFadeDuration)
        {
            m_iDelayBeforeFading = iDelayBeforeFading;
            m_iFadeDuration = iFadeDuration;
        }

        public void SetState(MenuVisibilityState p_state)
        {
            switch (p_state)
            {
                case MenuVisibilityState.Visible:
                    m_state = MenuVisibilityState.Visible;
                    // Restarting the timer makes the delay count from each call. Calling
                    // SetState(Visible) again keeps the menu up for a further full delay.
                    m_Timer.Start();    //starts the timers to the end of the fading period
                    break;

                // A request for Fading is ignored and the current state is kept.
                case MenuVisibilityState.Fading: // it doesn't make sense to switch directly to this state
                    break;

                case MenuVisibilityState.Invisible:
                    m_state = MenuVisibilityState.Invisible;
                    break;
            }

        }



        public MenuVisibility GetInfo()
        {
            MenuVisibility p;
            p = new MenuVisibility();

            switch (m_state)
            {
                case MenuVisibilityState.Visible:
                    p.fMenuAlpha = 1.0f;
                    p.bVisible = true;
                    break;

                case MenuVisibilityState.Fading:

                    // This is the fraction of the fade already elapsed. With a 1000 ms fade and
                    // 250 ms elapsed, alpha is 0.75.
                    float fTimeFraction = (float)m_Timer.GetElapsedMS() / m_iFadeDuration;

                    p.fMenuAlpha =  1.0f - fTimeFraction;
                    // The clamp covers calls made after the fade time has passed but before Update
                    // has switched the state to Invisible.
                    p.fMenuAlpha = MathHelper.Clamp(p.fMenuAlpha, 0.0f, 1.0f);
                    p.bVisible = true;
                    break;

                case MenuVisibilityState.Invisible:
                default:
                    p.fMenuAlpha = 0.0f;
                    p.bVisible = false;
                    break;
            }

            // The state is returned so callers can tell Fading from Visible even when alpha is
            // still near 1.
            p.state = m_state;

            return p;

        }

        public MenuVisibilityState GetState() { return m_state; }

    

        public void Update()
        {
            switch (m_state)
            {
                case MenuVisibilityState.Visible:

                    // While AutoFadeOut is false the timer keeps running. If AutoFadeOut is turned
                    // on after the delay has already passed, fading starts on the next Update.
                    if (AutoFadeOut && m_Timer.GetElapsedMS() > m_iDelayBeforeFading)
                    {
                        m_state = MenuVisibilityState.Fading;
                        // Restarting the timer makes the fade fraction count from the start of the
                        // fade, not from when the menu was made visible.
                        m_Timer.Start();
                    }

                    break;

                case MenuVisibilityState.Fading:

                    // check if time's over
                    if (m_Timer.GetElapsedMS() > m_iFadeDuration)
                    {
                        m_state = MenuVisibilityState.Invisible;
                    }
                    break;

                case MenuVisibilityState.Invisible:
                default:
                    break;
            }


        }

    }
}
