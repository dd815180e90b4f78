#region Using Statements
using System;
using System.Collections;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
#endregion

namespace GameStateManagement
{
    /// <summary>
    /// Helper for reading input from keyboard and gamepad. This class tracks both
    /// the current and previous state of both input devices, and implements query
    /// properties for high level input actions such as "move up through the menu"
    /// or "pause the game".
    /// </summary>
    public class InputState
    {
        #region Fields

        /// <summary>
        /// There is one slot per PlayerIndex, One to Four. Every per-player array has this length
        /// and is indexed by (int)PlayerIndex.
        /// </summary>
        public const int MaxInputs = 4;

        public readonly Microsoft.Xna.Framework.Input.KeyboardState[] CurrentKeyboardStates;
        public readonly Microsoft.Xna.Framework.Input.GamePadState[] CurrentGamePadStates;

        public readonly Microsoft.Xna.Framework.Input.KeyboardState[] LastKeyboardStates;
        public readonly Microsoft.Xna.Framework.Input.GamePadState[] LastGamePadStates;

        /// <summary>
        /// Once set, this stays true, so a pad that was unplugged can be told apart from one that
        /// was never connected.
        /// </summary>
        public readonly bool[] GamePadWasConnected;
        /// <summary>
        /// This is the time a left or right must stay down before it counts as held and starts
        /// auto-repeat. SetDelay changes it.
        /// </summary>
        double fDelayLR = GLOBALS.fDefaultMenuDelayLR;
        /// <summary>
        /// Held directions repeat on Updates whose count is a multiple of this value, so 6 means
        /// every sixth Update. It must not be zero, because IsNewButtonPress divides by it.
        /// </summary>
        int iAutoRepeatFrequency = GLOBALS.iDefaultAutoRepeatFrequency;
        #endregion

        #region Initialization
        /// <summary>
        /// Buttons listed here make IsNewButtonPress return false for every player until
        /// EnableButtons clears the list.
        /// </summary>
        ArrayList ButtonsToIgnore;
        /// <summary>
        /// Constructs a new input state.
        /// </summary>
        public InputState()
        {
            CurrentKeyboardStates = new Microsoft.Xna.Framework.Input.KeyboardState[MaxInputs];
            CurrentGamePadStates = new Microsoft.Xna.Framework.Input.GamePadState[MaxInputs];

            LastKeyboardStates = new Microsoft.Xna.Framework.Input.KeyboardState[MaxInputs];
            LastGamePadStates = new Microsoft.Xna.Framework.Input.GamePadState[MaxInputs];

            GamePadWasConnected = new bool[MaxInputs];

            bDPadLeftHeld = new bool[MaxInputs];
            bDPadRightHeld = new bool[MaxInputs];
            bLStickLeftHeld = new bool[MaxInputs];
            bLStickRightHeld = new bool[MaxInputs];

            dtLastDPadLeftHeld = new DateTime[MaxInputs];
            dtLastDPadRightHeld = new DateTime[MaxInputs];
            dtLastLStickLeftHeld = new DateTime[MaxInputs];
            dtLastLStickRightHeld = new DateTime[MaxInputs];


            ButtonsToIgnore = new ArrayList(32);
            for (int i = 0; i < MaxInputs; i++)
            {
                // Hold timers start at construction, so a button already down at startup still has
                // to wait the full delay.
                dtLastDPadLeftHeld[i] = dtLastDPadRightHeld[i] = DateTime.Now;
                dtLastLStickLeftHeld[i] = dtLastLStickRightHeld[i] = DateTime.Now;
            }
        }
        public void SetDelay(double d)
        {
            fDelayLR = d;
        }
        public void SetAutoRepeatFrequency(int i)
        {
            iAutoRepeatFrequency = i;
        }
        /// <summary>
        /// Only D-pad and left-stick left and right are tracked. For each player, any update where
        /// the button is up resets its timer and clears its held flag.
        /// </summary>
        public void UpdateProcessHolds()
        {
            for (int i = 0; i < MaxInputs; i++)
            {

                if (HELPER.IsButtonDown(ref CurrentGamePadStates[i], Buttons.DPadLeft))
                {
                    // The timer was last set on an update when the button was up, so this is
                    // roughly how long it has stayed down.
                    TimeSpan t = DateTime.Now - dtLastDPadLeftHeld[i];
                    if (t.TotalMilliseconds > fDelayLR)
                        bDPadLeftHeld[i] = true;
                }
                else
                {
                    // Resetting here means a release and a new press always restart the delay.
                    dtLastDPadLeftHeld[i] = DateTime.Now;
                    bDPadLeftHeld[i] = false;
                }

                if (HELPER.IsButtonDown(ref CurrentGamePadStates[i], Buttons.DPadRight))
                {
                    TimeSpan t = DateTime.Now - dtLastDPadRightHeld[i];
                    if (t.TotalMilliseconds > fDelayLR)
                        bDPadRightHeld[i] = true;
                }
                else
                {
                    dtLastDPadRightHeld[i] = DateTime.Now;
                    bDPadRightHeld[i] = false;
                }

                if (HELPER.IsButtonDown(ref CurrentGamePadStates[i], Buttons.LeftThumbstickLeft))
                {
                    TimeSpan t = DateTime.Now - dtLastLStickLeftHeld[i];
                    if (t.TotalMilliseconds > fDelayLR)
                        bLStickLeftHeld[i] = true;
                }
                else
                {
                    dtLastLStickLeftHeld[i] = DateTime.Now;
                    bLStickLeftHeld[i] = false;
                }
                if (HELPER.IsButtonDown(ref CurrentGamePadStates[i], Buttons.LeftThumbstickRight))
                {
                    TimeSpan t = DateTime.Now - dtLastLStickRightHeld[i];
                    if (t.TotalMilliseconds > fDelayLR)
                        bLStickRightHeld[i] = true;
                }
                else
                {
                    dtLastLStickRightHeld[i] = DateTime.Now;
                    bLStickRightHeld[i] = false;
                }
            }

        }
        #endregion UpdateProcess

