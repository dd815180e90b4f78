using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GameStateManagement
{
    /// <summary>
    /// Fonts shared by all screens, indexed by eFonts, drawn in the logical coordinates of
    /// ScreenMath. Initialize must run once the ContentManager can load content.
    /// </summary>
    class SharedFonts
    {
        public static SpriteFont[] m_Fonts = new SpriteFont[(int)eFonts.MAX];

        public static void Initialize(ContentManager content)
        {
            for (eFonts e = eFonts.Miramonte_Bold; e != eFonts.MAX; e++)
            {
                m_Fonts[(int)e] = content.Load<SpriteFont>("Fonts\\" + e.ToString());
            }
        }

        /// <summary>
        /// vPos is the logical position of the text's top edge: its left end, or its middle when
        /// centred. fScale is in screen pixels per font pixel (callers fold in ScaleFactorVs800).
        /// </summary>
        public static void DrawString(SpriteBatch sb, eFonts font, string sz, Vector2 vPos, Color color, float fScale, eFontJustification eJust)
        {
            DrawString(sb, font, sz, vPos, color, fScale, eJust, false);
        }

        /// <summary>
        /// With bShadow, a black copy is drawn first at GLOBALS.vMenuShadowOffset.
        /// </summary>
        public static void DrawString(SpriteBatch sb, eFonts font, string sz, Vector2 vPos, Color color, float fScale, eFontJustification eJust, bool bShadow)
        {
            SpriteFont sf = m_Fonts[(int)font];
            Vector2 vScreen = ScreenMath.LogicalToScreenPoint(vPos);

            if (eJust == eFontJustification.Center)
            {
                vScreen.X -= sf.MeasureString(sz).X * fScale / 2;
            }

            if (bShadow)
            {
                Vector2 vShadow = vScreen + new Vector2(ScreenMath.LogicalToScreenSize(GLOBALS.vMenuShadowOffset.X), ScreenMath.LogicalToScreenSize(GLOBALS.vMenuShadowOffset.Y));
                sb.DrawString(sf, sz, vShadow, new Color((byte)0, (byte)0, (byte)0, color.A), 0, Vector2.Zero, fScale, SpriteEffects.None, 0);
            }

            sb.DrawString(sf, sz, vScreen, color, 0, Vector2.Zero, fScale, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Draws help lines centred at the bottom of the safe area, the last line lowest.
        /// </summary>
        public static void DrawHelpText(SpriteBatch sb, eFonts font, string[] lines, Color color, bool bShadow)
        {
            float fScale = GLOBALS.fHelpTextSize * ScreenMath.ScaleFactorVs800();
            float fLineHeight = GetTextHeight(font, GLOBALS.fHelpTextSize);
            float fBottom = GLOBALS.fLogicalScreenHeight * GLOBALS.fSafeAreaPercentage / 2;
            Vector2 vPos = new Vector2(0, fBottom - fLineHeight * lines.Length);

            foreach (string sz in lines)
            {
                DrawString(sb, font, sz, vPos, color, fScale, eFontJustification.Center, bShadow);
                vPos.Y += fLineHeight;
            }
        }

        /// <summary>
        /// The logical height of one line at fSize, the size DrawString takes before
        /// ScaleFactorVs800 is folded in.
        /// </summary>
        public static float GetTextHeight(eFonts font, float fSize)
        {
            return ScreenMath.ScreenToLogicalSize(m_Fonts[(int)font].LineSpacing * fSize * ScreenMath.ScaleFactorVs800());
        }
    }
}
