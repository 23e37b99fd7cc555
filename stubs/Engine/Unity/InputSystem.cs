// Stand-in for the Input System's actions and bindings (UnityEngine.InputSystem), written for this project's build and tests.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem;

public enum InputActionType { Value, Button, PassThrough }

public enum InputActionChange { ActionEnabled, ActionDisabled, BoundControlsChanged }

public static class InputSystem
{
    public static event Action<object, InputActionChange> onActionChange;

    internal static void Raise(object sender, InputActionChange change) => onActionChange?.Invoke(sender, change);
}

public struct InputBinding
{
    public Guid id;
    public string path, overridePath, groups, action;

    public string effectivePath => overridePath ?? path;

    public static InputBinding MaskByGroup(string group) => new InputBinding { groups = group };

    public bool Matches(InputBinding binding) =>
        (id == Guid.Empty || id == binding.id)
        && (path == null || string.Equals(path, binding.effectivePath, StringComparison.OrdinalIgnoreCase))
        && (action == null || string.Equals(action, binding.action, StringComparison.OrdinalIgnoreCase))
        && (groups == null || (binding.groups ?? "").Split(';').Contains(groups, StringComparer.OrdinalIgnoreCase));
}

public class InputAction
{
    internal readonly List<InputBinding> list = new();

    internal InputAction(string name, InputActionMap map)
    {
        this.name = name;
        actionMap = map;
    }

    public string name { get; }
    public InputActionMap actionMap { get; }
    public bool enabled { get; private set; }
    public IReadOnlyList<InputBinding> bindings => list;

    /// <summary>
    /// Reads only Keyboard.current through each binding's path, with no interactions or phases; the
    /// first bound key that is down wins.
    /// </summary>
    public InputControl activeControl =>
        enabled ? list.Select(b => Keyboard.Find(b.effectivePath)).FirstOrDefault(k => k != null && k.isPressed) : null;

    public bool WasPressedThisFrame() => enabled && list.Any(b => Keyboard.Find(b.effectivePath)?.wasPressedThisFrame == true);

    public void Enable() => SetEnabled(true, InputActionChange.ActionEnabled);
    public void Disable() => SetEnabled(false, InputActionChange.ActionDisabled);

    void SetEnabled(bool on, InputActionChange change)
    {
        if (enabled == on) return;
        enabled = on;
        InputSystem.Raise(this, change);
    }

    public int GetBindingIndex(InputBinding mask) => list.FindIndex(mask.Matches);

    public string GetBindingDisplayString(int bindingIndex)
    {
        string p = list[bindingIndex].effectivePath;
        if (string.IsNullOrEmpty(p)) return "";
        return Keyboard.Find(p)?.displayName ?? p.Substring(p.IndexOf('/') + 1);
    }

    public void ApplyBindingOverride(int bindingIndex, string path)
    {
        SetOverride(bindingIndex, path);
        InputSystem.Raise(this, InputActionChange.BoundControlsChanged);
    }

    internal void SetOverride(int index, string path)
    {
        var b = list[index];
        b.overridePath = path;
        list[index] = b;
    }
}

public class InputActionMap
{
    readonly List<InputAction> list = new();

    public InputActionMap(string name) => this.name = name;

    public string name { get; }
    public InputActionAsset asset { get; internal set; }
    public IReadOnlyList<InputAction> actions => list;
    public bool enabled => list.Any(a => a.enabled);

    /// <summary>
    /// The type argument is ignored here, and every action reacts to a key press alike; in Unity it
    /// decides whether the action behaves as a button or a value.
    /// </summary>
    public InputAction AddAction(string name, InputActionType type)
    {
        var a = new InputAction(name, this);
        list.Add(a);
        return a;
    }

    public void AddBinding(InputBinding binding) => FindAction(binding.action).list.Add(binding);

    public void Enable() => list.ForEach(a => a.Enable());
    public void Disable() => list.ForEach(a => a.Disable());

    public InputAction FindAction(string name) =>
        list.FirstOrDefault(a => string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase));
}

public class InputActionAsset : ScriptableObject
{
    readonly List<InputActionMap> maps = new();

    public IReadOnlyList<InputActionMap> actionMaps => maps;

    public void AddActionMap(InputActionMap map)
    {
        map.asset = this;
        maps.Add(map);
    }

    public InputAction FindAction(string name) => maps.Select(m => m.FindAction(name)).FirstOrDefault(a => a != null);

    public InputAction this[string name] => FindAction(name) ?? throw new KeyNotFoundException(name);

    public string SaveBindingOverridesAsJson()
    {
        var data = new Overrides();
        foreach (var a in maps.SelectMany(m => m.actions))
            foreach (var b in a.bindings.Where(b => b.overridePath != null))
                data.bindings.Add(new Override { action = a.actionMap.name + "/" + a.name, id = b.id.ToString(), path = b.overridePath });
        return JsonUtility.ToJson(data);
    }

    public void LoadBindingOverridesFromJson(string json)
    {
        var data = JsonUtility.FromJson<Overrides>(json);
        foreach (var o in data?.bindings ?? new List<Override>())
            foreach (var a in maps.SelectMany(m => m.actions))
            {
                int i = a.list.FindIndex(b => b.id.ToString() == o.id);
                if (i >= 0) a.SetOverride(i, o.path);
            }
    }

    [Serializable]
    class Overrides { public List<Override> bindings = new(); }

    [Serializable]
    class Override { public string action, id, path; }
}

public class InputActionReference : ScriptableObject
{
    public InputAction action { get; private set; }

    public static InputActionReference Create(InputAction action)
    {
        var r = CreateInstance<InputActionReference>();
        r.action = action;
        return r;
    }
}

/// <summary>
/// Only holds the asset here; Unity's PlayerInput also enables its actions when enabled and
/// forwards them to the GameObject as messages or events.
/// </summary>
public class PlayerInput : MonoBehaviour
{
    public InputActionAsset actions { get; set; }
}
