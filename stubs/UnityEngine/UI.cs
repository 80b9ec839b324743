// Stand-in for the game engine's UI and event types (UnityEngine.UI, .Events, .EventSystems), not the engine: see README.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
                EngineHost.guard(() => call());
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour { }

    public class Text : Graphic { public string text = ""; }

    public class RawImage : Graphic { public Texture texture; }

    public class Image : Graphic { public float fillAmount = 1; }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class BaseEventData { }
    public class PointerEventData : BaseEventData { }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            for (Transform t = root.transform; t != null; t = t.parent)
            {
                bool handled = false;
                foreach (Component c in t.gameObject.components.ToArray())
                {
                    // Only enabled is checked, so a handler on an inactive object still runs here,
                    // unlike Unity, which requires the behaviour to be active and enabled.
                    if (c is T handler && (!(c is Behaviour b) || b.enabled))
                    {
                        functor(handler, eventData);
                        handled = true;
                    }
                }
                if (handled) return t.gameObject;
            }
            return null;
        }
    }
}

namespace UnityEngine.SocialPlatforms { internal static class Empty { } }
namespace UnityEngine.Analytics { internal static class Empty { } }
