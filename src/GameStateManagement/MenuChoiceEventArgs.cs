using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

using Microsoft.Xna.Framework.GamerServices; 
using Microsoft.Xna.Framework.Media; 

namespace GameStateManagement
{
    /// <summary>
    /// Class describing a menu event.
    /// </summary>
    internal class GenericMenuChoiceEventArgs : EventArgs
    {
        /// <summary>
        /// Null when the choice did not come from a specific controller.
        /// </summary>
        private PlayerIndex? _playerIndex;
        private int _iChoiceIndex;
        private object _Tag;

        public GenericMenuChoiceEventArgs(PlayerIndex? playerIndex, int iChoiceIndex, object tag)
        {
            _playerIndex = playerIndex;
            _iChoiceIndex = iChoiceIndex;
            _Tag = tag;
        }

        public GenericMenuChoiceEventArgs(PlayerIndex? playerIndex, int iChoiceIndex)
            : this(playerIndex, iChoiceIndex, null)
        {
            // Nothing; it just forwards to the other one.
        }

        public PlayerIndex? PlayerIndex { get { return _playerIndex; } }
        public int ChoiceIndex { get { return _iChoiceIndex; } }
        public object UserObject { get { return _Tag; } }
    }

    /// <summary>
    /// Carries the path of choice indices through nested menus; the list is stored as given, not
    /// copied.
    /// </summary>
    internal class NestedMenuChoiceEventArgs : EventArgs
    {
        private PlayerIndex? _playerIndex;
        private List<int> _iChoiceIndices;
        private object _Tag;

        public NestedMenuChoiceEventArgs(PlayerIndex? playerIndex, List<int> iChoiceIndices, object tag)
        {
            _playerIndex = playerIndex;
            _Tag = tag;
            _iChoiceIndices = iChoiceIndices;
        }

        public NestedMenuChoiceEventArgs(PlayerIndex playerIndex, List<int> iChoiceIndices)
            : this((PlayerIndex?)playerIndex, iChoiceIndices, null)
        {
            // Nothing; it just forwards to the other one.
        }

        public PlayerIndex? PlayerIndex { get { return _playerIndex; } }
        public List<int> ChoiceIndices { get { return _iChoiceIndices; } }
        public object UserObject { get { return _Tag; } }
    }

    /// <summary>
    /// Wraps GraphicsDeviceManager; the XBOX360 type, which every GDMTTYPE equals here, creates a
    /// real device manager.
    /// </summary>
    public class GraphicsDeviceManagerManager
    {
        private GDMTTYPE m_GDMType;
        private GraphicsDeviceManager m_GraphicsDeviceManager;
        private Game m_Game;

        public GraphicsDeviceManagerManager(Game game, GDMTTYPE type)
        {
            m_GDMType = type;
            m_Game = game;

            if (m_GDMType == GDMTTYPE.XBOX360)
            {
                // XNA expects the GraphicsDeviceManager to be created during Game construction,
                // before initialization, so this wrapper should be built in the Game constructor.
                m_GraphicsDeviceManager = new GraphicsDeviceManager(m_Game);
            }
        }

        public void SetPreferredBackBufferSizes(int width, int height)
        {
            if (m_GDMType == GDMTTYPE.XBOX360)
            {
                m_GraphicsDeviceManager.PreferredBackBufferWidth = width;
                m_GraphicsDeviceManager.PreferredBackBufferHeight = height;
            }
        }

        public int PreferredBackBufferWidth
        {
            get
            {
                if (m_GDMType == GDMTTYPE.XBOX360)
                {
                    return m_GraphicsDeviceManager.PreferredBackBufferWidth;
                }
                else
                {
                    return 0;
                }
            }
            protected set
            {
                if (m_GDMType == GDMTTYPE.XBOX360)
                {
                    m_GraphicsDeviceManager.PreferredBackBufferWidth = value;
                }
            }
        }

        public int PreferredBackBufferHeight
        {
            get
            {
                if (m_GDMType == GDMTTYPE.XBOX360)
                {
                    return m_GraphicsDeviceManager.PreferredBackBufferHeight;
                }
                else
                {
                    return 0;
                }
            }
            protected set
            {
                if (m_GDMType == GDMTTYPE.XBOX360)
                {
                    m_GraphicsDeviceManager.PreferredBackBufferHeight = value;
                }
            }
        }

        public GraphicsDevice GraphicsDevice
        {
            get
            {
                if (m_GDMType == GDMTTYPE.XBOX360)
                {
                    return m_GraphicsDeviceManager.GraphicsDevice;
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
