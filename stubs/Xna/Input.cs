// Stand-in for XNA Framework 3.1: input. No game pad is connected. The keyboard holds each key pressed
// in the terminal down for a couple of frames, one key after another.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary> Key codes, with the values of the terminal's ConsoleKey. </summary>
    public enum Keys
    {
        None = 0,
        Back = 8,
        Enter = 13,
        Escape = 27,
        Left = 37,
        Up = 38,
        Right = 39,
        Down = 40,
        D = 68,
        E = 69,
        F = 70,
        S = 83,
        X = 88,
        LeftShift = 160,
        RightShift = 161
    }

    public enum Buttons
    {
        None,
        DPadUp,
        DPadDown,
        DPadLeft,
        DPadRight,
        LeftThumbstickUp,
        LeftThumbstickDown,
        LeftThumbstickLeft,
        LeftThumbstickRight,
        RightThumbstickUp,
        RightThumbstickDown,
        RightThumbstickLeft,
        RightThumbstickRight,
        A,
        B,
        X,
        Start,
        Back
    }

    public enum GamePadDeadZone
    {
        Circular
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left { get { return new Vector2(0, 0); } }
    }

    public struct GamePadState
    {
        public bool IsConnected { get { return false; } }
        public int PacketNumber { get { return 0; } }
        public GamePadThumbSticks ThumbSticks { get { return new GamePadThumbSticks(); } }

        public bool IsButtonDown(Buttons button)
        {
            return false;
        }
    }

    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return new GamePadState();
        }

        public static GamePadState GetState(PlayerIndex playerIndex, GamePadDeadZone deadZone)
        {
            return new GamePadState();
        }
    }

    public struct KeyboardState
    {
        readonly Keys key;
        readonly bool shift;

        internal KeyboardState(Keys key, bool shift)
        {
            this.key = key;
            this.shift = shift;
        }

        public bool IsKeyDown(Keys k)
        {
            return (key != Keys.None && k == key) || (shift && k == Keys.LeftShift);
        }
    }

    public static class Keyboard
    {
        const int framesHeld = 2;

        static readonly Queue<KeyboardState> pressed = new Queue<KeyboardState>();
        static KeyboardState current;
        static int framesLeft;

        public static KeyboardState GetState()
        {
            return current;
        }

        /// <summary> Queues a key press; the terminal reader and tests press keys here. </summary>
        internal static void Press(Keys key, bool shift)
        {
            lock (pressed) {
                pressed.Enqueue(new KeyboardState(key, shift));
            }
        }

        /// <summary> Starts a frame: a held key is held for framesHeld frames, then released for one. </summary>
        internal static void NextFrame()
        {
            lock (pressed) {
                if (framesLeft > 0) {
                    framesLeft--;
                    if (framesLeft == 0)
                        current = new KeyboardState();
                } else if (pressed.Count > 0) {
                    current = pressed.Dequeue();
                    framesLeft = framesHeld;
                }
            }
        }

        /// <summary> Presses the keys typed in the terminal, when there is one. </summary>
        internal static void ReadTerminal()
        {
            if (Console.IsInputRedirected)
                return;
            Thread reader = new Thread(() => {
                while (true) {
                    ConsoleKeyInfo info = Console.ReadKey(true);
                    Press((Keys)info.Key, (info.Modifiers & ConsoleModifiers.Shift) != 0);
                }
            });
            reader.IsBackground = true;
            reader.Start();
        }
    }
}
