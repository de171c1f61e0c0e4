using CameraClass;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;
using System.Windows.Forms;

namespace InputClass
{
    /// <summary>
    /// Polls DirectInput each frame and turns the keys and mouse into camera motion.
    /// </summary>
    public class Input
    {
        private const float WalkSpeed = 0.2f;
        private const float RotSpeed = 0.016f;

        //MouseSta - These variables keep track of the state of the variables
        private MouseState MouseSta;
        //KeySta - information recorded about keyboard input
        private KeyboardState KeySta;

        //Vector2 is a Vector with 2 components
        private Vector2 MousePos = new Vector2();

        //Initialize the Mouse and Keyboard DirectInput Devices
        private Device MouseDevice = new Device(SystemGuid.Mouse);
        private Device KeyboardDevice = new Device(SystemGuid.Keyboard);
        /// <summary>
        /// Background with NonExclusive keeps input working when the window is not focused, and
        /// other applications still get input.
        /// </summary>
        public Input(System.Windows.Forms.Control sender)
        {
            //Set the relative level as non-exclusive, The Mouse will not behave in a special way
            MouseDevice.SetCooperativeLevel(sender,
                        CooperativeLevelFlags.Background |
                        CooperativeLevelFlags.NonExclusive);

            //These flags indicates that the mouse will be caught in relative mode (mouse movements)
            //and not in absolute mode (max on screen)
            MouseDevice.Properties.AxisModeAbsolute = false;
            MouseDevice.Acquire();

            //We get the current state of the mouse (to see the differences in the future)
            MouseSta = MouseDevice.CurrentMouseState;
            MousePos = new Vector2(MouseSta.X, MouseSta.Y);

            KeyboardDevice.SetCooperativeLevel(sender,
                        CooperativeLevelFlags.Background |
                        CooperativeLevelFlags.NonExclusive);
            KeyboardDevice.Acquire();
        }

        public void HandleInput(Camera myCam, bool IsMouseCameraControlIsOn)
        {
            KeySta = KeyboardDevice.GetCurrentKeyboardState();
            // Every key held down acts once per call, so the motion speed depends on the frame
            // rate.
            Key[] pressedKeys = KeyboardDevice.GetPressedKeys();
            foreach (Key k in pressedKeys)
            {
                InputKey(myCam, k);
            }

            MouseSta = MouseDevice.CurrentMouseState;
            if (IsMouseCameraControlIsOn)
                InputMouse(myCam, MouseSta, MousePos);
        }

        public static void InputKey(Camera myCam, Key k)
        {

            if ((k == Key.UpArrow) || (k == Key.W))
                myCam.Move(0, 0, -WalkSpeed);
            if ((k == Key.DownArrow) || (k == Key.S))
                myCam.Move(0, 0, WalkSpeed);
            if (k == Key.A)
                myCam.Move(WalkSpeed, 0, 0);
            if (k == Key.D)
                myCam.Move(-WalkSpeed, 0, 0);

            if (k == Key.LeftArrow)
                myCam.Turn(RotSpeed);
            if (k == Key.RightArrow)
                myCam.Turn(-RotSpeed);

            if (k == Key.Q)
                myCam.Roll(-RotSpeed);
            if (k == Key.E)
                myCam.Roll(RotSpeed);

            // exit - close the form, thus - end the application
            if (k == Key.Escape)
                System.Windows.Forms.Application.Exit();



        }

        /// <summary>
        /// Only the sign of the movement is used. Any motion turns the camera by a fixed RotSpeed
        /// step, whatever its size.
        /// </summary>
        public static void InputMouse(Camera myCam, MouseState state, Vector2 MousePos)
        {
            if (0 > state.X) myCam.Turn(RotSpeed);
            if (0 < state.X) myCam.Turn(-RotSpeed);
            if (0 > state.Y) myCam.AdjustPitch(RotSpeed);
            if (0 < state.Y) myCam.AdjustPitch(-RotSpeed);



        }


    }
}
