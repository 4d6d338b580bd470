// Stand-in for the Unity engine (UnityEngine.UI): controls keep their state and raise their events when it
// changes, as Unity's do; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Gives UI controls that hold their state. Toggles, sliders, input fields and dropdowns raise
    /// onValueChanged only when a set value differs from the current one, checked after clamping a
    /// slider to its range and a dropdown to its option list. A clone gets fresh, empty events, and
    /// a dropdown clone gets its own copy of the option list. Unlike Unity, nothing is drawn or
    /// raycast: Show, ActivateInputField and StopMovement do nothing, Image's
    /// IsRaycastLocationValid gives true without any alpha test, and nothing here raises onEndEdit.
    /// </summary>
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        protected bool useLegacyMeshGeneration { get; set; }
    }

    public class VertexHelper
    {
        public void Clear() { }
    }

    public class Image : Graphic
    {
        protected Image() { }
        public Sprite sprite { get; set; }
        public float alphaHitTestMinimumThreshold { get; set; }
        public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) { return true; }
        protected virtual void OnPopulateMesh(VertexHelper toFill) { }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = string.Empty;
        public Font font { get; set; }
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
        public SpriteState spriteState { get; set; }
        Image target;
        public Image image { get { return target ?? GetComponent<Image>(); } set { target = value; } }
        public bool IsInteractable() { return interactable; }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; private set; } = new UnityEvent();
        internal override void Cloned() { base.Cloned(); onClick = new UnityEvent(); }
    }

    public class Toggle : Selectable
    {
        bool on;
        public UnityEvent<bool> onValueChanged { get; private set; } = new UnityEvent<bool>();
        internal override void Cloned() { base.Cloned(); onValueChanged = new UnityEvent<bool>(); }

        public bool isOn
        {
            get { return on; }
            set { if (on == value) return; on = value; onValueChanged.Invoke(value); }
        }
    }

    public class Slider : Selectable
    {
        float min, max = 1, current;
        protected Slider() { }
        public UnityEvent<float> onValueChanged { get; private set; } = new UnityEvent<float>();
        internal override void Cloned() { base.Cloned(); onValueChanged = new UnityEvent<float>(); }

        public float minValue { get { return min; } set { min = value; this.value = current; } }
        public float maxValue { get { return max; } set { max = value; this.value = current; } }

        // Clamped to [minValue, maxValue]; listeners hear of a change.
        public float value
        {
            get { return current; }
            set
            {
                float v = Mathf.Max(min, Mathf.Min(max, value));
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable
    {
        string content = string.Empty;
        public UnityEvent<string> onEndEdit { get; private set; } = new UnityEvent<string>();
        public UnityEvent<string> onValueChanged { get; private set; } = new UnityEvent<string>();
        public TouchScreenKeyboardType keyboardType { get; set; }
        public void ActivateInputField() { }

        internal override void Cloned()
        {
            base.Cloned();
            onEndEdit = new UnityEvent<string>();
            onValueChanged = new UnityEvent<string>();
        }

        public string text
        {
            get { return content; }
            set { string v = value ?? string.Empty; if (v == content) return; content = v; onValueChanged.Invoke(v); }
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            internal string text;
            internal Sprite image;
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }

        int selected;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public UnityEvent<int> onValueChanged { get; private set; } = new UnityEvent<int>();
        public void ClearOptions() { options.Clear(); selected = 0; }
        public void Show() { }

        internal override void Cloned()
        {
            base.Cloned();
            options = new List<OptionData>(options);
            onValueChanged = new UnityEvent<int>();
        }

        public int value
        {
            get { return selected; }
            set { int v = Mathf.Max(0, Mathf.Min(options.Count - 1, value)); if (v == selected) return; selected = v; onValueChanged.Invoke(v); }
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public void StopMovement() { }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
