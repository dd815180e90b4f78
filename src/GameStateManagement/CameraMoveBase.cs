/*
 * Times a camera move of a fixed length in milliseconds: Initiate starts the timer, and
 * GetLerpValue gives the fraction of that time passed.
 */
using Microsoft.Xna.Framework;

namespace GameStateManagement
{
    public class CameraMoveBase
    {
        private int m_DurationMS;
        private Timer m_Timer;

        protected CameraMoveBase()
        {
            m_DurationMS = 0;
            m_Timer = new Timer();
        }

        protected void Initiate(int iDurationMS)
        {
            m_DurationMS = iDurationMS;
            m_Timer.Start();
        }

        protected float GetLerpValue()
        {
            float fLerpValue;
            // The fraction is clamped to 0 to 1, so 250 ms into a 1000 ms move gives 0.25 and any
            // time past the end gives 1.
            fLerpValue = (float)m_Timer.GetElapsedMS() / (float)(m_DurationMS);
            fLerpValue = MathHelper.Clamp(fLerpValue, 0.0f, 1.0f);
            return fLerpValue;
        }

        public bool IsCameraMoveDone()
        {
            return m_Timer.GetElapsedMS() > m_DurationMS;
        }
    }
}
