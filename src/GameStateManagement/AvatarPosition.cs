using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GameStateManagement
{
    /// <summary>
    /// This structure is used to encapsulate an Avatars position and size in the
    /// virtual visible universe.
    /// </summary>
    public struct AvatarPosition
    {
        public Vector3 m_v; // the position
        /// <summary>
        /// Size is scaled so 1.0 is normal at the origin, within the stated range of 0.5 to 2.5;
        /// the constructors do not enforce it.
        /// </summary>
        public float m_fSize; // it's logical size in the range .5 to 2.5, baseline is 1.0 at origin

        public AvatarPosition(Vector3 v, float fSize)
        {
            m_v = v;
            m_fSize = fSize;
        }

        public AvatarPosition(float fX, float fY, float fZ, float fSize)
        {
            m_v = new Vector3(fX, fY, fZ);
            m_fSize = fSize;
        }
    };
}
