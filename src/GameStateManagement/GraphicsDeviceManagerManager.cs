/*
 * Holds a Game and a GDMTTYPE and, only when the type is XBOX360, a GraphicsDeviceManager created
 * in the constructor. Every member checks that same type before it touches the manager. For any
 * other type the manager field stays null: the size properties read 0 and ignore writes,
 * SetPreferredBackBufferSizes does nothing and GraphicsDevice returns null, so callers must be
 * ready for those values instead of a device.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameStateManagement
{
    /// <summary>
    /// Wraps GraphicsDeviceManager; the XBOX360 type, which every GDMTTYPE equals here, creates a
    /// real device manager.
    /// </summary>
    public class GraphicsDeviceManagerManager
    {
        /// <summary>
        /// Set once in the constructor; only XBOX360 pairs with a non-null m_GraphicsDeviceManager,
        /// which is why every member tests it.
        /// </summary>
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

        /// <summary>
        /// Only stores both preferred sizes; XNA uses them when the device is created or when
        /// changes are applied, and nothing here applies them.
        /// </summary>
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
            // Protected, so outside code changes the sizes only through
            // SetPreferredBackBufferSizes.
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

        /// <summary>
        /// Can be null for a non-XBOX360 type, and also from XNA itself before the device has been
        /// created.
        /// </summary>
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
