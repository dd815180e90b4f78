using System.Linq;
using Microsoft.Xna.Framework;

namespace GameStateManagement
{
    /// <summary>
    /// This is a snapshot containing all the settings for the camera's 
    /// view. There are various methods for redundantly specifying all the 
    /// things necessary to look in a given direction.
    /// </summary>
    public class CameraRotationSettings
    {
        private float m_fDistance;  ///< distance away from interest that the camera is         
        private float m_fPhi;         ///< angular displacement about the vertical, from the Z axis toward the X axis
        private float m_fTheta;       ///< angular displacement from vertical

        /// <summary>
        /// MATH3D rebuilds this offset from the stored distance, phi and theta.
        /// SetBasedOnPositionAndInterest stores those three values using the same MATH3D angle
        /// helpers.
        /// </summary>
        public Vector3 GetVectorToCamera() 
        {
            return MATH3D.GetVectorFromDistanceAndAngles(m_fDistance, m_fPhi, m_fTheta);
        }

        /// <summary>
        /// All three values start at zero. The camera sits at distance 0 from the interest until
        /// Set or SetBasedOnPositionAndInterest is called.
        /// </summary>
        public CameraRotationSettings()
        {
            m_fDistance = m_fPhi = m_fTheta = 0;
        }

        public CameraRotationSettings(Vector3 vCameraPosition, Vector3 vCameraInterest)
        {
            SetBasedOnPositionAndInterest(vCameraPosition, vCameraInterest);
        }

        public CameraRotationSettings(float p_fDistance, float p_fPhi, float p_fTheta)
        {
            Set(p_fDistance, p_fPhi, p_fTheta);
        }

        public void SetBasedOnPositionAndInterest(Vector3 vCameraPosition, Vector3 vCameraInterest)
        {
            // This is the straight-line length between the two points. If the position equals the
            // interest, the distance is 0.
            m_fDistance = (vCameraInterest - vCameraPosition).Length();
            m_fPhi = MATH3D.PhiBetweenTwoPoints(vCameraInterest, vCameraPosition);
            m_fTheta = MATH3D.ThetaBetweenTwoPoints(vCameraInterest, vCameraPosition);
        }

        public void Set(float p_fDistance, float p_fPhi, float p_fTheta)
        {
            m_fDistance = p_fDistance;
            m_fPhi = p_fPhi;
            m_fTheta = p_fTheta;
        }


        /// <summary>
        /// This is a linear interpolation between the two camera settings
        /// WARNING: Use caution, because with these sort of angular 
        /// representations you can get wierd motions from non-obvious jumps.
        /// </summary>
        public void MovePartwayTo(CameraRotationSettings c2, float f)
        {
            // Each value is blended on its own and this object is changed in place. The camera's
            // path follows the angles, not a straight line through space.
            m_fDistance = HELPER.Lerp(m_fDistance, c2.m_fDistance, f);
            m_fPhi = HELPER.Lerp(m_fPhi, c2.m_fPhi, f);
            m_fTheta = HELPER.Lerp(m_fTheta, c2.m_fTheta, f);
        }

        /// <summary>
        /// This is a linear interpolation between the two camera settings
        /// WARNING: Use caution, because with these sort of angular 
        /// representations you can get wierd motions from non-obvious jumps.
        /// </summary>
        public static CameraRotationSettings SnappyLerp(CameraRotationSettings c1, CameraRotationSettings c2, float f)
        {
            // A new object is returned, and c1 and c2 are left untouched. MovePartwayTo, by
            // contrast, changes the object it is called on.
            return new CameraRotationSettings(HELPER.SnappyLerp(c1.m_fDistance, c2.m_fDistance, f),
                                       HELPER.SnappyLerp(c1.m_fPhi, c2.m_fPhi, f),
                                       HELPER.SnappyLerp(c1.m_fTheta, c2.m_fTheta, f));
                                       

        }


    }
    
    
    /// <summary>
    /// This moves the interest from an initial point to a destination point, 
    /// using the Timer to do so.
    /// </summary>
    public class CameraMoveInterest : CameraMoveBase
    {
        /// <summary>
        /// Both ends stay fixed for the whole move. Each frame's result is recomputed from them,
        /// not from the previous frame's result.
        /// </summary>
        private Vector3 m_vInitialInterest, m_vDestinationInterest;

        public CameraMoveInterest()
        {
        }

        /// <summary>
        /// To make the camera move, first call InitiateInterestMove, then keep
        /// calling GetNewInterestPosition.
        /// </summary>
        public void InitiateInterestMove(Vector3 InitialInterest, Vector3 DestinationInterest, int iDurationMS)
        {
            m_vInitialInterest = InitialInterest;
            m_vDestinationInterest = DestinationInterest;
            // The endpoints are stored before the timer starts, so the first
            // GetNewInterestPosition already blends between the new pair.
            Initiate(iDurationMS);
        }

        public Vector3 GetNewInterestPosition()
        {
            // The blend fraction comes from the CameraMoveBase timer started in Initiate.
            float fLerpValue = GetLerpValue();

            // Vector3.Lerp returns the initial interest at 0 and the destination at 1. It does not
            // clamp values outside that range.
            return Vector3.Lerp(m_vInitialInterest, m_vDestinationInterest, fLerpValue);
        }
       

    }


}
