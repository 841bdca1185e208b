// Stand-in for uGUI (UnityEngine.UI, UnityEngine.Events) and TextMeshPro (TMPro): buttons, a
// toggle and text fields hold their state; nothing is drawn. Not Unity's code.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() { foreach (var call in listeners.ToArray()) call(); }
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour { public Events.UnityEvent onClick = new Events.UnityEvent(); }
    public class Toggle : MonoBehaviour { public bool isOn; }
}

namespace TMPro
{
    public class TMP_Text : MonoBehaviour { public string text = ""; }
    public class TMP_InputField : MonoBehaviour { public string text = ""; }
}
