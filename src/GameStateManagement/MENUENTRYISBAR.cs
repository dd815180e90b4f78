using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameStateManagement
{
    // -------------------------------------------------------------------

    /// <summary>
    /// information on how to draw the progress bar 'menu item'.
    /// We simply assign this class to a menu entry's Tag, and the menu rendering
    /// code will treat it accordingly....
    /// </summary>
    class MENUENTRYISBAR
    {
        /// <summary>
        /// percentage value, assumed to be between 0 and 1
        /// </summary>
        public float fPercentage;

        /// <summary>
        /// valid set from 0..640:x, 0..480:y
        /// </summary>
        public Vector2 vBarSize;


        /// <summary>
        /// this is the area where the fPercentage is not filled in
        /// </summary>
        public Color BackgroundColor;


        /// <summary>
        /// is the color of the bar from black..SolidColor for the %age
        /// </summary>
        public Color SolidColor;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="p_fPercentage"></param>
        /// <param name="p_vBarSize"></param>
        /// <param name="p_BackgroundColor"></param>
        /// <param name="p_SolidColor"></param>
        public MENUENTRYISBAR(float p_fPercentage, Vector2 p_vBarSize, Color p_BackgroundColor, Color p_SolidColor)
        {
            // No range is enforced here; the 0..1 and 640x480 bounds in the field docs are not
            // checked.
            fPercentage = p_fPercentage;
            vBarSize = p_vBarSize;
            BackgroundColor = p_BackgroundColor;
            SolidColor = p_SolidColor;
        }

    };
}
