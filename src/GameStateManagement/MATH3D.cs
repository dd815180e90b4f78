using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GameStateManagement
{
    class MATH3D
    {
        /// <summary>
        /// Azimuth about the Y axis, measured from +Z toward +X; (1,0,1) from the origin gives
        /// pi/4.
        /// </summary>
        public static float PhiBetweenTwoPoints(Vector3 vCenter, Vector3 vPoint)
        {
            float fPhi;
            Vector3 vSpinPoint = (vPoint - vCenter);
            // real close to 0, then phi is 0
            if (Math.Abs(vSpinPoint.X) < 0.000001 && Math.Abs(vSpinPoint.Z) < 0.000001)
            {
                fPhi = 0;
            }
            else
            {
                fPhi = (float)Math.Atan2(vSpinPoint.X, vSpinPoint.Z );
            }

            return fPhi;
        }

        public static float ThetaBetweenTwoPoints(Vector3 vCenter, Vector3 vPoint)
        {
            float fDist;
            float fTheta;
            Vector3 vSpinPoint = (vPoint - vCenter);
            fDist = vSpinPoint.Length();

            //  Coerce the value to a valid one
            float fTemp = vSpinPoint.Y / fDist;
            // real close to 0, then theta is 0, as phi is
            if (fDist < 0.000001)
            {
                fTemp = 1.0f;
            }

            //now due to lot of rounding, we may exceed -1, 1 which returns NaN horizontal line as theta, so check first
            if (fTemp < -1.0f)
            {
                fTemp = -1.0f;
            }
            if (fTemp > 1.0f)
            {
                fTemp = 1.0f;
            }

            // Polar angle from +Y: straight up gives 0, horizontal gives pi/2, straight down gives
            // pi.
            fTheta = (float)Math.Acos(fTemp);

            return fTheta;
        }

        public static Vector3 GetVectorFromDistanceAndAngles(float fDistance, float fPhi, float fTheta)
        {
            Vector3 vVector;

            // Inverse of the two angle functions: Y = d*cos(theta), and phi splits the horizontal
            // part between Z (cos) and X (sin).
            vVector.Z = (float)(fDistance * Math.Sin(fTheta) * Math.Cos(fPhi));
            vVector.X = (float)(fDistance * Math.Sin(fTheta) * Math.Sin(fPhi));
            vVector.Y = (float)(fDistance * Math.Cos(fTheta));
            return vVector;
        }
    }
}