        /// <summary>
        /// Counts Update calls, and IsNewButtonPress uses it to space out auto-repeat.
        /// </summary>
        int iUpdateCounter = 0;

        public bool[] bDPadLeftHeld;
        public bool[] bDPadRightHeld;
        public bool[] bLStickLeftHeld;
        public bool[] bLStickRightHeld;

        DateTime[] dtLastDPadLeftHeld, dtLastDPadRightHeld;
        DateTime[] dtLastLStickLeftHeld, dtLastLStickRightHeld;


        /// <summary>
        /// Reads the latest state of the keyboard and gamepad.
        /// </summary>
        public void Update()
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                // The current state must be moved to Last before the new state is read. Reversing
                // the order would make Current equal Last, and no press would ever be new.
                LastKeyboardStates[i] = CurrentKeyboardStates[i];
                LastGamePadStates[i] = CurrentGamePadStates[i];

                CurrentKeyboardStates[i] = Microsoft.Xna.Framework.Input.Keyboard.GetState((PlayerIndex)i);
                CurrentGamePadStates[i] = Microsoft.Xna.Framework.Input.GamePad.GetState((PlayerIndex)i);

                // Keep track of whether a gamepad has ever been
                // connected, so we can detect if it is unplugged.
                if (CurrentGamePadStates[i].IsConnected)
                    GamePadWasConnected[i] = true;
            }
            // Holds are processed after the new pad state is read, so the held flags reflect this
            // frame.
            UpdateProcessHolds();
            iUpdateCounter++;
        }
        /// <summary>
        /// The same button may be added more than once. EnableButtons removes all entries at once.
        /// </summary>
        public void IgnoreButton(Buttons b) { ButtonsToIgnore.Add(b); }
        public void EnableButtons() { ButtonsToIgnore.Clear(); }
        bool IsButtonIgnored(Buttons b)
        {
            if (ButtonsToIgnore.Contains(b))
                return true;
            return false;
        }
        /// <summary>
        /// Helper for checking if a key was newly pressed during this update. The
        /// controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any player. When a keypress
        /// is detected, the output playerIndex reports which player pressed it.
        /// </summary>
        public bool IsNewKeyPress(Keys key, PlayerIndex? controllingPlayer,
                                            out PlayerIndex playerIndex)
        {
            // With a player given, only that keyboard is checked. With null, players One to Four
            // are tried in turn, and the first match sets playerIndex.
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified player.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                // A key counts only on the first update it is down after being up, so holding it
                // does not repeat.
                bool bNewKeyDown = CurrentKeyboardStates[i].IsKeyDown(key) &&
                                    LastKeyboardStates[i].IsKeyUp(key);
                if (bNewKeyDown)
                    return (true);
                else
                    return (false);
            }
            else
            {
                // Accept input from any player.
                return (IsNewKeyPress(key, PlayerIndex.One, out playerIndex) ||
                        IsNewKeyPress(key, PlayerIndex.Two, out playerIndex) ||
                        IsNewKeyPress(key, PlayerIndex.Three, out playerIndex) ||
                        IsNewKeyPress(key, PlayerIndex.Four, out playerIndex));
            }
        }

        /// <summary>
        /// Helper for checking if a button was newly pressed during this update.
        /// The controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any player. When a button press
        /// is detected, the output playerIndex reports which player pressed it.
        /// </summary>
        public bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer,
                                                out PlayerIndex playerIndex)
        {

            if (controllingPlayer.HasValue)
            {
                // Read input from the specified player.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                // If this button is supposed to be ignored, indicate as such
                if (IsButtonIgnored(button))
                    return (false);

                // The ignore check comes first, so an ignored button never auto-repeats. With a
                // frequency of 4, a held direction reports a press on updates 0, 4, 8 and so on,
                // even without a new press.
                if ((iUpdateCounter % iAutoRepeatFrequency) == 0)
                {
                    if (button == Buttons.DPadLeft && bDPadLeftHeld[i])
                        return (true);
                    if (button == Buttons.DPadRight && bDPadRightHeld[i])
                        return (true);
                    if (button == Buttons.LeftThumbstickLeft && bLStickLeftHeld[i])
                        return (true);
                    if (button == Buttons.LeftThumbstickRight && bLStickRightHeld[i])
                        return (true);
                }

                // Every other button reports a press only on the update it goes from up to down.
                bool bNewButtonDown = HELPER.IsButtonDown(ref CurrentGamePadStates[i], button) &&
                                        HELPER.IsButtonUp(ref LastGamePadStates[i], button);
                if (bNewButtonDown)
                    return (true);
                else
                    return (false);

            }
            else
            {
                // Accept input from any player.
                return (IsNewButtonPress(button, PlayerIndex.One, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Two, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Three, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Four, out playerIndex));
            }
        }


        /// <summary>
        /// Checks for a "menu select" input action.
        /// The controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any player.
        /// </summary>
        public bool IsMenuSelect(PlayerIndex? controllingPlayer,
                                    out PlayerIndex playerIndex)
        {
            // Evaluation stops at the first action that matches, and keyboard keys are tried
            // before buttons. Start also counts as pause in IsPauseGame.
            return (IsNewKeyPress(Keys.Space, controllingPlayer, out playerIndex) ||
                    IsNewKeyPress(Keys.Enter, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.A, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex));
        }


        /// <summary>
        /// Checks for a "menu cancel" input action.
        /// The controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any player.
        /// </summary>
        public bool IsMenuCancel(PlayerIndex? controllingPlayer,
                                    out PlayerIndex playerIndex)
        {
            // Escape and Back also count as pause in IsPauseGame, so one press can satisfy both
            // checks.
            return (IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.B, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex));
        }
        /// <summary>
        /// Checks for a "menu up" input action.
        /// The controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any player.
        /// </summary>
        public bool IsMenuUp(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewKeyPress(Keys.Up, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.DPadUp, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.LeftThumbstickUp, controllingPlayer, out playerIndex);
        }
        /// <summary>
        /// This reads the same trigger as IsMenuLeftTrigger, so both report the same press.
        /// </summary>
        public bool IsMenuUpBig(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewButtonPress(Buttons.LeftTrigger, controllingPlayer, out playerIndex);
        }
        /// <summary>
        /// Checks for a "menu down" input action.
        /// The controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any player.
        /// </summary>
        public bool IsMenuDown(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;

            return IsNewKeyPress(Keys.Down, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.DPadDown, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.LeftThumbstickDown, controllingPlayer, out playerIndex);
        }
        /// <summary>
        /// This reads the same trigger as IsMenuRightTrigger, so both report the same press.
        /// </summary>
        public bool IsMenuDownBig(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewButtonPress(Buttons.RightTrigger, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// Checks for a "menu left" input action.
        /// The controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any player.
        /// </summary>
        public bool IsMenuLeft(PlayerIndex? controllingPlayer,
                                out PlayerIndex playerIndex)
        {

            // Only D-pad and left-stick directions auto-repeat when held. The right stick fires
            // only on a fresh push.
            return (IsNewKeyPress(Keys.Left, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.DPadLeft, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.LeftThumbstickLeft, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.RightThumbstickLeft, controllingPlayer, out playerIndex)
                    );
        }
        public bool IsMenuRight(PlayerIndex? controllingPlayer,
            out PlayerIndex playerIndex)
        {
            return (IsNewKeyPress(Keys.Right, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.DPadRight, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.RightThumbstickRight, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.LeftThumbstickRight, controllingPlayer, out playerIndex)
                    );
        }


        /// <summary>
        /// Checks for a "menu left shoulder" input action.
        /// The controllingPlayer parameter specifies which player to read
        /// input for. If this is null, it will accept input from any player.
        /// </summary>
        public bool IsMenuLeftShoulder(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;

            return (IsNewButtonPress(Buttons.LeftShoulder, controllingPlayer, out playerIndex)
                    );
        }

        /// <summary>
        /// Checks for a "menu right shoulder" input action.
        /// The controllingPlayer parameter specifies which player to read
        /// input for. If this is null, it will accept input from any player.
        /// </summary>
        public bool IsMenuRightShoulder(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;

            return (IsNewButtonPress(Buttons.RightShoulder, controllingPlayer, out playerIndex)
                    );
        }

        /// <summary>
        /// Checks for a "menu left trigger" input action.
        /// The controllingPlayer parameter specifies which player to read
        /// input for. If this is null, it will accept input from any player.
        /// </summary>
        public bool IsMenuLeftTrigger(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return (IsNewButtonPress(Buttons.LeftTrigger, controllingPlayer, out playerIndex));
        }

        /// <summary>
        /// Checks for a "menu right trigger" input action.
        /// The controllingPlayer parameter specifies which player to read
        /// input for. If this is null, it will accept input from any player.
        /// </summary>
        public bool IsMenuRightTrigger(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return (IsNewButtonPress(Buttons.RightTrigger, controllingPlayer, out playerIndex));
        }

        /// <summary>
        /// Checks for a "pause the game" input action.
        /// The controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any player.
        /// </summary>
        public bool IsPauseGame(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;

            // Escape and Back also cancel menus, and Start also selects, so a single press can
            // trigger more than one action.
            return (IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex));
        }
    }
}
