// Stand-in for the FlatRedBall engine (not available here): the four Xbox 360 pads, read from
// MonoGame each frame. As the stand-in for the controller, pad 0 also reads the keyboard through
// its ButtonMap: arrows = D-pad, A B X Y = buttons, L and R = shoulders, Enter = Start,
// Escape = Back.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace FlatRedBall.Input
{
    public static class InputManager
    {
        public static Xbox360GamePad[] Xbox360GamePads { get; } =
        {
            new Xbox360GamePad(PlayerIndex.One, KeyboardButtonMap.Default()),
            new Xbox360GamePad(PlayerIndex.Two, null),
            new Xbox360GamePad(PlayerIndex.Three, null),
            new Xbox360GamePad(PlayerIndex.Four, null)
        };

        internal static void Update()
        {
            KeyboardState keyboard = Keyboard.GetState();
            foreach (Xbox360GamePad pad in Xbox360GamePads)
            {
                pad.Update(keyboard);
            }
        }
    }

    public class KeyboardButtonMap
    {
        public Keys A, B, X, Y, Start, Back;
        public Keys DPadUp, DPadDown, DPadLeft, DPadRight;
        public Keys LeftShoulder, RightShoulder;

        internal static KeyboardButtonMap Default()
        {
            return new KeyboardButtonMap
            {
                A = Keys.A, B = Keys.B, X = Keys.X, Y = Keys.Y, Start = Keys.Enter, Back = Keys.Escape,
                DPadUp = Keys.Up, DPadDown = Keys.Down, DPadLeft = Keys.Left, DPadRight = Keys.Right,
                LeftShoulder = Keys.L, RightShoulder = Keys.R
            };
        }

        /// <summary>
        /// In the order of Xbox360GamePad.Button.
        /// </summary>
        internal Keys[] KeysByButton()
        {
            return new[] { A, B, X, Y, Start, Back, DPadUp, DPadDown, DPadLeft, DPadRight, LeftShoulder, RightShoulder };
        }
    }

    public class Xbox360GamePad
    {
        public enum Button { A, B, X, Y, Start, Back, DPadUp, DPadDown, DPadLeft, DPadRight, LeftShoulder, RightShoulder }

        public enum DPadDirection { Up, Down, Left, Right }

        static readonly Buttons[] XnaButtons =
        {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Start, Buttons.Back,
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight,
            Buttons.LeftShoulder, Buttons.RightShoulder
        };

        // The buttons, then the left stick's four directions.
        const int NumButtons = 12;
        const int NumInputs = NumButtons + 4;
        const float StickAsDPadThreshold = 0.5f;

        readonly PlayerIndex mIndex;
        readonly bool[] mDown = new bool[NumInputs];
        readonly bool[] mWasDown = new bool[NumInputs];
        readonly double[] mPushTime = new double[NumInputs];

        /// <summary>
        /// Buttons held down as a device would report them; a test sets these.
        /// </summary>
        public readonly HashSet<Button> SimulatedButtons = new HashSet<Button>();

        public KeyboardButtonMap ButtonMap { get; set; }
        public AnalogStick LeftStick { get; }

        internal Xbox360GamePad(PlayerIndex index, KeyboardButtonMap buttonMap)
        {
            mIndex = index;
            ButtonMap = buttonMap;
            LeftStick = new AnalogStick(this);
        }

        /// <summary>
        /// Down now and up the frame before.
        /// </summary>
        public bool ButtonPushed(Button button)
        {
            return Pushed((int)button);
        }

        public bool ButtonDown(Button button)
        {
            return mDown[(int)button];
        }

        /// <summary>
        /// True when pushed, then, while held past timeAfterPush, once every timeBetweenRepeating.
        /// </summary>
        public bool ButtonRepeatRate(Button button, double timeAfterPush = 0.5, double timeBetweenRepeating = 0.06)
        {
            return Repeating((int)button, timeAfterPush, timeBetweenRepeating);
        }

        internal bool Pushed(int input)
        {
            return mDown[input] && !mWasDown[input];
        }

        internal bool Repeating(int input, double timeAfterPush, double timeBetweenRepeating)
        {
            if (Pushed(input))
            {
                return true;
            }
            if (!mDown[input])
            {
                return false;
            }
            double held = TimeManager.CurrentTime - mPushTime[input];
            double heldBefore = held - TimeManager.SecondDifference;
            if (held < timeAfterPush)
            {
                return false;
            }
            return heldBefore < timeAfterPush ||
                System.Math.Floor((held - timeAfterPush) / timeBetweenRepeating) > System.Math.Floor((heldBefore - timeAfterPush) / timeBetweenRepeating);
        }

        internal void Update(KeyboardState keyboard)
        {
            GamePadState state = GamePad.GetState(mIndex);
            Keys[] keys = ButtonMap?.KeysByButton();
            for (int i = 0; i < NumButtons; i++)
            {
                SetDown(i, state.IsButtonDown(XnaButtons[i]) ||
                    keys != null && keys[i] != Keys.None && keyboard.IsKeyDown(keys[i]) ||
                    SimulatedButtons.Contains((Button)i));
            }

            Vector2 stick = state.ThumbSticks.Left;
            LeftStick.Position = stick;
            SetDown(NumButtons + (int)DPadDirection.Up, stick.Y > StickAsDPadThreshold);
            SetDown(NumButtons + (int)DPadDirection.Down, stick.Y < -StickAsDPadThreshold);
            SetDown(NumButtons + (int)DPadDirection.Left, stick.X < -StickAsDPadThreshold);
            SetDown(NumButtons + (int)DPadDirection.Right, stick.X > StickAsDPadThreshold);
        }

        void SetDown(int input, bool down)
        {
            mWasDown[input] = mDown[input];
            mDown[input] = down;
            if (down && !mWasDown[input])
            {
                mPushTime[input] = TimeManager.CurrentTime;
            }
        }

        public class AnalogStick
        {
            readonly Xbox360GamePad mPad;

            public Vector2 Position { get; internal set; }

            internal AnalogStick(Xbox360GamePad pad)
            {
                mPad = pad;
            }

            /// <summary>
            /// The stick pushed past half way in the direction this frame.
            /// </summary>
            public bool AsDPadPushed(DPadDirection direction)
            {
                return mPad.Pushed(NumButtons + (int)direction);
            }

            public bool AsDPadPushedRepeatRate(DPadDirection direction, double timeAfterPush = 0.5, double timeBetweenRepeating = 0.06)
            {
                return mPad.Repeating(NumButtons + (int)direction, timeAfterPush, timeBetweenRepeating);
            }
        }
    }
}
