// Stand-in for Unity's Input System: actions asset read from .inputactions JSON, actions and their phases, binding overrides and interactive rebinding.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset : ScriptableObject, IEnumerable<InputAction>
    {
        internal InputActionMap[] maps = new InputActionMap[0];

        public ReadOnlyArray<InputActionMap> actionMaps => new ReadOnlyArray<InputActionMap>(maps);

        public InputAction this[string actionNameOrId]
        {
            get
            {
                int slash = actionNameOrId.IndexOf('/');
                string actionName = actionNameOrId.Substring(slash + 1);
                foreach (var map in maps)
                    if (slash < 0 || Eq(map.name, actionNameOrId.Substring(0, slash)))
                        foreach (var a in map.m_Actions)
                            if (Eq(a.name, actionName) || a.id == actionNameOrId)
                                return a;
                throw new KeyNotFoundException("Cannot find action '" + actionNameOrId + "' in '" + name + "'");
            }
        }

        static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            using var doc = JsonDocument.Parse(json);
            asset.name = Str(doc.RootElement, "name");
            asset.maps = doc.RootElement.GetProperty("maps").EnumerateArray().Select(m =>
            {
                var map = new InputActionMap { name = Str(m, "name"), id = Str(m, "id"), asset = asset };
                var bindings = m.GetProperty("bindings").EnumerateArray().Select(b => new InputBinding
                {
                    name = Str(b, "name"), id = Str(b, "id"), path = Str(b, "path"), action = Str(b, "action"),
                    isComposite = b.TryGetProperty("isComposite", out var c) && c.GetBoolean(),
                    isPartOfComposite = b.TryGetProperty("isPartOfComposite", out var p) && p.GetBoolean(),
                }).ToList();
                map.m_Actions = m.GetProperty("actions").EnumerateArray().Select(a =>
                {
                    string actionName = Str(a, "name");
                    return new InputAction(actionName, Str(a, "id"), Str(a, "type"), Str(a, "expectedControlType"), map,
                        bindings.Where(b => Eq(b.action, actionName) || Eq(b.action, map.name + "/" + actionName)).ToArray());
                }).ToArray();
                return map;
            }).ToArray();
            return asset;
        }

        internal static string Str(JsonElement e, string property) =>
            e.TryGetProperty(property, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

        public void Enable() { foreach (var a in this) a.Enable(); }
        public void Disable() { foreach (var a in this) a.Disable(); }

        public IEnumerator<InputAction> GetEnumerator() => maps.SelectMany(m => m.m_Actions).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class InputActionMap : IEnumerable<InputAction>, IDisposable
    {
        internal InputAction[] m_Actions;
        public string name { get; internal set; }
        public string id { get; internal set; }
        public InputActionAsset asset { get; internal set; }
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(m_Actions);
        public IEnumerator<InputAction> GetEnumerator() => ((IEnumerable<InputAction>)m_Actions).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

    public struct InputBinding
    {
        public string name, id, path, overridePath, action;
        public bool isComposite, isPartOfComposite;
        public string effectivePath => string.IsNullOrEmpty(overridePath) ? path : overridePath;
    }

    public sealed class InputAction : IDisposable
    {
        internal InputBinding[] m_Bindings;
        readonly bool isButton;
        bool pressed;
        Vector2 value;

        internal InputAction(string name, string id, string type, string expectedControlType, InputActionMap map, InputBinding[] bindings)
        {
            this.name = name;
            this.id = id;
            this.expectedControlType = expectedControlType;
            actionMap = map;
            m_Bindings = bindings;
            isButton = type == "Button";
        }

        public string name { get; }
        public string id { get; }
        public string expectedControlType { get; }
        public InputActionMap actionMap { get; }
        public bool enabled { get; private set; }
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(m_Bindings);

        public event Action<CallbackContext> started, performed, canceled;

        public TValue ReadValue<TValue>() where TValue : struct => CallbackContext.Convert<TValue>(value);
        public bool IsPressed() => enabled && (isButton ? pressed : value.magnitude >= .5f);

        public void Enable()
        {
            if (enabled)
                return;
            enabled = true;
            VirtualInput.actions.Add(this);
        }

        // Disabling an action in progress cancels it.
        public void Disable()
        {
            if (!enabled)
                return;
            enabled = false;
            VirtualInput.actions.Remove(this);
            bool inProgress = pressed || value.magnitude > 0;
            pressed = false;
            value = default;
            if (inProgress)
                canceled?.Invoke(new CallbackContext(this, value));
        }

        public void Dispose() => Disable();

        // The strongest binding drives the action; composites combine their up/down/left/right parts into a vector.
        Vector2 Compute(out bool began)
        {
            began = false;
            Vector2 best = default;
            for (int i = 0; i < m_Bindings.Length; i++)
            {
                Vector2 v;
                if (m_Bindings[i].isComposite)
                {
                    float up = 0, down = 0, left = 0, right = 0;
                    while (i + 1 < m_Bindings.Length && m_Bindings[i + 1].isPartOfComposite)
                    {
                        var part = VirtualInput.Resolve(m_Bindings[++i].effectivePath);
                        if (part == null)
                            continue;
                        began |= part.Began;
                        float f = part.Value.magnitude;
                        switch (m_Bindings[i].name?.ToLowerInvariant())
                        {
                            case "up": up = Math.Max(up, f); break;
                            case "down": down = Math.Max(down, f); break;
                            case "left": left = Math.Max(left, f); break;
                            case "right": right = Math.Max(right, f); break;
                        }
                    }
                    v = new Vector2(right - left, up - down);
                    if (v.magnitude > 1)
                        v = v.normalized;
                }
                else
                {
                    var control = VirtualInput.Resolve(m_Bindings[i].effectivePath);
                    if (control == null)
                        continue;
                    began |= control.Began;
                    v = control.Value;
                }
                if (v.magnitude > best.magnitude)
                    best = v;
            }
            return best;
        }

        // Buttons start and perform when a bound control is pressed past 0.5 and cancel on release;
        // values start on leaving zero, perform on each change and cancel on returning to zero.
        internal void Evaluate()
        {
            Vector2 v = Compute(out bool began), old = value;
            value = v;
            var ctx = new CallbackContext(this, v);
            if (isButton)
            {
                bool act = v.magnitude >= .5f;
                if (act && !pressed && began)
                {
                    pressed = true;
                    started?.Invoke(ctx);
                    performed?.Invoke(ctx);
                }
                else if (!act && pressed)
                {
                    pressed = false;
                    canceled?.Invoke(ctx);
                }
            }
            else if (v.x != old.x || v.y != old.y)
            {
                if (v.magnitude == 0)
                {
                    canceled?.Invoke(ctx);
                    return;
                }
                if (old.magnitude == 0)
                    started?.Invoke(ctx);
                performed?.Invoke(ctx);
            }
        }

        public struct CallbackContext
        {
            readonly Vector2 value;

            internal CallbackContext(InputAction action, Vector2 value)
            {
                this.action = action;
                this.value = value;
            }

            public InputAction action { get; }
            public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(value);

            internal static TValue Convert<TValue>(Vector2 v)
            {
                // Any action reads as a Vector2 or as a float (its x) in this stub. Unity instead
                // throws when the type asked for does not match the bound control's value type,
                // such as a float read from a stick.
                if (typeof(TValue) == typeof(Vector2))
                    return (TValue)(object)v;
                if (typeof(TValue) == typeof(float))
                    return (TValue)(object)v.x;
                throw new InvalidOperationException("Cannot read value of type " + typeof(TValue).Name);
            }
        }
    }

    public static class InputActionRebindingExtensions
    {
        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1) =>
            new RebindingOperation(action, Math.Max(bindingIndex, 0));

        public static void RemoveAllBindingOverrides(this InputAction action)
        {
            for (int i = 0; i < action.m_Bindings.Length; i++)
                action.m_Bindings[i].overridePath = null;
        }

        public static string SaveBindingOverridesAsJson(this InputActionAsset actions) =>
            JsonSerializer.Serialize(new
            {
                bindings = actions.SelectMany(a => a.m_Bindings.Where(b => !string.IsNullOrEmpty(b.overridePath)).Select(b =>
                    new { action = a.actionMap.name + "/" + a.name, b.id, path = b.overridePath, interactions = "", processors = "" })),
            }, new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });

        public static void LoadBindingOverridesFromJson(this InputActionAsset actions, string json, bool removeExisting = true)
        {
            if (removeExisting)
                foreach (var a in actions)
                    a.RemoveAllBindingOverrides();
            using var doc = JsonDocument.Parse(json);
            foreach (var o in doc.RootElement.GetProperty("bindings").EnumerateArray())
                foreach (var a in actions)
                    for (int i = 0; i < a.m_Bindings.Length; i++)
                        if (a.m_Bindings[i].id == InputActionAsset.Str(o, "id"))
                            a.m_Bindings[i].overridePath = InputActionAsset.Str(o, "path");
        }

        // Fed by VirtualInput each frame: the first control pressed that frame (of the kind the binding
        // expects, not excluded) becomes the binding's override; the canceling control cancels.
        public sealed class RebindingOperation : IDisposable
        {
            readonly InputAction action;
            readonly int index;
            readonly List<string> excluded = new List<string>();
            string cancelPath;
            Action<RebindingOperation> onComplete, onCancel;

            internal RebindingOperation(InputAction action, int index)
            {
                this.action = action;
                this.index = index;
            }

            public RebindingOperation WithCancelingThrough(string binding) { cancelPath = binding; return this; }
            public RebindingOperation WithControlsExcluding(string path) { excluded.Add(path); return this; }
            // The match is taken on the frame the control is pressed.
            public RebindingOperation OnMatchWaitForAnother(float seconds) => this;
            public RebindingOperation OnCancel(Action<RebindingOperation> callback) { onCancel = callback; return this; }
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { onComplete = callback; return this; }
            public RebindingOperation Start() { VirtualInput.rebinding = this; return this; }
            public void Dispose() { if (VirtualInput.rebinding == this) VirtualInput.rebinding = null; }

            internal void Feed(List<InputControl> began)
            {
                var binding = action.m_Bindings[index];
                bool wantVector = !binding.isPartOfComposite && action.expectedControlType == "Vector2";
                foreach (var c in began)
                {
                    if (Is(c, cancelPath))
                    {
                        Dispose();
                        onCancel?.Invoke(this);
                        return;
                    }
                    if (c is Vector2Control == wantVector && !excluded.Exists(p => Is(c, p)))
                    {
                        action.m_Bindings[index].overridePath = c.bindingPath;
                        Dispose();
                        onComplete?.Invoke(this);
                        return;
                    }
                }
            }

            static bool Is(InputControl c, string path) => string.Equals(c.bindingPath, path, StringComparison.OrdinalIgnoreCase);
        }
    }
}
