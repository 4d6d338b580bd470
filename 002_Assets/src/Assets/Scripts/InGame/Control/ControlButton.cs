/*
 * Turns pointer events on its object into three callbacks, down, long press and up, each called
 * with 0. Start attaches PointerDown and PointerUp entries to an EventTrigger, adding one if none
 * exists. Pointer-down schedules the long-press check after pointLongTime and pointer-up cancels
 * it, so the long callback fires only if the press lasts at least that long.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ControlButton : MonoBehaviour
{
    public Action<int> mCtrBtnPointerDown;
    public Action<int> mCtrBtnPointerLong;
    public Action<int> mCtrBtnPointerUp;

    /// <summary>
    /// E.g. with 0.1, a release within 100 ms cancels the long-press callback.
    /// </summary>
    float pointLongTime = 0.1f; //长按判断时间
    EventTriggerType mPointerType = EventTriggerType.Cancel;

    // Use this for initialization
    void Start()
    {
        EventTrigger trigger = GetComponent<EventTrigger>();
        if (trigger == null)
        {
            trigger = gameObject.AddComponent<EventTrigger>();
        }

        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerDown;
        entry.callback.AddListener(data => { OnPointerDownDelegate((PointerEventData)data); });
        trigger.triggers.Add(entry);
        
        EventTrigger.Entry exit = new EventTrigger.Entry();
        exit.eventID = EventTriggerType.PointerUp;
        exit.callback.AddListener(data => { OnPointerUpDelegate((PointerEventData)data); });
        trigger.triggers.Add(exit);
    }

    public void OnPointerDownDelegate(PointerEventData data)
    {
        Debug.Log("ControlButton:OnPointerDownDelegate called.  mCtrBtnPointerDown == "+(mCtrBtnPointerDown!=null)+",  "+System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"));
        mPointerType = EventTriggerType.PointerDown;
        // Scheduled before the down callback runs, so the long-press timer counts from the press
        // itself.
        Invoke("OnPointerLongDelegate", pointLongTime);
        if (mCtrBtnPointerDown!=null)
        {
            Debug.Log("按下开始返回 "+System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"));
            mCtrBtnPointerDown(0);
            Debug.Log("按下返回结束 "+System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"));
        }
    }

    public void OnPointerLongDelegate()
    {
        // Cancels any other scheduled copy, e.g. from a second press, so the long callback fires
        // once.
        CancelInvoke("OnPointerLongDelegate");
        Debug.Log("OnPointerLongDelegate called.");
        if (mCtrBtnPointerLong!=null)
        {
            Debug.Log("长按开始返回 "+System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"));
            mCtrBtnPointerLong(0);
            Debug.Log("长按开始返回 "+System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"));
        }
    }

    public void OnPointerUpDelegate(PointerEventData data)
    {
        CancelInvoke("OnPointerLongDelegate");
        Debug.Log("OnPointerUpDelegate called.");
        mPointerType = EventTriggerType.PointerUp;
        // Also cancels any other Invoke scheduled on this component.
        CancelInvoke();
        if (mCtrBtnPointerUp!=null)
        {
            mCtrBtnPointerUp(0);
        }
    }

    // Update is called once per frame
    void Update()
    {
    }
    
}
