using Microsoft.Xna.Framework;

namespace GameStateManagement
{
    /// <summary>
    /// A look-at camera: position, interest and lens give the view and projection matrices, which
    /// are built from the current values each time they are read.
    /// </summary>
    public class Camera
    {
        public Vector3 Position;
        public Vector3 Interest;
        public float FieldOfView; // degrees
        public float AspectRatio;
        public float NearPlane;
        public float FarPlane;

        public Camera(Vector3 position, Vector3 interest, float fieldOfViewDegrees, float aspectRatio, float near, float far)
        {
            Position = position;
            Interest = interest;
            FieldOfView = fieldOfViewDegrees;
            AspectRatio = aspectRatio;
            NearPlane = near;
            FarPlane = far;
        }

        public Matrix ViewMatrix
        {
            get { return Matrix.CreateLookAt(Position, Interest, Vector3.Up); }
        }

        public Matrix ProjectionMatrix
        {
            get { return Matrix.CreatePerspectiveFieldOfView(FieldOfView * GLOBALS.DEGTORAD, AspectRatio, NearPlane, FarPlane); }
        }

        /// <summary>
        /// The same view direction seen from the origin, for a skybox that stays around the camera.
        /// </summary>
        public Matrix SkyboxViewMatrix
        {
            get { return Matrix.CreateLookAt(Vector3.Zero, Interest - Position, Vector3.Up); }
        }
    }
}
