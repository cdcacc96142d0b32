// Stand-in for Unity's UnityEngine.Input, Touch, TouchPhase and KeyCode: nothing is read from a device;
// the host sets the state through EngineHost (SetMousePosition, SetMouseButton, SetTouches); no key is pressed.
// "Down"/"Up" hold for the one frame (EngineHost.Step) after the change.

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        Escape = 27
    }

    public static class Input
    {
        static readonly bool[] buttons = new bool[3];
        static readonly bool[] buttonsDown = new bool[3];
        static readonly bool[] buttonsUp = new bool[3];
        static Touch[] currentTouches = new Touch[0];

        internal static void Reset()
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i] = buttonsDown[i] = buttonsUp[i] = false;
            }
            currentTouches = new Touch[0];
            mousePosition = Vector3.zero;
        }

        internal static void EndFrame()
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                buttonsDown[i] = buttonsUp[i] = false;
            }
        }

        internal static void SetButton(int button, bool pressed)
        {
            if (buttons[button] != pressed)
            {
                buttons[button] = pressed;
                (pressed ? buttonsDown : buttonsUp)[button] = true;
            }
        }

        internal static void SetTouches(Touch[] touches)
        {
            currentTouches = touches ?? new Touch[0];
        }

        public static Vector3 mousePosition { get; internal set; }

        public static bool mousePresent
        {
            // Always true in this stub; Unity reports whether a mouse is actually connected.
            get { return true; }
        }

        public static bool GetMouseButton(int button)
        {
            return button >= 0 && button < 3 && buttons[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button >= 0 && button < 3 && buttonsDown[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button >= 0 && button < 3 && buttonsUp[button];
        }

        public static bool GetKeyDown(KeyCode key)
        {
            // Always false in this stub; Unity reports whether the key went down this frame.
            return false;
        }

        public static Touch[] touches
        {
            get { return (Touch[])currentTouches.Clone(); }
        }

        public static int touchCount
        {
            get { return currentTouches.Length; }
        }

        public static Touch GetTouch(int index)
        {
            return currentTouches[index];
        }
    }
}
