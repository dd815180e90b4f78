/*
 * Drives the running game's DanceScreen and its SceneManagerDance, reading their private state by
 * reflection through GameHarness.Field. The constructor brings DanceScreen to the top of the
 * stack, backing out of PlayMusicScreen with B if that screen is showing, and then resets the
 * options through Apply. Apply changes options as the menu would, calls DanceScreen's private
 * meSettingsSelected, and waits for the camera's timed moves to finish. Input reaches the screen
 * in one of two ways: as real presses through GameHarness.Press, or as pad states through Hold,
 * which calls HandleInput and Update directly in 0.1 s steps. Results are checked from the
 * camera's position, interest and projection, from single back-buffer pixels, and from the first
 * dancer's animation time. Dispose leaves frame-advance mode and restores trial mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SCENEMANAGEMENT;
using Xunit;

namespace GameStateManagement.Tests
{
    /// <summary>
    /// The dance floor as DanceScreen and SceneManagerDance join it: the camera modes and their
    /// limits, the options applied through DanceScreen's settings handler, picture modes, the scene
    /// lists and frame stepping. Each test starts from Orbit, the Dance Floor background and 35°.
    /// </summary>
    public class SceneTests : IDisposable
    {
        /// <summary>
        /// Matches private and public instance members, as needed to find meSettingsSelected and
        /// meDanceFloorSelected by name.
        /// </summary>
        const BindingFlags ANY = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
        /// <summary>
        /// The DanceScreen found on top once the constructor has run. Scene and Cam are read
        /// through it.
        /// </summary>
        readonly DanceScreen m_Dance;
        /// <summary>
        /// Trial mode as it was found. One test turns it off, and Dispose restores it.
        /// </summary>
        readonly bool m_bOldTrial;

        public SceneTests()
        {
            GameHarness.Dance();
            // If the music screen is on top, B backs out of it so that DanceScreen can become the
            // active top screen.
            if (GameHarness.Get(() => GameHarness.Top<PlayMusicScreen>()) != null)
            {
                GameHarness.Press(Buttons.B);
            }
            GameHarness.FramesUntil(() => GameHarness.Top<DanceScreen>().IsActive);
            m_Dance = GameHarness.Get(() => GameHarness.Top<DanceScreen>());
            m_bOldTrial = Guide.SimulateTrialMode;
            // Orbit control, the default picture, 35° and no inverted axes, so every test starts
            // the camera from the same state.
            Apply(() =>
            {
                GLOBALS.Options.cct = CameraControlType.OrbitManual;
                GLOBALS.Options.PictureMode = GLOBALS.PictureMode.Default;
                GLOBALS.Options.iFieldOfView = 35;
                GLOBALS.Options.bInvertXAxis = GLOBALS.Options.bInvertYAxis = false;
            });
        }

        public void Dispose()
        {
            // Leaves frame-advance mode even when the frame-step test fails between its two X
            // presses, and restores trial mode.
            GameHarness.Do(() => { Scene.DisableFrameAdvanceMode(); Guide.SimulateTrialMode = m_bOldTrial; });
        }

        SceneManagerDance Scene
        {
            // Read afresh from DanceScreen's private field every time, because changing the floor
            // swaps the scene object's content.
            get { return (SceneManagerDance)GameHarness.Field(m_Dance, "m_SceneManagerDance"); }
        }

        Camera Cam
        {
            // The camera is read from the scene's private field inside GameHarness.Get.
            get { return GameHarness.Get(() => (Camera)GameHarness.Field(Scene, "m_Camera")); }
        }

        /// <summary>Changes the options as the options menu does, then reports the choice to DanceScreen.</summary>
        void Apply(Action change)
        {
            GameHarness.Do(() =>
            {
                change();
                // meSettingsSelected is found by its (object, EventArgs) signature and called with
                // a null sender, as a menu event with no sender would call it.
                typeof(DanceScreen).GetMethod("meSettingsSelected", ANY, new[] { typeof(object), typeof(EventArgs) }).Invoke(m_Dance, new object[] { null, EventArgs.Empty });
            });
            // A settings change can start timed camera moves, so Apply returns only after those
            // moves end.
            WaitForCameraMove();
        }

        /// <summary>Runs frames until the camera's timed moves (about a second) are over.</summary>
        void WaitForCameraMove()
        {
            // Both the interest move and the rotation must be over. 3000 is the limit passed to
            // FramesUntil.
            GameHarness.FramesUntil(() => !(bool)GameHarness.Field(Scene, "m_bMovingInterest") && !(bool)GameHarness.Field(Scene, "m_bRotating"), 3000);
        }

        static void AssertNear(Vector3 expected, Vector3 actual)
        {
            // Treats vectors less than 0.01 apart as equal. The message shows both vectors.
            Assert.True(Vector3.Distance(expected, actual) < 0.01f, expected + " != " + actual);
        }

        /// <summary>Holds the pad for some tenths of a second: DanceScreen takes the input, then updates.</summary>
        void Hold(GamePadState pad, int iTenths)
        {
            // Each tenth builds a fresh InputState with only pad 0 set, hands it to HandleInput,
            // then updates with 0.1 s elapsed. For example, 25 tenths is 2.5 s of held input.
            GameHarness.Do(() =>
            {
                for (int i = 0; i < iTenths; i++)
                {
                    InputState input = new InputState();
                    input.CurrentGamePadStates[0] = pad;
                    m_Dance.HandleInput(input);
                    // Both flags are false, so the screen updates as the focused, uncovered
                    // screen.
                    m_Dance.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.1)), false, false);
                }
            });
        }

        static GamePadState Pad(Vector2 left, Vector2 right, float fLeftTrigger = 0, float fRightTrigger = 0)
        {
            // No buttons are pressed: only the sticks and triggers carry input.
            return new GamePadState(left, right, fLeftTrigger, fRightTrigger, new Buttons[0]);
        }

        static float Elevation(Camera c)
        {
            // The angle of the camera above the interest's horizontal plane: the arcsine of the
            // offset's Y over its length. An offset of (0, 1, 1) gives asin(1/√2) = π/4.
            Vector3 v = c.Position - c.Interest;
            return (float)Math.Asin(v.Y / v.Length());
        }

        [Fact]
        public void OrbitZoomKeepsWithinTheClosestAndFurthestDistance()
        {
            // After 2.5 s of full left trigger, the distance must sit at the far limit to two
            // decimals and not beyond it.
            Hold(Pad(Vector2.Zero, Vector2.Zero, 1, 0), 25); // left trigger: out
            Camera c = Cam;
            Assert.Equal(GLOBALS.fFurthestDistanceToAvatar, (c.Position - c.Interest).Length(), 2);
            // Full right trigger must stop at the near limit, and zooming must leave the interest
            // at the default focus.
            Hold(Pad(Vector2.Zero, Vector2.Zero, 0, 1), 25); // right trigger: in
            c = Cam;
            Assert.Equal(GLOBALS.fClosestDistanceToAvatar, (c.Position - c.Interest).Length(), 2);
            AssertNear(GLOBALS.vDefaultCameraFocus, c.Interest);
        }

        [Fact]
        public void OrbitHeightKeepsAboveTheLowestAngleAndHeightAndOffTheTop()
        {
            // Holding the right stick down for 1.5 s must stop at the lowest angle, and the camera
            // must not drop below the lowest height.
            Hold(Pad(Vector2.Zero, new Vector2(0, -1)), 15);
            Camera c = Cam;
            Assert.Equal(GLOBALS.fLowestCameraAngle, Elevation(c), 3);
            Assert.True(c.Position.Y >= GLOBALS.fLowestCameraY);
            // Holding the stick up must stop as far below straight up as the lowest angle is above
            // flat, so the camera never reaches the top.
            Hold(Pad(Vector2.Zero, new Vector2(0, 1)), 15);
            Assert.Equal(MathHelper.PiOver2 - GLOBALS.fLowestCameraAngle, Elevation(Cam), 3);
        }

        [Fact]
        public void OrbitStickTurnsAroundTheCentreAndInvertXTurnsItBack()
        {
            Vector3 vStart = Cam.Position;
            // 0.4 s of right stick to the right must move the camera but keep its distance to the
            // focus, so the move is a turn around the centre.
            Hold(Pad(Vector2.Zero, new Vector2(1, 0)), 4);
            Vector3 vTurned = Cam.Position;
            Assert.NotEqual(vStart, vTurned);
            Assert.Equal((vStart - GLOBALS.vDefaultCameraFocus).Length(), (vTurned - GLOBALS.vDefaultCameraFocus).Length(), 2);
            // With X inverted, the same push held for the same time must bring the camera back to
            // its start.
            Apply(() => GLOBALS.Options.bInvertXAxis = true);
            Hold(Pad(Vector2.Zero, new Vector2(1, 0)), 4);
            AssertNear(vStart, Cam.Position);
        }

        [Fact]
        public void SceneTakesTheRightStickAndLeavesButtonsToTheMenu()
        {
            // The scene's HandleInput returns the buttons it claims, even for an empty input. The
            // right stick must be among them and none of the menu's buttons.
            Buttons used = GameHarness.Get(() => Scene.HandleInput(new InputState()));
            Assert.Equal(Buttons.RightThumbstickLeft, used & Buttons.RightThumbstickLeft);
            Assert.Equal((Buttons)0, used & (Buttons.X | Buttons.LeftShoulder | Buttons.RightShoulder | Buttons.Y | Buttons.Back | Buttons.LeftThumbstickDown));
        }

        /// <summary>
        /// The camera's angle around the focus before and after one scene Update of 1 s. WrapAngle
        /// keeps the difference in −π..π, so crossing the seam still reads as a small turn: from
        /// 3.1 to −3.1 the raw −6.2 wraps to about 0.08.
        /// </summary>
        float TurnInOneSecond()
        {
            float fPhi = MATH3D.PhiBetweenTwoPoints(GLOBALS.vDefaultCameraFocus, Cam.Position);
            GameHarness.Do(() => Scene.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1))));
            return MathHelper.WrapAngle(MATH3D.PhiBetweenTwoPoints(GLOBALS.vDefaultCameraFocus, Cam.Position) - fPhi);
        }

        [Fact]
        public void StickClickStartsAutoOrbitThatTurnsAtTheOptionsSpeedAndDirection()
        {
            // Speed 10, turning right.
            Apply(() => { GLOBALS.Options.iAutoOrbitSpeed = 10; GLOBALS.Options.autoOrbitDirection = AutoOrbitDirection.Right; });
            // Clicking the right stick must switch control to automatic orbit.
            GameHarness.Press(Buttons.RightStick);
            Assert.Equal(CameraControlType.OrbitAuto, GLOBALS.Options.cct);
            // Waits for any timed move the switch started, so the next measurement sees the orbit
            // alone.
            WaitForCameraMove();
            Assert.Equal(0.5f, TurnInOneSecond(), 3); // 10 steps of 0.05 rad/s
            // Changing only the direction must give the same rate with the opposite sign.
            Apply(() => GLOBALS.Options.autoOrbitDirection = AutoOrbitDirection.Left);
            Assert.Equal(-0.5f, TurnInOneSecond(), 3);
            // A second click must return control to manual orbit.
            GameHarness.Press(Buttons.RightStick);
            Assert.Equal(CameraControlType.OrbitManual, GLOBALS.Options.cct);
        }

        [Fact]
        public void FreeRoamingWalksWhereTheCameraLooksAndBackToOrbitReturnsToTheCentre()
        {
            Apply(() => GLOBALS.Options.cct = CameraControlType.FreeRoam);
            Camera c = Cam;
            // The look direction and the position before walking.
            Vector3 vLook = Vector3.Normalize(c.Interest - c.Position), vStart = c.Position;
            // The menu's highlighted entry, so the check below can show the left stick did not
            // move it.
            int iSelected = (int)GameHarness.Field(m_Dance, "selectedEntry");
            Hold(Pad(new Vector2(0, 1), Vector2.Zero), 5);
            Vector3 vWalked = Cam.Position - vStart;
            // The walk must stay within about 8° of the look direction, since a dot product above
            // 0.99 means the angle's cosine is above 0.99.
            Assert.True(Vector3.Dot(Vector3.Normalize(vWalked), vLook) > 0.99f);
            Assert.Equal(iSelected, (int)GameHarness.Field(m_Dance, "selectedEntry"));
            // Returning to orbit must bring the interest back to the default focus.
            Apply(() => GLOBALS.Options.cct = CameraControlType.OrbitManual);
            AssertNear(GLOBALS.vDefaultCameraFocus, Cam.Interest);
        }

        [Fact]
        public void FieldOfViewComesFromTheOptions()
        {
            Apply(() => GLOBALS.Options.iFieldOfView = GLOBALS.iFieldOfViewMin);
            // For a perspective field-of-view projection, M22 is 1/tan(fov/2), so both ends of the
            // option's range can be checked against the matrix.
            Assert.Equal(1 / Math.Tan(MathHelper.ToRadians(GLOBALS.iFieldOfViewMin) / 2), Cam.ProjectionMatrix.M22, 3);
            Apply(() => GLOBALS.Options.iFieldOfView = GLOBALS.iFieldOfViewMax);
            Assert.Equal(1 / Math.Tan(MathHelper.ToRadians(GLOBALS.iFieldOfViewMax) / 2), Cam.ProjectionMatrix.M22, 3);
        }

        /// <summary>
        /// Clears to black, draws the scene once, and reads a single pixel at the horizontal
        /// middle, three quarters of the way down the viewport. At 1280×720 that pixel is (640,
        /// 540).
        /// </summary>
        Color DrawSceneAndReadCentre()
        {
            return GameHarness.Get(() =>
            {
                GraphicsDevice gd = GLOBALS.GraphicsDevice;
                gd.Clear(Color.Black);
                Scene.Draw(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0)), GameHarness.Screens.SpriteBatch);
                Color[] pixel = new Color[1];
                gd.GetBackBufferData(new Rectangle(gd.Viewport.Width / 2, gd.Viewport.Height * 3 / 4, 1, 1), pixel, 0, 1);
                return pixel[0];
            });
        }

        [Fact]
        public void PictureModeClearsToItsColourAndDefaultDrawsTheFloor()
        {
            Apply(() => GLOBALS.Options.PictureMode = GLOBALS.PictureMode.Red);
            // In the red picture mode, the sampled pixel must be exactly Color.Red.
            Assert.Equal(Color.Red, DrawSceneAndReadCentre());
            Apply(() => GLOBALS.Options.PictureMode = GLOBALS.PictureMode.Default);
            Color floor = DrawSceneAndReadCentre();
            Assert.NotEqual(Color.Red, floor);
            // The default mode must not be red, and a channel sum above 60 shows that something
            // lit was drawn at the sampled pixel.
            Assert.True(floor.R + floor.G + floor.B > 60, "floor drawn: " + floor);
        }

        [Fact]
        public void DanceFloorCyclesTheSceneListsAndUnloadsTheOldScene()
        {
            // Turns trial mode off and waits until TrialMode reports it, before cycling through
            // the floors.
            GameHarness.Do(() => Guide.SimulateTrialMode = false);
            GameHarness.FramesUntil(() => !TrialMode.IsTrialMode);
            // One pass per floor, so the index wraps around to where it started.
            for (int i = 1; i <= GLOBALS.szDanceFloors.Length; i++)
            {
                XSIScene old = (XSIScene)GameHarness.Field(Scene, "m_XSIScene");
                int iFloor = GLOBALS.Options.iDanceFloor;
                // Calls the private floor handler as player one's menu choice would.
                GameHarness.Do(() => typeof(DanceScreen).GetMethod("meDanceFloorSelected", ANY).Invoke(m_Dance, new object[] { null, new PlayerIndexEventArgs(PlayerIndex.One) }));
                // The index moves on by one and wraps. With three floors, 2 goes to 0.
                Assert.Equal((iFloor + 1) % GLOBALS.szDanceFloors.Length, GLOBALS.Options.iDanceFloor);
                XSIScene now = (XSIScene)GameHarness.Field(Scene, "m_XSIScene");
                // Choosing a floor must build a new scene object.
                Assert.NotSame(old, now);
                // The old scene's first vertex buffer is disposed, which shows the old scene was
                // unloaded.
                Assert.True(old.Models[0].CrosswalkModel.Meshes[0].MeshParts[0].VertexBuffer.IsDisposed);
                // The second model of the new scene must be named Skybox.
                Assert.Equal("Skybox", now.Models[1].Name);
                WaitForCameraMove();
                Camera c = Cam;
                Vector3 vWanted = Vector3.Normalize(now.InitialCameraPosition - now.InitialCameraInterest);
                // Once the camera has settled, it must look along the new scene's initial
                // direction to within about 11°, since a dot product above 0.98 means the angle's
                // cosine is above 0.98.
                Assert.True(Vector3.Dot(Vector3.Normalize(c.Position - c.Interest), vWanted) > 0.98f);
            }
        }

        /// <summary>The animation time of the first dancer.</summary>
        TimeSpan DancerTime()
        {
            return GameHarness.Get(() =>
            {
                // The first dancer's wrapper, read from the scene's private list of AvatarFrame.
                object wrapper = GameHarness.Field(((List<AvatarFrame>)GameHarness.Field(Scene, "m_AvatarFrame"))[0], "m_AvatarWrapperCustom");
                // Reads the preset or the custom animation, whichever the wrapper's current source
                // names.
                object anim = (AnimationSource)GameHarness.Field(wrapper, "currentSource") == AnimationSource.Preset ? GameHarness.Field(wrapper, "PresetAnimation") : GameHarness.Field(wrapper, "CurrentCustomAnimation");
                return (TimeSpan)anim.GetType().GetProperty("CurrentPosition").GetValue(anim);
            });
        }

        [Fact]
        public void FrameStepHoldsTheDancersAndShouldersStepOneFrame()
        {
            // Two frames let the scene fill its dancers before they are counted.
            GameHarness.Frames(2);
            Assert.Equal(GameHarness.Get(() => Scene.GetAvatarNamesForMenu().Count), GLOBALS.iNumberOfAvatarsOnScreen);
            // X enters frame-advance mode.
            GameHarness.Press(Buttons.X);
            Assert.True(GameHarness.Get(() => Scene.InFrameAdvanceMode()));
            // After one more frame, the time is sampled and must not move over the next ten
            // frames.
            GameHarness.Frames(1);
            TimeSpan t = DancerTime();
            GameHarness.Frames(10);
            Assert.Equal(t, DancerTime());
            // The right shoulder steps forward by more than zero and by no more than 0.05 s.
            GameHarness.Press(Buttons.RightShoulder);
            GameHarness.Frames(3);
            TimeSpan tForward = DancerTime();
            Assert.True(tForward > t && tForward - t <= TimeSpan.FromSeconds(0.05), t + " -> " + tForward);
            // The left shoulder steps back to the sampled time, to within a millisecond.
            GameHarness.Press(Buttons.LeftShoulder);
            GameHarness.Frames(3);
            Assert.Equal(t.TotalSeconds, DancerTime().TotalSeconds, 3);
            // A second X leaves frame-advance mode.
            GameHarness.Press(Buttons.X);
            Assert.False(GameHarness.Get(() => Scene.InFrameAdvanceMode()));
        }
    }
}
