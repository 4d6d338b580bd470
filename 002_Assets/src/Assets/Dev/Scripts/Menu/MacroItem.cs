/*
 * Makes a list item that passes quick drags to its ScrollRect. If the touch is held for
 * pointLongTime seconds without moving sideways, the item instead follows the finger horizontally.
 * mPointerType holds the state. It is PointerDown while the hold timer runs, and BeginDrag once
 * the timer fires. A sideways move over 50 units cancels the timer, and the drag goes to the
 * scroll view. On release it becomes PointerUp. During an item drag, crossing mMinLeft or
 * mMaxRight calls mMaxMinSideBack each frame. moveToPosition starts a slide that Update animates
 * when neither touch state is active. The touch paths read Input.touches[0], so they need at least
 * one active touch.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class MacroItem : MonoBehaviour
{
    /// <summary>
    /// Hold time in seconds before the item starts following the finger.
    /// </summary>
    private float pointLongTime = 1.0f;
    public EventTriggerType mPointerType = EventTriggerType.Cancel;
    public Action<int> mPointerDown;
    public Action<int> mPointerLong;
    public Action<int> mPointerUp;
    public ScrollRect mScrollView;
    public int mValue;
    public int mCount;
    public string name = string.Empty;
    public int mType = -1;
    public int mScale = 100;
    public int mChildIndex;

    private float mDistPosX = 0.0f;
    private float mMaxRight = 510.0f;
    private float mMinLeft = -530.0f;
    private float gSideMoveSpeed = 3;
    private Vector3 mPrevPos = new Vector3();

    /// <summary>
    /// bMoving says a moveToPosition slide is running. bBigger says it heads toward larger x.
    /// </summary>
    bool bMoving, bBigger; //是否正在移动中
    float mSpeed = 300;

    private EventTrigger mTrigger;
    public Action<int, float> mMaxMinSideBack;
    private bool enableMove = true;
    void Start()
    {
        // Reuses an existing EventTrigger or adds one. Start appends its entries to that trigger's
        // list.
        mTrigger = GetComponent<EventTrigger>();
        if (mTrigger == null)
        {
            mTrigger = gameObject.AddComponent<EventTrigger>();
        }

        addEvent(EventTriggerType.PointerDown, OnPointerDownDelegate);
        addEvent(EventTriggerType.PointerUp, OnPointerUpDelegate);
        addEvent(EventTriggerType.Drag, OnDrag);
        addEvent(EventTriggerType.InitializePotentialDrag, OnInitializePotentialDrag);
        addEvent(EventTriggerType.BeginDrag, OnBeginDrag);
        addEvent(EventTriggerType.EndDrag, OnEndDrag);
    }

    //这个方法用于监听鼠标按下、抬起、移动
    void addEvent(EventTriggerType type, Action<PointerEventData> callback)
    {
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = type;
        // EventTrigger passes BaseEventData, which is cast to PointerEventData for the handlers.
        entry.callback.AddListener((data) =>
            {
                if (callback != null)
                {
                    callback.Invoke((PointerEventData) data);
                }
            }
        );
        mTrigger.triggers.Add(entry);
    }

    public void OnDrag(PointerEventData eventData)
    {
        // enableMove is false from pointer down until the finger moves over 50 units or is lifted.
        // During that time, drags are not forwarded to the scroll view.
        if (enableMove)
        {
            mScrollView.OnDrag(eventData);
        }
    }

    public void OnInitializePotentialDrag(PointerEventData eventData)
    {
        if (enableMove)
        {
            mScrollView.OnInitializePotentialDrag(eventData);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        mScrollView.OnBeginDrag(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (enableMove)
        {
            mScrollView.OnEndDrag(eventData);
        }
    }

    public void OnPointerDownDelegate(BaseEventData eventData)
    {
        Debug.Log("MacroItem:OnPointerDownDelegate called.");
        mPointerType = EventTriggerType.PointerDown;
        enableMove = false;
        Vector3 pos = Input.touches[0].position;
        Vector3 posInScreen = Camera.main.ScreenToWorldPoint(pos);
        mPrevPos.x = posInScreen.x;
        mPrevPos.y = posInScreen.y;
        // Invoke by name calls OnPointerLongDelegate after pointLongTime, unless CancelInvoke runs
        // first in Update or OnPointerUpDelegate.
        Invoke("OnPointerLongDelegate", pointLongTime);

        if (mPointerDown != null)
        {
            mPointerDown(0);
        }
    }

    public void OnPointerLongDelegate()
    {
        Debug.Log("OnPointerLongDelegate called.");

        mPointerType = EventTriggerType.BeginDrag;
        if (mPointerLong != null)
        {
            mPointerLong(0);
        }
    }

    //扩展按下抬起事件
    public void OnPointerUpDelegate(BaseEventData data)
    {
        Debug.Log("OnPointerUpDelegate called.");
        mPointerType = EventTriggerType.PointerUp;
        // Cancels any pending hold timer, so a short tap never enters item dragging.
        CancelInvoke();
        enableMove = true;
        if (mPointerUp != null)
        {
            mPointerUp(0);
        }
    }

    public void moveToPosition(float posX, float speed = 300.0f)
    {
        mSpeed = speed;
        Vector3 pos = GetComponent<RectTransform>().anchoredPosition3D;
        bMoving = false;
        // If the item is already at posX, bMoving stays false and nothing animates.
        if (pos.x != posX)
        {
            mDistPosX = posX;
            bMoving = true;
            bBigger = posX > pos.x;
        }
    }

    private void Update()
    {
        if (mPointerType == EventTriggerType.PointerDown)
        {
            Vector3 pos = Input.touches[0].position;
            Vector3 posInScreen = Camera.main.ScreenToWorldPoint(pos);
            // A sideways move over 50 world units before the timer fires counts as a scroll:
            // dragging goes back to the scroll view and the hold is cancelled.
            if (Math.Abs(mPrevPos.x - posInScreen.x) > 50)
            {
                enableMove = true;
                CancelInvoke();
            }
        }
        else if (mPointerType == EventTriggerType.BeginDrag)
        {
            Vector3 pos = Input.touches[0].position;
            Vector3 posInScreen = Camera.main.ScreenToWorldPoint(pos);
            Vector3 pos2 = GetComponent<RectTransform>().anchoredPosition3D;
            // Adds the touch's x change since the last frame to the item. A touch moving from 100
            // to 130 shifts the item by 30.
            float posX = posInScreen.x - mPrevPos.x;
            pos2.x += posX;
            pos2.z = 1;
            GetComponent<RectTransform>().anchoredPosition3D = pos2;

            if (mMaxMinSideBack != null)
            {
                float cSpeed = gSideMoveSpeed;
                // The edge checks use the touch's world x. The callback receives direction -1 or 1
                // and gSideMoveSpeed on every frame the touch stays past an edge.
                if (posInScreen.x < mMinLeft)
                {
                    mMaxMinSideBack(-1, cSpeed);
                }

                if (posInScreen.x > mMaxRight)
                {
                    mMaxMinSideBack(1, cSpeed);
                }
            }

            // Storing this frame's point makes the next frame's shift incremental.
            mPrevPos = posInScreen;
        }
        else if (bMoving)
        {
            float deltaTime = Time.deltaTime;
            float delta = deltaTime * mSpeed;

            Vector3 pos = GetComponent<RectTransform>().anchoredPosition3D;
            float posX = pos.x + delta * (bBigger ? 1 : -1);
            // Snaps to the target when the step crosses it or would move away from it. From x 0
            // toward 10, a 15-unit step gives 15, and (0 - 10) * (15 - 10) = -50 < 0, so x becomes
            // 10.
            if ((pos.x - mDistPosX) * (posX - mDistPosX) < 0 || Math.Abs(posX - mDistPosX) > Math.Abs(pos.x - mDistPosX))
            {
                bMoving = false;
                pos.x = mDistPosX;
            }
            else
            {
                pos.x = posX;
            }

            GetComponent<RectTransform>().anchoredPosition3D = pos;
        }
    }
}
