// Stand-in for Unity's Input System: controls and the virtual devices (keyboard, mouse, gamepad) that VirtualInput presses.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        public string name { get; internal set; }
        public InputDevice device { get; internal set; }
        internal string bindingPath => "<" + device.name + ">/" + name;
        // The value as actions see it: buttons and axes in x, vectors as they are.
        internal virtual Vector2 Value => default;
        internal Vector2 prev;
        internal bool Began => Value.magnitude >= .5f && prev.magnitude < .5f;
    }

    public abstract class InputControl<TValue> : InputControl
    {
        public abstract TValue ReadValue();
    }

    public static class InputControlExtensions
    {
        /// <summary>
        /// The press point falls back to a fixed 0.5 in this stub. Unity takes the button's own
        /// press point or the default from its input settings.
        /// </summary>
        public static bool IsPressed(this InputControl control, float buttonPressPoint = 0) =>
            control.Value.magnitude >= (buttonPressPoint > 0 ? buttonPressPoint : .5f);
    }

    public static class InputControlPath
    {
        [Flags]
        public enum HumanReadableStringOptions { None = 0, OmitDevice = 2, UseShortNames = 4 }

        // "<Keyboard>/leftShift" -> "Left Shift [Keyboard]", "<Gamepad>/leftStick/up" -> "Left Stick/Up".
        public static string ToHumanReadableString(string path, HumanReadableStringOptions options = HumanReadableStringOptions.None, InputControl control = null)
        {
            if (string.IsNullOrEmpty(path))
                return "";
            int end = path.IndexOf('>');
            string device = end > 0 ? path.Substring(1, end - 1) : null;
            string[] parts = (end > 0 ? path.Substring(end + 2) : path).Split('/');
            for (int i = 0; i < parts.Length; i++)
            {
                string p = parts[i].StartsWith("digit") ? parts[i].Substring(5) : Regex.Replace(parts[i], "(?<=[a-z])(?=[A-Z])", " ");
                parts[i] = p.Length > 0 ? char.ToUpperInvariant(p[0]) + p.Substring(1) : p;
            }
            string text = string.Join("/", parts);
            return device == null || (options & HumanReadableStringOptions.OmitDevice) != 0 ? text : text + " [" + device + "]";
        }
    }

    public class InputDevice : InputControl
    {
        internal readonly List<InputControl> controls = new List<InputControl>();
        internal readonly Dictionary<string, InputControl> byName = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);

        internal InputDevice(string layout)
        {
            name = layout;
            device = this;
        }

        internal T Add<T>(string controlName) where T : InputControl, new()
        {
            var c = new T { name = controlName, device = this };
            controls.Add(c);
            byName[controlName] = c;
            return c;
        }

        internal ButtonControl B(string controlName) => (ButtonControl)byName[controlName];
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; } = new Keyboard();

        Keyboard() : base("Keyboard")
        {
            for (char c = 'a'; c <= 'z'; c++)
                Add<KeyControl>(c.ToString());
            for (int d = 0; d <= 9; d++)
                Add<KeyControl>("digit" + d);
            foreach (string k in ("space enter escape tab backspace delete insert pause home end pageUp pageDown comma period slash " +
                "semicolon quote minus equals leftShift rightShift leftCtrl rightCtrl leftAlt rightAlt upArrow downArrow leftArrow " +
                "rightArrow numpadEnter f1 f2 f3 f4 f5 f6 f7 f8 f9 f10 f11 f12").Split(' '))
                Add<KeyControl>(k);
        }

        KeyControl K(string controlName) => (KeyControl)byName[controlName];
        public KeyControl aKey => K("a");
        public KeyControl bKey => K("b");
        public KeyControl dKey => K("d");
        public KeyControl eKey => K("e");
        public KeyControl kKey => K("k");
        public KeyControl lKey => K("l");
        public KeyControl mKey => K("m");
        public KeyControl oKey => K("o");
        public KeyControl pKey => K("p");
        public KeyControl qKey => K("q");
        public KeyControl rKey => K("r");
        public KeyControl sKey => K("s");
        public KeyControl uKey => K("u");
        public KeyControl wKey => K("w");
        public KeyControl digit1Key => K("digit1");
        public KeyControl digit2Key => K("digit2");
        public KeyControl digit3Key => K("digit3");
        public KeyControl digit4Key => K("digit4");
        public KeyControl digit5Key => K("digit5");
        public KeyControl digit6Key => K("digit6");
        public KeyControl digit7Key => K("digit7");
        public KeyControl digit8Key => K("digit8");
        public KeyControl digit9Key => K("digit9");
        public KeyControl spaceKey => K("space");
        public KeyControl enterKey => K("enter");
        public KeyControl escapeKey => K("escape");
        public KeyControl tabKey => K("tab");
        public KeyControl backspaceKey => K("backspace");
        public KeyControl deleteKey => K("delete");
        public KeyControl insertKey => K("insert");
        public KeyControl pauseKey => K("pause");
        public KeyControl commaKey => K("comma");
        public KeyControl periodKey => K("period");
        public KeyControl leftCtrlKey => K("leftCtrl");
    }

    public class Pointer : InputDevice
    {
        internal Pointer(string layout) : base(layout)
        {
            position = Add<Vector2Control>("position");
        }

        public Vector2Control position { get; }
    }

    public class Mouse : Pointer
    {
        public static Mouse current { get; } = new Mouse();

        Mouse() : base("Mouse")
        {
            leftButton = Add<ButtonControl>("leftButton");
            rightButton = Add<ButtonControl>("rightButton");
            middleButton = Add<ButtonControl>("middleButton");
            scroll = Add<DeltaControl>("scroll");
        }

        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public DeltaControl scroll { get; }
    }

    // Backs the "<Gamepad>/..." bindings and the "Gamepad" control scheme; sticks and dpad are digital, held by direction.
    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; } = new Gamepad();

        Gamepad() : base("Gamepad")
        {
            foreach (string b in "buttonSouth buttonEast buttonWest buttonNorth start select leftShoulder rightShoulder leftTrigger rightTrigger leftStickPress rightStickPress".Split(' '))
                Add<ButtonControl>(b);
            foreach (string s in new[] { "leftStick", "rightStick", "dpad" })
            {
                var stick = Add<Vector2Control>(s);
                stick.dirs = new[] { Add<ButtonControl>(s + "/up"), Add<ButtonControl>(s + "/down"), Add<ButtonControl>(s + "/left"), Add<ButtonControl>(s + "/right") };
            }
        }
    }

    public enum TouchPhase { None, Began, Moved, Ended, Canceled, Stationary }

    // No touchscreen is attached: current stays null.
    public class Touchscreen : Pointer
    {
        Touchscreen() : base("Touchscreen") { }
        public static Touchscreen current => null;
        public ReadOnlyArray<TouchControl> touches => default;
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal float value;
        internal Func<float> read;
        public override float ReadValue() => read != null ? read() : value;
        internal override Vector2 Value => new Vector2(ReadValue(), 0);
    }

    public class ButtonControl : AxisControl
    {
        public bool isPressed => value >= .5f;
        public bool wasPressedThisFrame => isPressed && prev.x < .5f;
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control : InputControl<Vector2>
    {
        internal ButtonControl[] dirs;

        public Vector2Control()
        {
            x = new AxisControl { read = () => ReadValue().x };
            y = new AxisControl { read = () => ReadValue().y };
        }

        internal Vector2 value;
        public AxisControl x { get; }
        public AxisControl y { get; }

        public override Vector2 ReadValue()
        {
            if (dirs == null)
                return value;
            var v = new Vector2(dirs[3].value - dirs[2].value, dirs[0].value - dirs[1].value);
            return v.magnitude > 1 ? v.normalized : v;
        }

        internal override Vector2 Value => ReadValue();
    }

    public class DeltaControl : Vector2Control { }

    public class TouchControl : InputControl<TouchState>
    {
        public TouchPhaseControl phase { get; } = new TouchPhaseControl();
        public override TouchState ReadValue() => default;
    }

    public class TouchPhaseControl : InputControl<TouchPhase>
    {
        public override TouchPhase ReadValue() => TouchPhase.None;
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public struct TouchState { }
}

namespace UnityEngine.InputSystem.EnhancedTouch
{
    public static class EnhancedTouchSupport
    {
        /// <summary>
        /// Does nothing in this stub, unlike Unity, where it turns on the enhanced touch API.
        /// </summary>
        public static void Enable() { }
        public static void Disable() { }
    }

    public class TouchSimulation : MonoBehaviour
    {
        /// <summary>
        /// Does nothing in this stub, unlike Unity, where it feeds simulated touches from mouse and
        /// pen input.
        /// </summary>
        public static void Enable() { }
        public static void Disable() { }
    }

    public struct Touch
    {
        public Vector2 screenPosition { get; }
        public bool began { get; }
        /// <summary>
        /// Always empty in this stub. Unity lists the touches in progress once enhanced touch
        /// support is enabled.
        /// </summary>
        public static ReadOnlyArray<Touch> activeTouches => default;
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly TValue[] array;
        public ReadOnlyArray(TValue[] array) { this.array = array; }
        public TValue this[int index] => array[index];
        public int Count => array?.Length ?? 0;
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(array ?? Array.Empty<TValue>())).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace UnityEngine.InputSystem.HID { class Unused { } }
namespace UnityEngine.InputSystem.UI { class Unused { } }
namespace UnityEngine.InputSystem.Users { class Unused { } }
