/*
 * Keeps one loaded scene, one camera and the avatar frames, and runs them each frame. HandleInput
 * only records summed stick and trigger values; the next Update feeds them to UpdateCamera and
 * then zeroes them, so input always lags by one call. In orbit modes the camera position is
 * rebuilt every frame from m_fDistance, m_fPhi and m_fTheta around the interest, and those fields
 * are re-read from the camera whenever the mode changes or a scripted rotation ends. Free Roaming
 * bypasses the orbit fields and moves position and interest directly. Draw either clears to a
 * picture-mode colour or draws the scene with the camera's matrices.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SCENEMANAGEMENT;

namespace GameStateManagement
{
    /// <summary>
    /// The dance floor: the XSIScene of a scene list (in its own ContentManager, since unloading a
    /// scene unloads the whole manager), the camera and its modes, frame stepping, and the avatar
    /// frames a derived manager fills. The orbit is a distance, phi (about Y, from +Z) and theta
    /// (from +Y) around the camera's interest.
    /// </summary>
    class SceneManagerBase
    {
        /// <summary>
        /// Every Update gives each entry the frame's speed and the camera, then updates it; the
        /// count is published to GLOBALS.iNumberOfAvatarsOnScreen.
        /// </summary>
        protected List<AvatarFrame> m_AvatarFrame = new List<AvatarFrame>();
        /// <summary>
        /// The chosen speed; frame-step mode overrides it per frame without overwriting this field,
        /// so leaving that mode restores it.
        /// </summary>
        protected float m_fAnimationSpeed = 1.0f;

        /// <summary>
        /// Length of the scripted rotation to a new scene's camera and of the interest move.
        /// </summary>
        static readonly int ciCameraMoveMS = 1000;
        static readonly float cfStickRadiansPerSecond = 1.5f;
        /// <summary>
        /// Rates are scaled by elapsed seconds and trigger pull: a full right trigger held for half
        /// a second brings the camera 20 units closer.
        /// </summary>
        static readonly float cfZoomPerSecond = 40.0f;
        static readonly float cfRoamPerSecond = 30.0f;
        /// <summary>
        /// Multiplied by the options' speed setting: a setting of 4 gives 0.2 radians per second.
        /// </summary>
        static readonly float cfAutoOrbitRadiansPerSecondPerStep = 0.05f;

        ContentManager m_Content;
        XSIScene m_XSIScene;
        Camera m_Camera;
        InputMode m_InputMode = InputMode.Camera;
        CameraControlType m_CameraControlType = CameraControlType.OrbitManual;
        /// <summary>
        /// The command acts for one Update only, which then resets it to DoNothing.
        /// </summary>
        FRAMEADVANCEMODE m_FrameAdvanceMode = new FRAMEADVANCEMODE(false, FRAMEADVANCECOMMAND.DoNothing);

        /// <summary>
        /// The orbit state in orbit modes; UpdateCamera writes the camera position from it, not the
        /// other way round.
        /// </summary>
        float m_fDistance, m_fPhi, m_fTheta;
        CameraMoveInterest m_CameraMoveInterest = new CameraMoveInterest();
        CameraMoveRotation m_CameraMoveRotation = new CameraMoveRotation();
        /// <summary>
        /// UpdateCamera gives m_bRotating priority and returns early while it is set, so the
        /// interest move never advances during a rotation.
        /// </summary>
        bool m_bMovingInterest, m_bRotating;

        // Pad input read by HandleInput; the next Update uses it and clears it.
        Vector2 m_vLeftStick, m_vRightStick;
        float m_fZoom;

        public SceneManagerBase(string szSceneListFile)
        {
            // A separate manager sharing the global one's services and root, so UnloadContent on a
            // scene releases only its content.
            m_Content = new ContentManager(GLOBALS.ContentManager.ServiceProvider, GLOBALS.ContentManager.RootDirectory);
            m_Camera = new Camera(GLOBALS.InitialCameraPosition, GLOBALS.InitialCameraInterest, GLOBALS.Options.iFieldOfView,
                GLOBALS.GraphicsDevice.Viewport.AspectRatio, GLOBALS.m_fDefaultClipPlaneNear, GLOBALS.m_fDefaultClipPlaneFar);
            LoadScene(szSceneListFile);
            // LoadScene must run first: m_XSIScene is null until then.
            m_Camera.Position = m_XSIScene.InitialCameraPosition;
            m_Camera.Interest = m_XSIScene.InitialCameraInterest;
            SetOrbitFromCamera();
        }

        void LoadScene(string szSceneListFile)
        {
            m_XSIScene = new XSIScene();
            m_XSIScene.Initialize(GLOBALS.GraphicsDevice, m_Content);
            m_XSIScene.LoadContent(szSceneListFile);
        }

        public void LoadNewScene(string szSceneListFile)
        {
            // The old scene is released before LoadScene replaces m_XSIScene.
            m_XSIScene.UnloadContent();
            LoadScene(szSceneListFile);
            m_bMovingInterest = false;
            // Free Roaming jumps straight to the new scene's camera, with no rotation.
            if (m_CameraControlType == CameraControlType.FreeRoam)
            {
                m_Camera.Position = m_XSIScene.InitialCameraPosition;
                m_Camera.Interest = m_XSIScene.InitialCameraInterest;
                return;
            }
            // Swing around the current interest, the short way round, to the new scene's camera
            // angle and distance.
            float fDistance, fPhi, fTheta;
            GetOrbit(m_XSIScene.InitialCameraPosition, m_XSIScene.InitialCameraInterest, out fDistance, out fPhi, out fTheta);
            float fPhiNow = MATH3D.PhiBetweenTwoPoints(m_Camera.Interest, m_Camera.Position);
            // WrapAngle picks the short way: with fPhiNow 3.0 and a target of -3.0, the difference
            // -6.0 wraps to about 0.283, so fPhi becomes about 3.283 and the camera turns 0.28
            // radians instead of 6.
            fPhi = fPhiNow + MathHelper.WrapAngle(fPhi - fPhiNow);
            m_CameraMoveRotation.InitiateRotationToCurrentTarget(m_Camera.Position, m_Camera.Interest, new CameraRotationSettings(fDistance, fPhi, fTheta), ciCameraMoveMS);
            m_bRotating = true;
        }

        public void SetInputMode(InputMode inputMode)
        {
            m_InputMode = inputMode;
        }

        public void SetCameraControlType(CameraControlType cct)
        {
            m_CameraControlType = cct;
            // Scripted moves are dropped and the orbit re-read from the camera, so the new mode
            // starts where the camera is, without a jump.
            m_bRotating = m_bMovingInterest = false;
            SetOrbitFromCamera();
        }

        /// <summary>
        /// Moves the interest back to the arena centre; the camera keeps its angles and distance.
        /// </summary>
        public void InitiateCameraMoveInterestOnly()
        {
            // Cleared because a rotation in progress would keep UpdateCamera from advancing the
            // interest move.
            m_bRotating = false;
            m_CameraMoveInterest.InitiateInterestMove(m_Camera.Interest, GLOBALS.vDefaultCameraFocus, ciCameraMoveMS);
            m_bMovingInterest = true;
        }

        public void SetCameraFieldOfView(int iFieldOfView)
        {
            // Clamped to the options' range before the float field takes it.
            m_Camera.FieldOfView = MathHelper.Clamp(iFieldOfView, GLOBALS.iFieldOfViewMin, GLOBALS.iFieldOfViewMax);
        }

        public void SetDanceAnimationSpeed(float fSpeed)
        {
            m_fAnimationSpeed = fSpeed;
            foreach (AvatarFrame af in m_AvatarFrame)
            {
                // Frames see the speed at once; Update sets it again each frame anyway.
                af.AnimationSpeed = fSpeed;
            }
        }

        public bool InFrameAdvanceMode()
        {
            return m_FrameAdvanceMode.bEnabled;
        }

        public void SetFrameAdvanceMode(FRAMEADVANCECOMMAND Command)
        {
            // The command is applied in the next Update.
            m_FrameAdvanceMode.Set(true, Command);
        }

        public void DisableFrameAdvanceMode()
        {
            m_FrameAdvanceMode.Set(false, FRAMEADVANCECOMMAND.DoNothing);
        }

        /// <summary>
        /// Reads the pads for the camera and returns the controls it takes: the right stick in
        /// Orbit and Free Roaming, the left stick too in Free Roaming, the triggers while they zoom
        /// the Orbit. Auto-Orbit and the pointer mode take none.
        /// </summary>
        public Buttons HandleInput(InputState input)
        {
            // Cleared first, so a mode that takes no input leaves zero sticks and no zoom for
            // UpdateCamera.
            m_vLeftStick = m_vRightStick = Vector2.Zero;
            m_fZoom = 0;
            if (m_InputMode != InputMode.Camera || m_CameraControlType == CameraControlType.OrbitAuto)
            {
                return 0;
            }
            // Every pad is summed: two pads pushed fully right give an X of 2 and twice the turn
            // rate.
            for (int i = 0; i < InputState.MaxInputs; i++)
            {
                m_vLeftStick += input.CurrentGamePadStates[i].ThumbSticks.Left;
                m_vRightStick += input.CurrentGamePadStates[i].ThumbSticks.Right;
                m_fZoom += input.CurrentGamePadStates[i].Triggers.Right - input.CurrentGamePadStates[i].Triggers.Left;
            }
            // Only the right stick, which turns the camera, is inverted; the left stick's movement
            // never is.
            if (GLOBALS.Options.bInvertXAxis) m_vRightStick.X = -m_vRightStick.X;
            if (GLOBALS.Options.bInvertYAxis) m_vRightStick.Y = -m_vRightStick.Y;

            Buttons used = Buttons.RightThumbstickLeft | Buttons.RightThumbstickRight | Buttons.RightThumbstickUp | Buttons.RightThumbstickDown;
            if (m_CameraControlType == CameraControlType.FreeRoam)
            {
                used |= Buttons.LeftThumbstickLeft | Buttons.LeftThumbstickRight | Buttons.LeftThumbstickUp | Buttons.LeftThumbstickDown;
            }
            else if (m_fZoom != 0)
            {
                used |= Buttons.LeftTrigger | Buttons.RightTrigger;
            }
            return used;
        }

        public virtual void Update(GameTime gameTime)
        {
            // The stored input is used once and cleared, so an Update without a HandleInput before
            // it does not reuse old values.
            UpdateCamera((float)gameTime.ElapsedGameTime.TotalSeconds);
            m_vLeftStick = m_vRightStick = Vector2.Zero;
            m_fZoom = 0;

            m_XSIScene.Update(gameTime);

            GLOBALS.iNumberOfAvatarsOnScreen = m_AvatarFrame.Count;
            // In frame-step mode the avatars stand still, except for one frame forward or back.
            float fSpeed = m_fAnimationSpeed;
            if (m_FrameAdvanceMode.bEnabled)
            {
                // Forward gives speed 1 for this frame only; the reset below makes the next
                // frame's speed 0, so the avatars advance one step and hold.
                fSpeed = (m_FrameAdvanceMode.Command == FRAMEADVANCECOMMAND.Forward) ? 1.0f :
                         (m_FrameAdvanceMode.Command == FRAMEADVANCECOMMAND.Backward) ? -1.0f : 0.0f;
                m_FrameAdvanceMode.Set(true, FRAMEADVANCECOMMAND.DoNothing);
            }
            foreach (AvatarFrame af in m_AvatarFrame)
            {
                af.AnimationSpeed = fSpeed;
                // Frames get the camera before their update, so they use this frame's camera.
                af.UpdateCamera(m_Camera);
                af.Update(gameTime);
            }
        }

        public virtual void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Any picture mode other than Default replaces the scene with a flat colour from
            // PictureModeColors, indexed by the mode.
            if (GLOBALS.Options.PictureMode != GLOBALS.PictureMode.Default)
            {
                GLOBALS.GraphicsDevice.Clear(GLOBALS.PictureModeColors[(int)GLOBALS.Options.PictureMode]);
            }
            else
            {
                // The projection is passed twice: once with the normal view and once with the
                // skybox view, which ignores the camera's position.
                m_XSIScene.Draw(gameTime, m_Camera.ProjectionMatrix, m_Camera.ViewMatrix, m_Camera.ProjectionMatrix, m_Camera.SkyboxViewMatrix);
            }
        }

        void UpdateCamera(float fSeconds)
        {
            if (m_CameraControlType == CameraControlType.FreeRoam)
            {
                Roam(fSeconds);
                return;
            }
            if (m_bRotating)
            {
                // While rotating, the rotation object sets the position and the sticks are
                // ignored; the orbit fields are re-read only when it is done.
                m_Camera.Position = m_CameraMoveRotation.GetNewCameraPosition();
                if (m_CameraMoveRotation.IsCameraMoveDone())
                {
                    m_bRotating = false;
                    SetOrbitFromCamera();
                }
                return;
            }
            if (m_CameraControlType == CameraControlType.OrbitAuto)
            {
                float fDirection = (GLOBALS.Options.autoOrbitDirection == AutoOrbitDirection.Right) ? 1.0f : -1.0f;
                m_fPhi += fDirection * GLOBALS.Options.iAutoOrbitSpeed * cfAutoOrbitRadiansPerSecondPerStep * fSeconds;
            }
            else
            {
                m_fPhi += m_vRightStick.X * cfStickRadiansPerSecond * fSeconds;
                // Pushing up lowers theta, measured from +Y, so the camera rises; the right
                // trigger makes m_fZoom positive and shortens the distance.
                m_fTheta -= m_vRightStick.Y * cfStickRadiansPerSecond * fSeconds;
                m_fDistance -= m_fZoom * cfZoomPerSecond * fSeconds;
            }
            if (m_bMovingInterest)
            {
                // The interest move runs alongside orbiting, so the camera keeps its angles and
                // follows the moving interest.
                m_Camera.Interest = m_CameraMoveInterest.GetNewInterestPosition();
                m_bMovingInterest = !m_CameraMoveInterest.IsCameraMoveDone();
            }
            // Keeps phi within -pi to pi as auto-orbit adds to it each frame.
            m_fPhi = MathHelper.WrapAngle(m_fPhi);
            ClampOrbit(m_Camera.Interest, ref m_fDistance, ref m_fTheta);
            m_Camera.Position = m_Camera.Interest + new CameraRotationSettings(m_fDistance, m_fPhi, m_fTheta).GetVectorToCamera();
        }

        /// <summary>
        /// First-person: the right stick turns and tilts the view, the left stick moves along it and
        /// sideways, within the orbit's furthest distance of the arena centre and its heights.
        /// </summary>
        void Roam(float fSeconds)
        {
            // The look distance is kept between frames, at least 1 so the interest stays apart
            // from the position.
            float fLook = Math.Max((m_Camera.Interest - m_Camera.Position).Length(), 1.0f);
            float fYaw = MATH3D.PhiBetweenTwoPoints(m_Camera.Position, m_Camera.Interest);
            float fPitch = MATH3D.ThetaBetweenTwoPoints(m_Camera.Position, m_Camera.Interest);
            // Yaw takes the stick with the opposite sign to the orbit's phi.
            fYaw -= m_vRightStick.X * cfStickRadiansPerSecond * fSeconds;
            // Pitch stays off straight up and down, so vForward never lines up with Vector3.Up and
            // the cross product below stays non-zero.
            fPitch = MathHelper.Clamp(fPitch - m_vRightStick.Y * cfStickRadiansPerSecond * fSeconds,
                GLOBALS.fLowestCameraAngle, MathHelper.Pi - GLOBALS.fLowestCameraAngle);
            Vector3 vForward = MATH3D.GetVectorFromDistanceAndAngles(1.0f, fYaw, fPitch);
            Vector3 vRight = Vector3.Normalize(Vector3.Cross(vForward, Vector3.Up));

            // The left stick moves along the tilted view, so walking forward while looking down
            // also lowers the camera, within the clamp below.
            Vector3 v = m_Camera.Position + (vForward * m_vLeftStick.Y + vRight * m_vLeftStick.X) * cfRoamPerSecond * fSeconds;
            Vector2 vFromCentre = new Vector2(v.X - GLOBALS.vDefaultCameraFocus.X, v.Z - GLOBALS.vDefaultCameraFocus.Z);
            // Horizontal distance from the arena centre is capped: with a limit of 100, an offset
            // of (120, 160) has length 200 and scales by 0.5 to (60, 80).
            if (vFromCentre.Length() > GLOBALS.fFurthestDistanceToAvatar)
            {
                vFromCentre *= GLOBALS.fFurthestDistanceToAvatar / vFromCentre.Length();
                v.X = GLOBALS.vDefaultCameraFocus.X + vFromCentre.X;
                v.Z = GLOBALS.vDefaultCameraFocus.Z + vFromCentre.Y;
            }
            v.Y = MathHelper.Clamp(v.Y, GLOBALS.fLowestCameraY, GLOBALS.fAvatarArenaHeight);
            m_Camera.Position = v;
            m_Camera.Interest = v + vForward * fLook;
        }

        void SetOrbitFromCamera()
        {
            GetOrbit(m_Camera.Position, m_Camera.Interest, out m_fDistance, out m_fPhi, out m_fTheta);
        }

        static void GetOrbit(Vector3 vPosition, Vector3 vInterest, out float fDistance, out float fPhi, out float fTheta)
        {
            fDistance = (vPosition - vInterest).Length();
            // A camera sitting on its interest has no direction, so it is treated as the default
            // distance away along -Z.
            if (fDistance < 0.001f)
            {
                vPosition = vInterest + new Vector3(0, 0, -GLOBALS.fDefaultDistanceToAvatar);
                fDistance = GLOBALS.fDefaultDistanceToAvatar;
            }
            fPhi = MATH3D.PhiBetweenTwoPoints(vInterest, vPosition);
            fTheta = MATH3D.ThetaBetweenTwoPoints(vInterest, vPosition);
            ClampOrbit(vInterest, ref fDistance, ref fTheta);
        }

        /// <summary>
        /// Keeps the orbit within GLOBALS' distances, at least the lowest angle above the horizon
        /// and off the vertical, and between the lowest camera height and the arena's height.
        /// </summary>
        static void ClampOrbit(Vector3 vInterest, ref float fDistance, ref float fTheta)
        {
            fDistance = MathHelper.Clamp(fDistance, GLOBALS.fClosestDistanceToAvatar, GLOBALS.fFurthestDistanceToAvatar);
            fTheta = MathHelper.Clamp(fTheta, GLOBALS.fLowestCameraAngle, MathHelper.PiOver2 - GLOBALS.fLowestCameraAngle);
            // The camera's height above the interest is distance times cos theta, so these are the
            // cosines of the heights allowed.
            float fLowest = (GLOBALS.fLowestCameraY - vInterest.Y) / fDistance;
            float fHighest = (GLOBALS.fAvatarArenaHeight - vInterest.Y) / fDistance;
            // Outside -1 to 1 the height bound cannot be reached at this distance, and Acos would
            // have no value.
            if (fLowest > -1.0f && fLowest < 1.0f)
            {
                fTheta = Math.Min(fTheta, (float)Math.Acos(fLowest));
            }
            if (fHighest > -1.0f && fHighest < 1.0f)
            {
                // For example, arena height 30, interest at 10 and distance 40 give 0.5, so theta
                // is at least about 1.047 and the camera at most 20 above the interest, at height
                // 30.
                fTheta = Math.Max(fTheta, (float)Math.Acos(fHighest));
            }
        }
    }
}
