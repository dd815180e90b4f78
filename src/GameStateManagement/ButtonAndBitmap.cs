/*
 * Holds one optional gamepad button paired with a texture; Set overwrites both, and a null button
 * marks an empty slot.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GameStateManagement
{
    class ButtonAndBitmap
    {
        Buttons? Button;
        Texture2D Bitmap;

        public void Set(Buttons? p_Button, Texture2D p_Bitmap)
        {
            Button = p_Button;
            Bitmap = p_Bitmap;
        }
    }
}
