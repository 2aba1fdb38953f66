// Stand-in for Unity UI (UnityEngine.UI and UnityEngine.Events): only the members this project calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        public bool interactable = true;
    }

    public class ScrollRect : Behaviour { }

    public class Slider : Behaviour
    {
        public float value;
        public float maxValue = 1;
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent<T>
    {
        readonly List<Action<T>> listeners = new List<Action<T>>();
        public void AddListener(Action<T> call) { listeners.Add(call); }
        public void Invoke(T arg) { listeners.ForEach(l => l(arg)); }
    }
}
