// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems): the widgets that the plug-in
// takes over, and an EventSystem that hands the mouse's presses and drags to the slider under it.
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Concrete here, so the host can lay out plain track and box graphics.
    public class Graphic : MonoBehaviour
    {
        public Color color;
        public bool raycastTarget = true;
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
    }

    public class Selectable : MonoBehaviour
    {
        public enum Transition { None, ColorTint }

        public bool interactable = true;
        public Transition transition = Transition.ColorTint;
        public Graphic targetGraphic;
    }

    public class Toggle : Selectable
    {
        public Graphic graphic;
        public bool isOn;

        public void SetIsOnWithoutNotify(bool value) { isOn = value; }
    }

    public class Slider : Selectable
    {
        float min, max = 1f, current;
        bool whole;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        // A new range or rounding clamps the value, and a changed value is announced.
        public float minValue { get { return min; } set { min = value; Set(current, true); } }
        public float maxValue { get { return max; } set { max = value; Set(current, true); } }
        public bool wholeNumbers { get { return whole; } set { whole = value; Set(current, true); } }
        public float value { get { return current; } set { Set(value, true); } }

        public void SetValueWithoutNotify(float input) { Set(input, false); }

        void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, min, max);
            if (whole) v = Mathf.Round(v);
            if (v == current) return;
            current = v;
            if (notify) onValueChanged.Invoke(v);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnPointerDown(PointerEventData eventData) { MoveTo(eventData.position); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnDrag(PointerEventData eventData) { MoveTo(eventData.position); }

        // The value goes to the pointer's place along the slider's rect.
        void MoveTo(Vector2 screen)
        {
            if (!interactable || !isActiveAndEnabled) return;
            var rt = (RectTransform)transform;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, screen, null, out var local);
            var r = rt.rect;
            value = min + Mathf.Clamp((local.x - r.xMin) / r.width, 0f, 1f) * (max - min);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position;
    }

    public sealed class EventSystem : MonoBehaviour
    {
        UI.Slider pressed;

        // A press goes to the slider over the topmost graphic under the mouse; while the button is
        // held, that slider gets the drag.
        void Update()
        {
            var e = new PointerEventData { position = Input.mousePosition };
            if (Input.GetMouseButtonDown(0))
            {
                pressed = Hit(e.position)?.GetComponentInParent<UI.Slider>();
                if (pressed == null) return;
                pressed.OnPointerDown(e);
                pressed.OnInitializePotentialDrag(e);
            }
            else if (Input.GetMouseButton(0) && pressed != null) pressed.OnDrag(e);
            else pressed = null;
        }

        static UI.Graphic Hit(Vector2 screen)
        {
            return FindObjectsOfType<UI.Graphic>().LastOrDefault(g =>
            {
                RectTransformUtility.ScreenPointToLocalPointInRectangle(g.rectTransform, screen, null, out var local);
                return g.raycastTarget && g.isActiveAndEnabled && g.rectTransform.rect.Contains(local);
            });
        }
    }
}
