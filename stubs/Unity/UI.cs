// Stand-in for the Unity engine's events, UI components and event system: not the engine, just enough for the
// TV console's scripts to run. Nothing is drawn; the typed commands stand in for the pointer and keyboard.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Listeners added in code are runtime ones: a copied object's event starts without them.</summary>
    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.RemoveAll(c => c.Equals(call));
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke() { foreach (var call in calls.ToArray()) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.RemoveAll(c => c.Equals(call));
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke(T0 arg0) { foreach (var call in calls.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) => currentInputModule = eventSystem;
        /// <summary>
        /// Holds the EventSystem itself, whereas in Unity currentInputModule is the BaseInputModule
        /// in use.
        /// </summary>
        internal EventSystem currentInputModule;
        public GameObject selectedObject => currentInputModule?.currentSelectedGameObject;
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    /// <summary>Keeps the keyboard selection. Woken early, so scripts that select in OnEnable find it.</summary>
    [DefaultExecutionOrder(-1000)]
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        GameObject selected;

        public GameObject currentSelectedGameObject => selected;

        /// <summary>OnDeselect to the old selection's handlers, then OnSelect to the new one's.</summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == this.selected) return;
            var old = this.selected;
            this.selected = selected;
            var data = new BaseEventData(this);
            if (old != null)
                foreach (var handler in old.GetComponents<IDeselectHandler>())
                    if (handler is Behaviour { isActiveAndEnabled: true }) handler.OnDeselect(data);
            if (selected != null)
                foreach (var handler in selected.GetComponents<ISelectHandler>())
                    if (handler is Behaviour { isActiveAndEnabled: true }) handler.OnSelect(data);
        }

        void OnEnable() => current = this;
        void OnDisable() { if (current == this) current = null; }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Shadow : UIBehaviour
    {
        public Color effectColor { get; set; } = new(0, 0, 0, 0.5f);
        public Vector2 effectDistance { get; set; } = new(1, -1);
    }

    public class RectMask2D : UIBehaviour
    {
        public Vector4 padding { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        public bool interactable { get; set; } = true;
        /// <summary>
        /// Transition and targetGraphic are only stored; no colour tint or sprite swap is ever
        /// applied, unlike Unity's Selectable.
        /// </summary>
        public Transition transition { get; set; } = Transition.ColorTint;
        public Graphic targetGraphic { get; set; }

        /// <summary>Its own flag, and no CanvasGroup above it that turns interaction off.</summary>
        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            for (var t = transform; t != null; t = t.parent)
                foreach (var group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable) return false;
                    if (group.ignoreParentGroups) return true;
                }
            return true;
        }

        public virtual void Select() => EventSystem.current?.SetSelectedGameObject(gameObject);
    }

    /// <summary>
    /// Nothing here ever invokes onClick: this stub has no pointer-click or submit handling, unlike
    /// Unity's Button, which raises onClick on a click or submit while active and interactable.
    /// </summary>
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new();
    }

    /// <summary>Values are clamped to its range and rounded when wholeNumbers; a change raises onValueChanged.</summary>
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged { get; set; } = new();
        float min, max = 1, current;
        bool whole;

        public float minValue { get => min; set { min = value; Set(current, true); } }
        public float maxValue { get => max; set { max = value; Set(current, true); } }
        public bool wholeNumbers { get => whole; set { whole = value; Set(current, true); } }
        public float value { get => current; set => Set(value, true); }
        public void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool notify)
        {
            var next = Mathf.Clamp(input, min, max);
            if (whole) next = Mathf.Round(next);
            if (next == current) return;
            current = next;
            if (notify) onValueChanged.Invoke(next);
        }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged { get; set; } = new();
        public Graphic graphic { get; set; }
        bool ticked;

        public bool isOn
        {
            get => ticked;
            // The graphic is never shown or hidden when isOn changes, unlike Unity's Toggle, which
            // fades it in or out; there is also no ToggleGroup.
            set { if (ticked == value) return; ticked = value; onValueChanged.Invoke(ticked); }
        }
        public void SetIsOnWithoutNotify(bool value) => ticked = value;
    }
}
