using UnityEngine;

namespace Utils
{
    public static class MouseUtils
    {
        private static Vector3 lastMousePosition;

        /// <summary>
        /// Desktop platforms have a mouse.
        /// </summary>
        public static bool HasPlatformMouse => MyPlatform.IsDesktopPlatform();

        public static bool IsMouseOverGameWindow
        {
            get
            {
                Vector3 position = Input.mousePosition;
                return position.x >= 0 && position.y >= 0 && position.x <= Screen.width && position.y <= Screen.height;
            }
        }

        /// <summary>
        /// True when the pointer moved since the previous call.
        /// </summary>
        public static bool IsMouseMoving()
        {
            Vector3 position = Input.mousePosition;
            bool moved = position != lastMousePosition;
            lastMousePosition = position;
            return moved;
        }
    }
}
