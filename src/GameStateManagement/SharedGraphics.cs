/*
 * Loads the game's shared textures once and keeps them in static fields, so any screen can draw
 * controller button glyphs, backgrounds, the logo and single-pixel fills. Initialize is an
 * instance method but writes only statics. It must run after GLOBALS.ContentManager is ready and
 * before drawing code reads these fields, which stay null until then. It also builds a fixed
 * 25-slot table that pairs buttons with their glyphs, filling the first four slots with A, B, X
 * and Y and blanking the rest.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GameStateManagement
{
    class SharedGraphics
    {
        public static Texture2D m_texButtonBack;
        public static Texture2D m_texButtonA;
        public static Texture2D m_texButtonB;
        public static Texture2D m_texButtonX;
        public static Texture2D m_texButtonY;
        public static Texture2D m_texButtonLeftShoulder;
        public static Texture2D m_texButtonRightShoulder;

        /// <summary>
        /// Private lookup table; every slot after the fourth holds a null button and a null
        /// texture.
        /// </summary>
        static ButtonAndBitmap[] m_ButtonAndBitmapArray;


        public static Texture2D m_YellowTri;
        public static Texture2D m_Black;
        public static Texture2D m_BlackWide;
        public static Texture2D m_HelpScreen;
        public static Texture2D m_Logo;
        public static Texture2D m_RStickClick;

        public static Texture2D m_WhitePixel;
        public static Texture2D m_BlackPixel;

        public static Texture2D m_texFist = null;
        public static float m_fFistSize = 12;

        public void Initialize()
        {
            m_texButtonBack = GLOBALS.ContentManager.Load<Texture2D>("Bitmaps\\Controller\\xboxControllerBack");
            m_texButtonA = GLOBALS.ContentManager.Load<Texture2D>("Bitmaps\\Controller\\xboxControllerButtonA");
            m_texButtonB = GLOBALS.ContentManager.Load<Texture2D>("Bitmaps\\Controller\\xboxControllerButtonB");
            m_texButtonX = GLOBALS.ContentManager.Load<Texture2D>("Bitmaps\\Controller\\xboxControllerButtonX");
            m_texButtonY = GLOBALS.ContentManager.Load<Texture2D>("Bitmaps\\Controller\\xboxControllerButtonY");
            m_texButtonLeftShoulder = GLOBALS.ContentManager.Load<Texture2D>("Bitmaps\\Controller\\xboxControllerLeftShoulder");
            m_texButtonRightShoulder = GLOBALS.ContentManager.Load<Texture2D>("Bitmaps\\Controller\\xboxControllerRightShoulder");

            m_RStickClick = GLOBALS.ContentManager.Load<Texture2D>("Bitmaps\\Controller\\RStickClick");
            m_YellowTri = GLOBALS.ContentManager.Load<Texture2D>("Bitmaps\\Other\\YellowTri");
            m_Black = GLOBALS.ContentManager.Load<Texture2D>("Bitmaps\\Other\\Black");
            m_BlackWide = GLOBALS.ContentManager.Load<Texture2D>("Bitmaps\\Other\\BlackWide");
            m_HelpScreen = GLOBALS.ContentManager.Load<Texture2D>("Bitmaps\\Other\\HelpScreen");
            m_Logo = GLOBALS.ContentManager.Load<Texture2D>("Bitmaps\\Other\\Logo");

            m_WhitePixel = GLOBALS.ContentManager.Load<Texture2D>("Bitmaps\\Other\\WhitePixel");
            m_BlackPixel = GLOBALS.ContentManager.Load<Texture2D>("Bitmaps\\Other\\BlackPixel");

            m_ButtonAndBitmapArray = new ButtonAndBitmap[25];

            int i = 0;
            // Every slot gets an object first, because Set is an instance call and would throw on
            // a null element.
            for (i = 0; i < 25; ++i)
            {
                m_ButtonAndBitmapArray[i] = new ButtonAndBitmap();
            }

            // The index restarts at zero. Each i++ advances after its use, which leaves i at 4 for
            // the loop below.
            i = 0;
            m_ButtonAndBitmapArray[i++].Set(Buttons.A, m_texButtonA);
            m_ButtonAndBitmapArray[i++].Set(Buttons.B, m_texButtonB);
            m_ButtonAndBitmapArray[i++].Set(Buttons.X, m_texButtonX);
            m_ButtonAndBitmapArray[i++].Set(Buttons.Y, m_texButtonY);

            // Continues from i = 4, so slots 4 through 24 are each set to a null button and a null
            // texture.
            for (; i < m_ButtonAndBitmapArray.Length; ++i)
            {
                m_ButtonAndBitmapArray[i].Set(null, null);
            }
        }
    }
}
