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
        public Vector2 v;

        /// <summary>
        /// Font scale.
        /// </summary>
        public float f;

        /// <summary>
        /// Specific color to use for this menu iteim
        /// </summary>
        public Color c;

        /// <summary>
        /// Specific justification to use for the text in the menu item.
        /// </summary>
        public eFontJustification j;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="p_v"></param>
        /// <param name="p_f"></param>
        /// <param name="p_c"></param>
        /// <param name="p_j"></param>
        public MENUENTRYINFO(Vector2 p_v, float p_f, Color p_c, eFontJustification p_j)
        {
            // Used in the menu draw to replace the entry's computed position, scale, colour and
            // justification for one entry.
            v = p_v;
            f = p_f;
            c = p_c;
            j = p_j;
        }
    };
}
