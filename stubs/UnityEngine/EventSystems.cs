// Stand-in for the Unity engine (UnityEngine.dll): the event system types the scripts name.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    public class PointerEventData : BaseEventData { }

    public enum EventTriggerType
    {
        /// <summary>
        /// Unity's EventTriggerType also has PointerEnter, Scroll and others; only these exist
        /// here.
        /// </summary>
        PointerDown, PointerUp, PointerClick, InitializePotentialDrag, BeginDrag, Drag, EndDrag, Cancel
    }

    public class EventTrigger : MonoBehaviour
    {
        public class Entry
        {
            public EventTriggerType eventID;
            public UnityEvent<BaseEventData> callback = new UnityEvent<BaseEventData>();
        }

        public List<Entry> triggers { get; set; } = new List<Entry>();

        internal override void Cloned()
        {
            base.Cloned();
            triggers = new List<Entry>();
        }
    }
}
