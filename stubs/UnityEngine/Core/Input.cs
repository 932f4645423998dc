/*
 * Imitates Unity's input classes for a desktop with no touch screen, sensors or keyboard input, so
 * most queries give fixed answers. The only state is two static maps, keyed by mouse button or
 * key, that store the frame of the last press or release made through the test hooks. Down and Up
 * queries are true only while Time.frameCount still equals that stored frame.
 */
using System;

namespace UnityEngine
{
    public enum TouchScreenKeyboardType
    {
        Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6,
        EmailAddress = 7, NintendoNetworkAccount = 8, Social = 9, Search = 10, DecimalPad = 11, OneTimeCode = 12,
    }

    /// <summary>No on-screen keyboard on the desktop: Open returns a keyboard that is never visible.</summary>
    public class TouchScreenKeyboard
    {
        public enum Status { Visible = 0, Done = 1, Canceled = 2, LostFocus = 3 }

        public TouchScreenKeyboard(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder, int characterLimit)
        {
            this.text = text ?? "";
            type = keyboardType;
        }

        public static bool isSupported => false;
        public static bool isInPlaceEditingAllowed => false;
        public static bool hideInput { get; set; }
        public static bool visible => false;
        public static Rect area => new Rect(0, 0, 0, 0);

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "", int characterLimit = 0)
            => new TouchScreenKeyboard(text, keyboardType, autocorrection, multiline, secure, alert, textPlaceholder, characterLimit);

        public string text { get; set; }
        public bool active { get; set; }
        public Status status => Status.LostFocus;
        public int characterLimit { get; set; }
        public bool canGetSelection => false;
        public bool canSetSelection => false;
        public RangeInt selection { get; set; }
        public TouchScreenKeyboardType type { get; }
        public int targetDisplay { get; set; }
    }

    public struct RangeInt
    {
        public int start;
        public int length;
        public RangeInt(int start, int length) { this.start = start; this.length = length; }
        public int end => start + length;
    }
}

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
    public enum TouchType { Direct = 0, Indirect = 1, Stylus = 2 }
    public enum IMECompositionMode { Auto = 0, On = 1, Off = 2 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public float pressure { get; set; }
        public float maximumPossiblePressure { get; set; }
        public TouchType type { get; set; }
        public float altitudeAngle { get; set; }
        public float azimuthAngle { get; set; }
        public float radius { get; set; }
        public float radiusVariance { get; set; }
    }

    public struct AccelerationEvent
    {
        public Vector3 acceleration => Vector3.zero;
        public float deltaTime => 0f;
    }

    /// <summary>
    /// Nothing is touched and no key is pressed: a mouse is present, at the origin with no button held, unless a test
    /// (stand-in only) sets mousePosition and calls PressMouseButton/ReleaseMouseButton, which GetMouseButtonDown/Up report in that frame,
    /// or calls ReleaseKey, which GetKeyUp reports in that frame.
    /// </summary>
    public static class Input
    {
        public static Vector3 mousePosition { get; set; } = Vector3.zero;
        private static readonly System.Collections.Generic.Dictionary<int, (bool held, int frame)> s_Mouse = new System.Collections.Generic.Dictionary<int, (bool held, int frame)>();
        /// <summary>Stand-in only: the button goes down now (GetMouseButtonDown answers during this frame).</summary>
        public static void PressMouseButton(int button) => s_Mouse[button] = (true, Time.frameCount);
        /// <summary>Stand-in only: the button goes up now (GetMouseButtonUp answers during this frame).</summary>
        public static void ReleaseMouseButton(int button) => s_Mouse[button] = (false, Time.frameCount);
        private static readonly System.Collections.Generic.Dictionary<KeyCode, int> s_KeysUp = new System.Collections.Generic.Dictionary<KeyCode, int>();
        /// <summary>Stand-in only: the key is let go now (GetKeyUp answers during this frame).</summary>
        public static void ReleaseKey(KeyCode key) => s_KeysUp[key] = Time.frameCount;
        public static Vector2 mouseScrollDelta => Vector2.zero;
        public static bool mousePresent => true;
        public static bool anyKey => false;
        public static bool anyKeyDown => false;
        public static string inputString => "";
        public static int touchCount => 0;
        public static Touch[] touches => new Touch[0];
        public static bool touchSupported => false;
        public static bool touchPressureSupported => false;
        public static bool stylusTouchSupported => false;
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static DeviceOrientation deviceOrientation => DeviceOrientation.Unknown;
        public static Vector3 acceleration => Vector3.zero;
        public static int accelerationEventCount => 0;
        public static AccelerationEvent[] accelerationEvents => new AccelerationEvent[0];
        public static bool compensateSensors { get; set; } = true;
        public static IMECompositionMode imeCompositionMode { get; set; }
        public static string compositionString => "";
        public static bool imeIsSelected => false;
        public static Vector2 compositionCursorPos { get; set; }
        public static bool backButtonLeavesApp { get; set; }

        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
        public static bool GetKey(KeyCode key) => false;
        /// <summary>
        /// Any name gives false here, while Unity throws an ArgumentException for a key name it
        /// does not know.
        /// </summary>
        public static bool GetKey(string name) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKeyDown(string name) => false;
        public static bool GetKeyUp(KeyCode key) => s_KeysUp.TryGetValue(key, out int frame) && frame == Time.frameCount;
        public static bool GetKeyUp(string name) => false;
        public static bool GetMouseButton(int button) => s_Mouse.TryGetValue(button, out var m) && m.held;
        public static bool GetMouseButtonDown(int button) => s_Mouse.TryGetValue(button, out var m) && m.held && m.frame == Time.frameCount;
        public static bool GetMouseButtonUp(int button) => s_Mouse.TryGetValue(button, out var m) && !m.held && m.frame == Time.frameCount;
        public static bool GetButton(string buttonName) => false;
        public static bool GetButtonDown(string buttonName) => false;
        public static bool GetButtonUp(string buttonName) => false;
        /// <summary>
        /// Every axis reads 0 here, even one that is not set up, whereas Unity throws an
        /// ArgumentException for an axis missing from its input settings.
        /// </summary>
        public static float GetAxis(string axisName) => 0f;
        public static float GetAxisRaw(string axisName) => 0f;
        public static string[] GetJoystickNames() => new string[0];
        public static AccelerationEvent GetAccelerationEvent(int index) => throw new ArgumentException("Index out of bounds.");
        public static void ResetInputAxes() { }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Delete = 127, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263,
        Keypad8 = 264, Keypad9 = 265, KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269,
        KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        F13 = 294, F14 = 295, F15 = 296,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
        Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47, Colon = 58, Semicolon = 59, Less = 60, Equals = 61,
        Greater = 62, Question = 63, At = 64, LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95,
        BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109, N = 110,
        O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        RightAlt = 307, LeftAlt = 308, LeftMeta = 310, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightMeta = 309,
        RightCommand = 309, RightApple = 309, RightWindows = 312, AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318,
        Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329,
        JoystickButton0 = 330, JoystickButton1 = 331, JoystickButton2 = 332, JoystickButton3 = 333,
    }
}
