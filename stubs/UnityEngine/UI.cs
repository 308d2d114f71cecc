// Plain stand-in for UnityEngine.Events (UnityEvent) and UnityEngine.UI (Selectable, Button, Graphic, Image).
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> _calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => _calls.Add(call);
        public void RemoveListener(UnityAction call) => _calls.Remove(call);
        public void RemoveAllListeners() => _calls.Clear();
        public void Invoke()
        {
            foreach (var call in _calls.ToArray())
            {
                try { call(); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => _calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => _calls.Remove(call);
        public void RemoveAllListeners() => _calls.Clear();
        public void Invoke(T0 arg0)
        {
            foreach (var call in _calls.ToArray())
            {
                try { call(arg0); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        /// <summary>
        /// Setting interactable here only stores the flag; in Unity the setter also updates the
        /// selectable's visual state and deselects it when it becomes non-interactable.
        /// </summary>
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        public Color color { get => m_Color; set => m_Color = value; }
    }

    public class Image : Graphic
    {
        [SerializeField] private float m_FillAmount = 1;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp(value, 0, 1); }
    }
}
