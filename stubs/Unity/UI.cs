// Stand-in for the Unity engine: UnityEvents, the UI components, the event system and the video player, holding values;
// the host presses buttons and sets fields through them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction a) => calls.Add(a);
        public void Invoke()
        {
            foreach (var c in calls.ToArray())
            {
                try { c(); } catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> a) => calls.Add(a);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke(T0 v)
        {
            foreach (var c in calls.ToArray())
            {
                try { c(v); } catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class BaseEventData
    {
        /// <summary>
        /// Ignores the event system passed in; Unity's BaseEventData keeps it.
        /// </summary>
        public BaseEventData(EventSystem es) { }
    }
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem es) : base(es) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData e); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData e); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData e); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData e); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData e); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData e); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData e); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData e); }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current;
        public GameObject currentSelectedGameObject { get; private set; }
        void Awake() { current = this; }
        void OnEnable() { current = this; }
        public void SetSelectedGameObject(GameObject go) => currentSelectedGameObject = go;
        public void SetSelectedGameObject(GameObject go, BaseEventData data) => currentSelectedGameObject = go;
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }
    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(.96f, .96f, .96f), pressedColor = new Color(.78f, .78f, .78f),
            selectedColor = new Color(.96f, .96f, .96f), disabledColor = new Color(.78f, .78f, .78f, .5f), colorMultiplier = 1, fadeDuration = .1f
        };
    }

    /// <summary>Selectable: FindSelectableOnDown/Up give the next or previous Selectable among its siblings.</summary>
    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        /// <summary>
        /// Picks the next or previous active Selectable in the parent's child order, and returns
        /// null without a parent or past either end. Unity's FindSelectableOnDown and
        /// FindSelectableOnUp follow the navigation setting and on-screen geometry instead.
        /// </summary>
        Selectable sibling(int step)
        {
            if (transform.parent == null) return null;
            var list = transform.parent.children.Select(t => t.GetComponent<Selectable>()).Where(s => s != null && s.gameObject.activeInHierarchy).ToList();
            int i = list.IndexOf(this) + step;
            return i >= 0 && i < list.Count ? list[i] : null;
        }
        public Selectable FindSelectableOnDown() => sibling(1);
        public Selectable FindSelectableOnUp() => sibling(-1);
        public void Select() => EventSystem.current?.SetSelectedGameObject(gameObject);
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public void OnPointerClick(PointerEventData e) { if (interactable && isActiveAndEnabled) onClick.Invoke(); }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool _isOn;
        public bool isOn { get => _isOn; set { if (_isOn != value) { _isOn = value; onValueChanged.Invoke(value); } } }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue = 0;
        public float maxValue = 1;
        float _value;
        public float value
        {
            get => _value;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v != _value) { _value = v; onValueChanged.Invoke(v); }
            }
        }
    }

    public class InputField : Selectable, IPointerClickHandler
    {
        public class SubmitEvent : UnityEvent<string> { }
        public SubmitEvent onValueChanged = new SubmitEvent();
        string _text = "";
        /// <summary>
        /// Invokes onValueChanged even when the new text equals the old. Unity's setter returns
        /// early on unchanged text.
        /// </summary>
        public string text { get => _text; set { _text = value ?? ""; onValueChanged.Invoke(_text); } }
        public void OnPointerClick(PointerEventData e) => Select();
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public Sprite image;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }
        public class DropdownEvent : UnityEvent<int> { }
        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        int _value;
        public int value { get => _value; set { int v = Mathf.Clamp(value, 0, Math.Max(0, options.Count - 1)); if (v != _value) { _value = v; onValueChanged.Invoke(v); } } }
    }

    public class LayoutGroup : UIBehaviour { }
    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing = Vector2.zero;
    }
}

namespace UnityEngine.Video
{
    /// <summary>The video player: prints what it was asked to play; a prepared clip has 300 frames.</summary>
    public class VideoPlayer : Behaviour
    {
        public string url;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public long frame;
        public ulong frameCount;
        public float playbackSpeed = 1;
        /// <summary>
        /// Prepares at once, only checks that the file exists, and then reports a fixed 300 frames.
        /// Unity prepares asynchronously and takes the frame count from the actual media.
        /// </summary>
        public void Prepare()
        {
            isPrepared = System.IO.File.Exists(url != null && url.StartsWith("file://") ? url.Substring(7) : url ?? "");
            frameCount = isPrepared ? 300UL : 0;
        }
        public void Play() { isPlaying = true; Console.WriteLine("[VideoPlayer] play " + url); }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>Named only in a using of src/: one empty type.</summary>
    public class SceneManager { }
}

namespace UnityEngine.Networking
{
    /// <summary>Named only in a using of src/: one empty type.</summary>
    public class UnityWebRequest { }
}

namespace UnityEngine.Rendering
{
    /// <summary>Named only in a using of src/: one empty type.</summary>
    public class GraphicsSettings { }
}
