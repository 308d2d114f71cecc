// Plain stand-in for Unity's Input, KeyCode, Screen, Debug, Application, PlayerPrefs, Random and the inspector
// attributes. The host presses keys and moves the mouse; Debug writes to standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        LeftShift = 304, LeftControl = 306,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public class Input
    {
        private static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>();
        private static Vector3 _mouse = new Vector3(960, 540, 0), _lastMouse = new Vector3(960, 540, 0);

        public static Vector3 mousePosition => _mouse;
        public static bool GetKey(KeyCode key) => _held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
        public static bool GetMouseButton(int button) => _held.Contains(KeyCode.Mouse0 + button);

        /// <summary>"Mouse X" and "Mouse Y": the mouse movement since the last frame times 0.1.</summary>
        public static float GetAxis(string axisName) =>
            axisName == "Mouse X" ? (_mouse.x - _lastMouse.x) * 0.1f : axisName == "Mouse Y" ? (_mouse.y - _lastMouse.y) * 0.1f : 0f;

        // The host's part: the player's keyboard and mouse.
        public static void HoldKey(KeyCode key) { if (_held.Add(key)) _down.Add(key); }
        public static void ReleaseKey(KeyCode key) => _held.Remove(key);
        public static void MoveMouse(float x, float y) => _mouse = new Vector3(x, y, 0);

        internal static void EndFrame() { _down.Clear(); _lastMouse = _mouse; }
        internal static void Reset()
        {
            _held.Clear(); _down.Clear();
            _mouse = _lastMouse = new Vector3(Screen.width / 2, Screen.height / 2, 0);
        }
    }

    public sealed class Screen
    {
        /// <summary>
        /// The screen size is fixed at 1920 by 1080 here, while Unity reports the real window or
        /// display size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
        /// <summary>
        /// Both DrawRay overloads do nothing in this stub, where Unity draws the ray as a line in
        /// the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public class Application
    {
        /// <summary>
        /// Only sets a flag on the host engine, where Unity's Application.Quit shuts the player
        /// down.
        /// </summary>
        public static void Quit() => Engine.QuitRequested = true;
    }

    /// <summary>Strings kept in a file in the working folder, so a saved value is there at the next start.</summary>
    public class PlayerPrefs
    {
        public const string FileName = "PlayerPrefs.json";
        private static Dictionary<string, string> Read() =>
            File.Exists(FileName) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FileName)) : new Dictionary<string, string>();

        public static bool HasKey(string key) => Read().ContainsKey(key);
        public static string GetString(string key) => Read().TryGetValue(key, out var v) ? v : "";
        public static void SetString(string key, string value)
        {
            var prefs = Read();
            prefs[key] = value;
            File.WriteAllText(FileName, JsonSerializer.Serialize(prefs));
        }
    }

    public static class Random
    {
        private static readonly System.Random _random = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) => _random.Next(minInclusive, maxExclusive);
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    /// <summary>
    /// Header, Space, Tooltip and Min ignore their arguments here, while Unity's inspector uses
    /// them for headings, gaps, hover text and clamping.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class MinAttribute : Attribute { public MinAttribute(float min) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type requiredComponent) { } }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}

namespace UnityEngine.InputSystem
{
    public sealed class InputAction
    {
        public struct CallbackContext
        {
            private readonly object _value;
            /// <summary>The host fires an action with its value.</summary>
            public CallbackContext(object value) { _value = value; }
            public TValue ReadValue<TValue>() where TValue : struct => _value is TValue v ? v : default;
        }
    }

    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        public Controls.Vector2Control position { get; } = new Controls.Vector2Control();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class Vector2Control
    {
        public Vector2 ReadValue() => Input.mousePosition;
    }
}
