/*
 * Bridges one or more ControlButton components to item-level callbacks that carry a button index,
 * and manages an optional "Select" child used as a highlight. Awake wires the buttons as soon as
 * the object exists, so owners can assign mPointerDown, mPointerLong and mPointerUp afterwards;
 * the lambdas read those fields at call time.
 */
using System;
using UnityEngine;

public class ControlItem : MonoBehaviour
{
    public bool mIsMove;
    Transform mSelect;

    public Action<int> mPointerDown;
    public Action<int> mPointerLong;
    public Action<int> mPointerUp;

    public bool bSelected = false;

    public Rocker.RockerInfo.RockerItem mRi;

    void Awake()
    {
        mSelect = transform.Find("Select");
        init();
    }

    void init()
    {
        Debug.Log("ControlItem:init");
        ControlButton cb = gameObject.GetComponent<ControlButton>();
        // A button on this object gets index 0; otherwise each child button gets its position in
        // GetComponentsInChildren order.
        if (cb!=null)
        {
            initButton(cb,0);
        }
        else
        {
            ControlButton[] cbs = gameObject.GetComponentsInChildren<ControlButton>();
            for (int i = 0; i < cbs.Length; i++)
            {
                initButton(cbs[i], i);
            }
        }
    }

    void initButton(ControlButton btnCtrl, int index)
    {

        btnCtrl.mCtrBtnPointerDown = (p) =>
        {
            Debug.Log("ControlItem:  mCtrBtnPointerDown 返回: mPointerDown="+(mPointerDown!=null));
            if(mIsMove && mSelect!=null)
            {
                mSelect.gameObject.SetActive(true);
            }

            if (mPointerDown!=null)
            {
                mPointerDown(index);
            }
        };

        btnCtrl.mCtrBtnPointerLong = (p) =>
        {
            if (mPointerLong!=null)
            {
                mPointerLong(index);
            }
        };

        btnCtrl.mCtrBtnPointerUp = (p) =>
        {
            // The highlight is hidden before mPointerUp runs, so a handler calling selectItem can
            // turn it back on for a selected item.
            if (mIsMove && mSelect != null)
            {
                mSelect.gameObject.SetActive(false);
            }

            if (mPointerUp!=null)
            {
                mPointerUp(index);
            }
        };
    }
    public void selectItem()
    {
        // Each call flips the selection and shows the highlight to match.
        bSelected = !bSelected;
        if (mSelect!=null)
        {
            mSelect.gameObject.SetActive(bSelected);
        }
    }
    // Update is called once per frame
    void Update()
    { }
}
