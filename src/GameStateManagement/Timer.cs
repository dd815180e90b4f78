/*
 * Measures wall-clock time since construction or the latest Start, using UtcNow so that time-zone
 * and daylight-saving changes do not shift it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;




namespace GameStateManagement
{
    public class Timer
    {
        DateTime m_dtStart;

        public Timer()
        {
            Start();
        }

        public void Start()
        {
            
            m_dtStart = DateTime.UtcNow;
        }

        public TimeSpan GetElapsed()
        {
            return DateTime.UtcNow - m_dtStart;
        }

        public int GetElapsedMS()
        {
            // The cast truncates, so 1.9 ms reads as 1.
            return  (int)GetElapsed().TotalMilliseconds;
        }

    }
}
