/*
 * Pairs an enabled flag with a FRAMEADVANCECOMMAND value; both are read through properties and
 * changed only by Set.
 */
using Microsoft.Xna.Framework; 
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content; 
using Microsoft.Xna.Framework.GamerServices; 
using Microsoft.Xna.Framework.Graphics; 
using Microsoft.Xna.Framework.Input; 
using Microsoft.Xna.Framework.Media; 

namespace GameStateManagement
{
    internal struct FRAMEADVANCEMODE
    {
        private bool m_bEnabled;
        private FRAMEADVANCECOMMAND m_Command;

        public bool bEnabled { get { return m_bEnabled; } }
        public FRAMEADVANCECOMMAND Command { get { return m_Command; } }

        public FRAMEADVANCEMODE(bool p_bEnabled, FRAMEADVANCECOMMAND p_Command)
        {
            m_bEnabled = p_bEnabled;
            m_Command = p_Command;
        }

        /// <summary>
        /// As a struct it is copied on assignment, so calling Set on a copy, such as a value
        /// returned by a property, leaves the original unchanged.
        /// </summary>
        public void Set(bool p_bEnabled, FRAMEADVANCECOMMAND p_Command)
        {
            m_bEnabled = p_bEnabled;
            m_Command = p_Command;
        }
    }
}
