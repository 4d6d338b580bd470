/*
 * Lets an editor assign event IDs to a button's press-down, long-press or press-up, and hooks the
 * matching EventTrigger entries. Editing runs SetCurEditBtnEventTrigger, then SetType and
 * SetEventID, then Confirm, which stores the info for that trigger and adds its entries. Presses
 * are ignored while the sibling Control is in edit or delete mode. Long presses run coroutines
 * that repeat until the pointer is released. CheckAndSendEntry and the EventStart/EventEnd pair
 * move EntryInfo records from a pending buffer into a test history list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class Control_EventTriggers : MonoBehaviour {

    private enum TriggerState
    {
        None = 0,
        down,
        press,
        up,
    }

    private bool _hasset = false;
    /// <summary>
    /// Starts with no trigger, so SetType refuses edits until SetCurEditBtnEventTrigger supplies
    /// one.
    /// </summary>
    public BtnEventInfos curEditBtnEventInfo = new BtnEventInfos(null);

    public class BtnEventInfos
    {
        public BtnEventInfos(EventTrigger obj)
        {
            _trigger = obj;
        }
        private EventTrigger _trigger;
        public EventTrigger et
        {
            get
            {
                return _trigger;
            }
        }
        /// <summary>
        /// One event ID slot per press kind, with -1 meaning unset; index picks the slot that Type
        /// and EventID refer to.
        /// </summary>
        int[] TargetMacroID = new int[3]{-1, -1, -1};

        /// <summary>
        /// Maps index 0, 1 and 2 to PointerDown, Drag and PointerUp; Drag stands for long press in
        /// SetEventTrigger. The getter returns PointerUp for any index other than 0 or 1, and the
        /// setter leaves index unchanged for other types.
        /// </summary>
        public EventTriggerType Type
        {
            get
            {
                if(index == 0)
                    return EventTriggerType.PointerDown;
                else if(index == 1)
                    return EventTriggerType.Drag;
                else
                    return EventTriggerType.PointerUp;
            }
            set
            {
                if(value == EventTriggerType.PointerDown)
                    index = 0;
                else if(value == EventTriggerType.Drag)
                    index = 1;
                else if(value == EventTriggerType.PointerUp)
                    index = 2;

            }
        }

        int index;

        /// <summary>
        /// Reads and writes the slot chosen by Type, so Type must be set first; for example, Type =
        /// Drag followed by EventID = 7 stores 7 in slot 1.
        /// </summary>
        public int EventID
        {
            get
            {
                return TargetMacroID[index];
            }

            set
            {
                TargetMacroID[index] = value;
            }
        }

        /// <summary>
        /// When true, CheckAndSendEntry flushes the buffer on every press, whichever button it
        /// comes from.
        /// </summary>
        public bool interruptible;
    }

    Dictionary<EventTrigger, BtnEventInfos> AllBtn = new Dictionary<EventTrigger,BtnEventInfos>();
    /// <summary>
    /// Holds the coroutine currently running for each button's long press, so that the release
    /// handler can stop it.
    /// </summary>
    Dictionary<BtnEventInfos, Coroutine> LongPress = new Dictionary<BtnEventInfos, Coroutine>();

    /// <summary>
    /// Seconds a pointer must stay down before long-press repeats begin.
    /// </summary>
    public readonly float PDtoLP = 1.0f;

    void Start () {
    }

    public void SetCurEditBtnEventTrigger(EventTrigger et)
    {
        // Discards any ID already entered: Confirm(true) returns false until SetEventID is called
        // again.
        _hasset = false;
        curEditBtnEventInfo = new BtnEventInfos(et);
    }

    public void SetType(EventTriggerType type)
    {
        if(curEditBtnEventInfo.et == null)
        {
            Debug.Log("错误，未设置正在编辑的按钮");
            return;
        }
        curEditBtnEventInfo.Type = type;
    }

    public void SetEventID(int id)
    {
        _hasset = true;
        curEditBtnEventInfo.EventID = id;
    }

    /// <summary>
    /// Returns false and keeps the edit state only when saving is asked for but no ID was set;
    /// otherwise it resets the edit state and returns true. A save replaces any earlier info for
    /// the same trigger in AllBtn, and SetEventTrigger appends new entries to the trigger.
    /// </summary>
    public bool Confirm(bool ifSave)
    {
        if(ifSave)
        {
            if(!_hasset)
                return false;
            EventTrigger keyForEvent = curEditBtnEventInfo.et;
            if(AllBtn.ContainsKey(keyForEvent))
                AllBtn[keyForEvent] = curEditBtnEventInfo;
            else
                AllBtn.Add(keyForEvent, curEditBtnEventInfo);
            SetEventTrigger();
            curEditBtnEventInfo = new BtnEventInfos(null);
        }
        else
            curEditBtnEventInfo = new BtnEventInfos(null);
        return true;
    }

    //异步测试函数，用于检查入口函数在输入组合时的表现
    private List<EntryInfo> EntryBuffer = new List<EntryInfo>();
    private List<EntryInfo> TestEntryBuffer = new List<EntryInfo>();

    private void SetEventTrigger()
    {
        // curEvent is captured locally because Confirm replaces curEditBtnEventInfo right after
        // this returns, and the closures must keep this info.
        BtnEventInfos curEvent = curEditBtnEventInfo;
        Control ctrl = GetComponent<Control>();
        EventTrigger trigger = curEvent.et;
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = curEvent.Type;
        if(entry.eventID == EventTriggerType.PointerDown)
        {
            entry.callback.AddListener(delegate(BaseEventData arg0) {
                if(ctrl.EditMode || ctrl.DeleteMode)
                    return;
                Debug.Log("=============按下===========\n");
                CheckAndSendEntry(curEvent);
            });
            trigger.triggers.Add(entry);
        }
        else if(entry.eventID == EventTriggerType.Drag)
        {
            entry.callback.AddListener(delegate(BaseEventData arg0) {
                if(ctrl.EditMode || ctrl.DeleteMode)
                    return;
                LongPress[curEvent] = StartCoroutine(BeginLongPressCheck(curEvent));
            });
            // The long-press entry is registered as PointerDown to start the timer, and a separate
            // PointerUp entry stops it.
            entry.eventID = EventTriggerType.PointerDown;
            trigger.triggers.Add(entry);
            EventTrigger.Entry release = new EventTrigger.Entry();
            release.eventID = EventTriggerType.PointerUp;
            release.callback.AddListener(delegate(BaseEventData arg0) {
                // The stored coroutine is replaced at each step of the long press, so the one
                // stopped here is the one currently running.
                if(LongPress.ContainsKey(curEvent))
                    StopCoroutine(LongPress[curEvent]);
            });
            trigger.triggers.Add(release);
        }
        else if(entry.eventID == EventTriggerType.PointerUp)
        {
            entry.callback.AddListener(delegate(BaseEventData arg0) {
                if(ctrl.EditMode || ctrl.DeleteMode)
                    return;
                Debug.Log("=============抬起===========\n");
                CheckAndSendEntry(curEvent);
            });
            trigger.triggers.Add(entry);
        }
    }

    IEnumerator BeginLongPressCheck(BtnEventInfos curEvent)
    {
        yield return new WaitForSeconds(PDtoLP);
        Debug.Log("=============长按===========\n");
        LongPress[curEvent] = StartCoroutine(SendLongPressEvent(curEvent));
    }

    /// <summary>
    /// Fires the event immediately and then every 2 seconds, each time starting a new copy of
    /// itself and recording it in LongPress; only the release handler stops the chain.
    /// </summary>
    IEnumerator SendLongPressEvent(BtnEventInfos curEvent)
    {
        CheckAndSendEntry(curEvent);
        Debug.Log("执行长按");
        Debug.Log("获取时间长度");
        float t = 2;
        yield return new WaitForSeconds(t);
        LongPress[curEvent] = StartCoroutine(SendLongPressEvent(curEvent));
    }

    /// <summary>
    /// Copies the whole buffer into the test history and clears it when the event is interruptible,
    /// when the buffer is empty, when the buffer starts with a different button, or on a repeated
    /// press-down. Otherwise it leaves the buffer as is. The current event is never added to the
    /// buffer here.
    /// </summary>
    private void CheckAndSendEntry(BtnEventInfos curEvent)
    {
        if(curEvent.interruptible)
        {
            Debug.Log("打断模式");
            AddToTestEntryList(true);
            EntryBuffer.Clear();
        }
        else if(EntryBuffer.Count == 0 || curEvent.et != EntryBuffer[0].ET)
        {
            Debug.Log("不同按键");
            AddToTestEntryList(true);
            EntryBuffer.Clear();
        }
        else if(curEvent.Type == EventTriggerType.PointerDown)
        {
            Debug.Log("再次按下");
            //本来重置应该是按下事件，但是单击和长按属于同一事件，想要重置按下事件，必须再长按一次
            //这种需求应该极为少见，于是就直接输出到历史记录了
            AddToTestEntryList(true);
            EntryBuffer.Clear();
        }
    }

    /// <summary>
    /// With an entry pending, it schedules EventEnd after a delay chosen by the entry's type: 3 s
    /// for down, 1 s for long press, 5 s otherwise. With an empty buffer, it schedules itself again
    /// with zero delay.
    /// </summary>
    private void EventStart()
    {
        if(EntryBuffer.Count != 0)
        {
            EntryInfo tempET = EntryBuffer[0];
            Debug.Log("此处根据ID计算时间");
            float Timer = 0;
            if(tempET.type == EventTriggerType.PointerDown)
                Timer = 3;
            else if(tempET.type == EventTriggerType.Drag)
                Timer = 1;
            else
                Timer = 5;
            Invoke("EventEnd", Timer);
        }
        else
            Invoke("EventStart", 0);
    }

    /// <summary>
    /// EntryInfo is a struct, so the copy marked Done must be written back into the list before it
    /// is logged and removed. The buffer must not be empty, which EventStart checks before
    /// scheduling this.
    /// </summary>
    private void EventEnd()
    {
        EntryInfo tempET = EntryBuffer[0];
        tempET.Done = true;
        EntryBuffer[0] = tempET;
        AddToTestEntryList(false);
        EntryBuffer.RemoveAt(0);
        Invoke("EventStart", 0);
    }

    /// <summary>
    /// true copies every buffered entry; false copies only the first one, which must exist.
    /// </summary>
    private void AddToTestEntryList(bool all)
    {
        if(all)
        {
            foreach(EntryInfo i in EntryBuffer)
            {
                TestEntryBuffer.Add(i);
            }
        }
        else
            TestEntryBuffer.Add(EntryBuffer[0]);
    }
    private struct EntryInfo
    {
        public EntryInfo(EventTrigger e, EventTriggerType t, int i)
        {
            ET = e;
            type = t;
            EventID = i;
            Done = false;
        }
        public EventTrigger ET;
        public EventTriggerType type;
        public int EventID;
        public bool Done;
    }
}
