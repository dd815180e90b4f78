using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameStateManagement
{
    // -------------------------------------------------------------------

    /// <summary>
    /// Class to hold information about a menu entry in the context of a single loop of the
    /// menu draw routine.
    /// 
    /// It is within the context of the menu draw routine, and so need not be 100% robust.
    /// </summary>
    class MENUENTRYINFO
    {
        /// <summary>
        /// explicit position to draw this menu item relative to LogicalScreenDims.X, .Y
        /// </summary>
        public Vector2 vPosition;

        /// <summary>
        /// Font scale.
        /// </summary>
        public float fScale;

        /// <summary>
        /// Specific color to use for this menu iteim
        /// </summary>
        public Color TextColor;

        /// <summary>
        /// Specific justification to use for the text in the menu item.
        /// </summary>
        public eFontJustification eJust;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="p_vPosition"></param>
        /// <param name="p_fScale"></param>
        /// <param name="p_TextColor"></param>
        /// <param name="p_eJust"></param>
        public MENUENTRYINFO(Vector2 p_vPosition, float p_fScale, Color p_TextColor, eFontJustification p_eJust)
        {
            // Used in the menu draw to replace the entry's computed position, scale, colour and
            // justification for one entry.
            vPosition = p_vPosition;
            fScale = p_fScale;
            TextColor = p_TextColor;
            eJust = p_eJust;
        }
    };
}
