// Stand-in for the game's copy of the Input System's rebinding sample (RebindActionUI), written for this project's build and tests.
using System;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Samples.RebindUI;

public class RebindActionUI : MonoBehaviour
{
    private InputActionReference m_Action;
    private string m_BindingId;
    public TextMeshProUGUI actionLabel, bindingText, rebindPrompt, rebindInfo;
    public GameObject rebindOverlay;
    private bool _waiting;

    internal void Setup(InputAction action, Guid bindingId)
    {
        m_Action = InputActionReference.Create(action);
        m_BindingId = bindingId.ToString();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnEnable() => UpdateBindingDisplay();

    public bool ResolveActionAndBinding(out InputAction action, out int bindingIndex)
    {
        action = m_Action != null ? m_Action.action : null;
        bindingIndex = -1;
        if (action == null || !Guid.TryParse(m_BindingId, out Guid id)) return false;
        for (int i = 0; i < action.bindings.Count; i++)
            if (action.bindings[i].id == id) bindingIndex = i;
        return bindingIndex >= 0;
    }

    public void UpdateBindingDisplay()
    {
        string text = ResolveActionAndBinding(out InputAction action, out int index) ? action.GetBindingDisplayString(index) : "";
        if (bindingText != null) bindingText.text = text;
    }

    public void StartInteractiveRebind()
    {
        if (!ResolveActionAndBinding(out _, out _)) return;
        _waiting = true;
        if (rebindOverlay != null) rebindOverlay.SetActive(true);
    }

    // The first key pressed while waiting becomes the binding; applied after every Update, so that
    // press does not also trigger the action (the sample keeps the action off while it listens).
    private void LateUpdate()
    {
        if (!_waiting) return;
        KeyControl pressed = null;
        foreach (KeyControl key in Keyboard.current.allKeys)
            if (pressed == null && key.wasPressedThisFrame) pressed = key;
        if (pressed == null) return;
        _waiting = false;
        ResolveActionAndBinding(out InputAction action, out int index);
        action.ApplyBindingOverride(index, pressed.path);
        if (rebindOverlay != null) rebindOverlay.SetActive(false);
        UpdateBindingDisplay();
    }
}
