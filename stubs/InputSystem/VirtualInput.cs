// Stand-in for Unity's Input System: PlayerInput, and VirtualInput, the input update that presses the virtual devices and drives the actions each frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        InputActionAsset m_Actions;
        bool on;

        public InputActionAsset actions
        {
            get => m_Actions;
            set
            {
                if (on)
                    m_Actions?.Disable();
                m_Actions = value;
                if (on)
                    m_Actions?.Enable();
            }
        }

        /// <summary>
        /// The scheme is one global value that every PlayerInput in this stub shares, whereas
        /// Unity's PlayerInput keeps a current control scheme for each player.
        /// </summary>
        public string currentControlScheme => VirtualInput.scheme;

        /// <summary>
        /// The list follows only that global scheme and is rebuilt on each read, whereas Unity's
        /// PlayerInput lists the devices paired to that player's own user.
        /// </summary>
        public ReadOnlyArray<InputDevice> devices => new ReadOnlyArray<InputDevice>(VirtualInput.scheme == "Gamepad"
            ? new InputDevice[] { Gamepad.current } : new InputDevice[] { Keyboard.current, Mouse.current });

        public event Action<PlayerInput> onControlsChanged;

        void OnEnable()
        {
            on = true;
            m_Actions?.Enable();
            VirtualInput.players.Add(this);
        }

        void OnDisable()
        {
            on = false;
            m_Actions?.Disable();
            VirtualInput.players.Remove(this);
        }

        internal void ControlsChanged() => onControlsChanged?.Invoke(this);
    }

    public static class VirtualInput
    {
        static HashSet<ButtonControl> held = new HashSet<ButtonControl>();
        static Vector2 mousePosition;
        internal static readonly List<InputAction> actions = new List<InputAction>();
        internal static readonly List<PlayerInput> players = new List<PlayerInput>();
        internal static InputActionRebindingExtensions.RebindingOperation rebinding;
        internal static string scheme = "Keyboard&Mouse";

        static readonly InputDevice[] Devices = { Keyboard.current, Mouse.current, Gamepad.current };

        // Key names are control names, any case: "d", "1" or "digit1", "enter", "up" or "upArrow",
        // "mouseleft"/"mouseright"/"mousemiddle", "buttonSouth", "start", "leftStick/up", "dpad/left"...
        public static void Hold(IEnumerable<string> keys) => held = new HashSet<ButtonControl>(keys.Select(Find));

        public static void SetMousePosition(Vector2 screenPos) => mousePosition = screenPos;

        static ButtonControl Find(string key)
        {
            string k = key.ToLowerInvariant();
            if (k.Length == 1 && char.IsDigit(k[0]))
                k = "digit" + k;
            else if (k == "up" || k == "down" || k == "left" || k == "right")
                k += "Arrow";
            else if (k.StartsWith("mouse"))
                return Mouse.current.byName.TryGetValue(k.Substring(5) + "Button", out var b) ? (ButtonControl)b : throw new ArgumentException("Unknown key: " + key);
            foreach (var device in new InputDevice[] { Keyboard.current, Gamepad.current })
                if (device.byName.TryGetValue(k, out var c) && c is ButtonControl button)
                    return button;
            throw new ArgumentException("Unknown key: " + key);
        }

        // "<Keyboard>/d" -> the keyboard's d key; null when no device has that control.
        internal static InputControl Resolve(string path)
        {
            if (string.IsNullOrEmpty(path) || path[0] != '<')
                return null;
            int end = path.IndexOf('>');
            foreach (var device in Devices)
                if (string.Equals(device.name, path.Substring(1, end - 1), StringComparison.OrdinalIgnoreCase))
                    return device.byName.TryGetValue(path.Substring(end + 2), out var c) ? c : null;
            return null;
        }

        // Called by the engine at the start of each frame.
        internal static void BeginFrame()
        {
            foreach (var device in Devices)
                foreach (var c in device.controls)
                    c.prev = c.Value;
            foreach (var device in Devices)
                foreach (var c in device.controls)
                    if (c is ButtonControl b)
                        b.value = held.Contains(b) ? 1 : 0;
            var position = Mouse.current.position;
            bool moved = position.value.x != mousePosition.x || position.value.y != mousePosition.y;
            position.value = mousePosition;

            var began = Devices.SelectMany(d => d.controls).Where(c => c.Began).ToList();
            string used = began.Count > 0 ? (began[began.Count - 1].device == Gamepad.current ? "Gamepad" : "Keyboard&Mouse") : moved ? "Keyboard&Mouse" : scheme;
            if (used != scheme)
            {
                scheme = used;
                foreach (var p in players.ToArray())
                    p.ControlsChanged();
            }

            foreach (var a in actions.ToArray())
                if (a.enabled)
                    a.Evaluate();
            rebinding?.Feed(began);
        }
    }
}
