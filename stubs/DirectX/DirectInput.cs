// Stand-in for Managed DirectX 1.1, namespace Microsoft.DirectX.DirectInput: instead of reading the
// hardware, a device listens to the key and mouse events of the control that SetCooperativeLevel
// gives it, and turns them into DirectInput's state.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectInput
{
    public static class SystemGuid
    {
        public static readonly Guid Mouse = new Guid("6F1D2B60-D5A0-11CF-BFC7-444553540000");
        public static readonly Guid Keyboard = new Guid("6F1D2B61-D5A0-11CF-BFC7-444553540000");
    }

    [Flags]
    public enum CooperativeLevelFlags { NonExclusive = 2, Background = 8 }

    /// <summary>
    /// Keyboard scan codes, only those of the keys that the program reads.
    /// </summary>
    public enum Key
    {
        Escape = 0x01, Q = 0x10, W = 0x11, E = 0x12, A = 0x1E, S = 0x1F, D = 0x20,
        UpArrow = 0xC8, LeftArrow = 0xCB, RightArrow = 0xCD, DownArrow = 0xD0
    }

    /// <summary>
    /// The mouse's movement since the last read.
    /// </summary>
    public struct MouseState
    {
        public MouseState(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; private set; }
        public int Y { get; private set; }
    }

    public class KeyboardState { }

    public class DeviceProperties
    {
        public bool AxisModeAbsolute { get; set; }
    }

    public class Device
    {
        private static readonly Dictionary<Keys, Key> keyOfKeys = new Dictionary<Keys, Key>
        {
            { Keys.Escape, Key.Escape }, { Keys.Q, Key.Q }, { Keys.W, Key.W }, { Keys.E, Key.E },
            { Keys.A, Key.A }, { Keys.S, Key.S }, { Keys.D, Key.D }, { Keys.Up, Key.UpArrow },
            { Keys.Left, Key.LeftArrow }, { Keys.Right, Key.RightArrow }, { Keys.Down, Key.DownArrow }
        };

        private readonly Guid deviceGuid;
        private readonly List<Key> heldKeys = new List<Key>();
        // The keys held now, and those pressed since the last read, so that a tap between two
        // frames still counts once.
        private readonly List<Key> pressedKeys = new List<Key>();
        private Point? lastMousePosition;
        private int movedX, movedY;

        public Device(Guid deviceGuid)
        {
            this.deviceGuid = deviceGuid;
            Properties = new DeviceProperties();
        }

        public DeviceProperties Properties { get; private set; }

        public void SetCooperativeLevel(Control parent, CooperativeLevelFlags flags)
        {
            if (deviceGuid == SystemGuid.Keyboard)
            {
                parent.KeyDown += OnKeyDown;
                parent.KeyUp += OnKeyUp;
            }
            else
                parent.MouseMove += OnMouseMove;
        }

        // The control's events arrive from the moment SetCooperativeLevel binds it.
        public void Acquire() { }

        public KeyboardState GetCurrentKeyboardState()
        {
            return new KeyboardState();
        }

        public Key[] GetPressedKeys()
        {
            Key[] keys = pressedKeys.ToArray();
            pressedKeys.RemoveAll(key => !heldKeys.Contains(key));
            return keys;
        }

        public MouseState CurrentMouseState
        {
            get
            {
                MouseState state = new MouseState(movedX, movedY);
                movedX = 0;
                movedY = 0;
                return state;
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            Key key;
            if (keyOfKeys.TryGetValue(e.KeyCode, out key) && !heldKeys.Contains(key))
            {
                heldKeys.Add(key);
                if (!pressedKeys.Contains(key))
                    pressedKeys.Add(key);
            }
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            Key key;
            if (keyOfKeys.TryGetValue(e.KeyCode, out key))
                heldKeys.Remove(key);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (lastMousePosition.HasValue)
            {
                movedX += e.X - lastMousePosition.Value.X;
                movedY += e.Y - lastMousePosition.Value.Y;
            }
            lastMousePosition = e.Location;
        }
    }
}
