/*
 * Moves the camera about a fixed point of interest, blending from rotation settings derived from
 * the camera's current position to a target setting over a set time.
 */
using Microsoft.Xna.Framework;

namespace GameStateManagement
{
    public class CameraMoveRotation : CameraMoveBase
    {
        private CameraRotationSettings m_CRSFrom;
        private CameraRotationSettings m_CRSTo;

        private CameraRotationSettings m_CRSMid;

        private Vector3 m_CameraInterest;
        
        public CameraMoveRotation() : base()
        {
            m_CRSFrom = new CameraRotationSettings();
            m_CRSTo = new CameraRotationSettings();
            m_CRSMid = new CameraRotationSettings();
        }

        /// <summary>
        /// The starting settings come from the current position and interest, and the interest
        /// stays fixed for the whole move.
        /// </summary>
        public void InitiateRotationToCurrentTarget(Vector3 CameraPosition, Vector3 CameraInterest, CameraRotationSettings CRS, int iDurationMS)
        {
            m_CRSFrom.SetBasedOnPositionAndInterest(CameraPosition, CameraInterest);
            m_CRSTo = CRS;
            m_CameraInterest = CameraInterest;

            Initiate(iDurationMS);
        }

        /// <summary>
        /// Each call blends the start and target settings by the elapsed fraction with SnappyLerp
        /// and adds the resulting offset to the fixed interest.
        /// </summary>
        public Vector3 GetNewCameraPosition()
        {
            float fLerpValue;
            fLerpValue = GetLerpValue();
            m_CRSMid = CameraRotationSettings.SnappyLerp(m_CRSFrom, m_CRSTo, fLerpValue);
            Vector3 vVectorToCamera;
            vVectorToCamera = m_CRSMid.GetVectorToCamera();
            return m_CameraInterest + vVectorToCamera;
        }
    }
}
