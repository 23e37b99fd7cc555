// Stand-in for Unity's events (UnityEngine.Events), written for this project's build and tests.
using System.Collections.Generic;

namespace UnityEngine.Events;

public delegate void UnityAction();

public abstract class UnityEventBase { }

public class UnityEvent : UnityEventBase
{
    readonly List<UnityAction> _listeners = new();
    public void AddListener(UnityAction call) => _listeners.Add(call);
    public void Invoke()
    {
        foreach (var call in _listeners.ToArray()) call();
    }
}
