/*
 * Tests for the running game's ScreenManager and menus. ProbeScreen counts its load, unload and
 * input calls, so stacking and transitions can be checked from those counts. Field reads
 * MenuScreen's private fields, and Lit counts the pixels a draw lights on a black back buffer.
 * Each test starts the game with GameHarness.Dance and waits until its screens have left the stack
 * before it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace GameStateManagement.Tests
{
    /// <summary>
    /// The screen stack and the menus, on the running game's ScreenManager.
    /// </summary>
    public class ScreenStackTests
    {
        /// <summary>
        /// A screen that only counts calls. Its constructor sets the popup flag and the
        /// off-transition time.
        /// </summary>
        class ProbeScreen : GameScreen
        {
            public int Loads, Unloads, Inputs;

            public ProbeScreen(bool bPopup, double fOffSeconds)
            {
                IsPopup = bPopup;
                TransitionOffTime = TimeSpan.FromSeconds(fOffSeconds);
            }

            public override void LoadContent() { Loads++; }
            public override void UnloadContent() { Unloads++; }
            public override void HandleInput(InputState input) { Inputs++; }
        }

        static T Field<T>(object o, string name)
        {
            // Reads a private instance field declared on MenuScreen, so it also works on
            // subclasses such as PopListOfChoicesScreen.
            return (T)typeof(MenuScreen).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        [Fact]
        public void OnlyTheTopScreenTakesInputAndAnExitingScreenLeavesAfterItsTransition()
        {
            GameHarness.Dance();
            ProbeScreen lower = new ProbeScreen(false, 0);
            ProbeScreen top = new ProbeScreen(true, 0.2);
            GameHarness.Do(() =>
            {
                // The lower screen has no controlling player. The top one is for player one.
                GameHarness.Screens.AddScreen(lower, null);
                GameHarness.Screens.AddScreen(top, PlayerIndex.One);
            });
            // AddScreen loads the screen at once, before any frame runs.
            Assert.Equal(1, top.Loads);
            Assert.Equal(PlayerIndex.One, top.ControllingPlayer);

            // Over three frames, only the top screen takes input, even though it is a popup.
            GameHarness.Frames(3);
            Assert.Equal(3, top.Inputs);
            Assert.Equal(0, lower.Inputs);

            GameHarness.Do(() => top.ExitScreen());
            // Two frames after ExitScreen, the screen with its 0.2 s transition is still on the
            // stack and still loaded, but it no longer takes input. The lower screen gets one
            // input per frame.
            GameHarness.Frames(2);
            Assert.Equal(ScreenState.TransitionOff, top.ScreenState);
            Assert.Contains(top, GameHarness.Get(() => GameHarness.Screens.GetScreens()));
            Assert.Equal(0, top.Unloads);
            Assert.Equal(3, top.Inputs);
            Assert.Equal(2, lower.Inputs);

            // Up to 60 frames for the transition to end. The screen is unloaded exactly once when
            // it leaves.
            GameHarness.FramesUntil(() => !GameHarness.Screens.GetScreens().Contains(top), 60);
            Assert.Equal(1, top.Unloads);

            // With a zero off time, ExitScreen removes and unloads the screen immediately, without
            // a frame.
            GameHarness.Do(() => lower.ExitScreen());
            Assert.Equal(1, lower.Unloads);
            Assert.DoesNotContain(lower, GameHarness.Get(() => GameHarness.Screens.GetScreens()));
        }

        [Fact]
        public void MenuSelectionWrapsStepsClampAndTheScrollWindowFollows()
        {
            GameHarness.Dance();
            // Fifteen entries, enough that not all of them fit the scroll window.
            PopListOfChoicesScreen list = new PopListOfChoicesScreen("Pick");
            for (int i = 0; i < 15; i++)
                list.AddMenuEntry("Entry " + i, "help");
            // Starts at a value no callback gives, so any report shows.
            int chosen = -99;
            list.MenuItemChosen += (s, e) => chosen = e.ChoiceIndex;
            GameHarness.Do(() => GameHarness.Screens.AddScreen(list, null));
            GameHarness.Frames(1);

            // Moving up from the first entry wraps to the last, index 14, and the window scrolls
            // so that the last entry is visible.
            GameHarness.Press(Buttons.DPadUp);          // wraps to the last entry
            Assert.Equal(14, Field<int>(list, "selectedEntry"));
            Assert.Equal(4, Field<int>(list, "iScrollAmount"));

            // The expected values move in steps of 11: a window up goes from 14 to 3, a window
            // down from 3 back to 14, and the second window down stays clamped at 14.
            GameHarness.Press(Buttons.LeftTrigger);     // a window up
            Assert.Equal(3, Field<int>(list, "selectedEntry"));
            Assert.Equal(3, Field<int>(list, "iScrollAmount"));

            GameHarness.Press(Buttons.RightTrigger);    // a window down, clamped at the end
            GameHarness.Press(Buttons.RightTrigger);
            Assert.Equal(14, Field<int>(list, "selectedEntry"));

            // Moving down from the last entry wraps to the first, and the window scrolls back to
            // the top.
            GameHarness.Press(Buttons.DPadDown);        // wraps to the first
            Assert.Equal(0, Field<int>(list, "iScrollAmount"));

            // A chooses the highlighted entry, index 0, and MenuItemChosen reports it.
            GameHarness.Press(Buttons.A);
            Assert.Equal(0, chosen);
            // Waits for the chosen list to leave the stack before the next list is added.
            GameHarness.FramesUntil(() => !GameHarness.Screens.GetScreens().Contains(list), 60);

            // an empty list takes the moves and a cancel
            PopListOfChoicesScreen empty = new PopListOfChoicesScreen("Nothing");
            empty.MenuItemChosen += (s, e) => chosen = e.ChoiceIndex;
            GameHarness.Do(() => GameHarness.Screens.AddScreen(empty, null));
            // Moving on an empty list does not fail. B then cancels, and the cancel is reported as
            // index −1.
            GameHarness.Press(Buttons.DPadDown);
            GameHarness.Press(Buttons.DPadUp);
            GameHarness.Press(Buttons.B);
            Assert.Equal(-1, chosen);
            GameHarness.FramesUntil(() => !GameHarness.Screens.GetScreens().Contains(empty), 60);
        }

        /// <summary>The pixels that draw lights on a black back buffer.</summary>
        static int Lit(Action draw)
        {
            // Clears to black, runs the draw, reads the whole back buffer, and counts the pixels
            // with any colour at all.
            return GameHarness.Get(() =>
            {
                GraphicsDevice device = GLOBALS.Game.GraphicsDevice;
                device.Clear(Color.Black);
                draw();
                Color[] pixels = new Color[device.PresentationParameters.BackBufferWidth * device.PresentationParameters.BackBufferHeight];
                device.GetBackBufferData(pixels);
                return pixels.Count(c => c.R + c.G + c.B > 0);
            });
        }

        [Fact]
        public void AMenuSlidesOutAsItTransitionsOffAndItsOwnFadeEndsAtNothing()
        {
            GameHarness.Dance();
            PopListOfChoicesScreen list = new PopListOfChoicesScreen("Pick");
            list.AddMenuEntry("Entry", "help");
            GameHarness.Do(() => GameHarness.Screens.AddScreen(list, null));
            // Waits until the list is fully on, so the exit below starts from the full transition.
            GameHarness.FramesUntil(() => list.ScreenState == ScreenState.Active, 60);
            GameHarness.Do(() => list.ExitScreen());
            GameHarness.Frames(3);
            Assert.Equal(ScreenState.TransitionOff, list.ScreenState);
            // Three frames into the exit, the alpha is strictly between 0 and 255.
            Assert.InRange(list.TransitionAlpha, 1, 254);

            // While it fades out, the menu as a whole still draws something.
            Assert.True(Lit(() => list.Draw(new GameTime())) > 0);
            SpriteBatch sb = list.ScreenManager.SpriteBatch;
            // The entry drawn on its own, unselected, with 0f as its third argument and inside its
            // own Begin and End with non-premultiplied blending, must light no pixel.
            Assert.Equal(0, Lit(() =>
            {
                sb.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                Field<List<MenuEntry>>(list, "menuEntries")[0].Draw(list, Vector2.Zero, 0f, false, new GameTime());
                sb.End();
            }));
            // Waits for the list to leave the stack.
            GameHarness.FramesUntil(() => !GameHarness.Screens.GetScreens().Contains(list), 60);
        }
    }
}
