/*
 * Extends Slider to report user changes through one callback with a phase code. 0 marks the first
 * change after idle, 1 later changes, and 2 the moment no touches remain, after which the state
 * returns to -1 (idle). setValueShow sets the value silently by raising justShow around the
 * assignment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MySlider : Slider
{
    public Action<float, int> mTouchEventBack;

    private int mEvent = -1;
    private float mValue;
    private bool justShow;

    void Start()
    {
        onValueChanged.AddListener(delegate(float value)
        {
            // Value changes made through setValueShow are not reported.
            if (justShow)
            {
                return;
            }

            mValue = value;
            if (mEvent == -1)
            {
                mEvent = 0;
            }
            else if (mEvent == 0)
            {
                mEvent = 1;
            }
            else if (mEvent == 2)
            {
                return;
            }

            if (mTouchEventBack != null)
            {
                mTouchEventBack(mValue, mEvent);
            }
        });
    }

    void Update()
    {
        // Release is detected by polling the touch count, not by slider pointer events. It sends
        // the last value with code 2, then goes back to idle.
        if (getTouchNum() == 0 && mEvent != -1)
        {
            mEvent = 2;
            if (mTouchEventBack != null)
            {
                mTouchEventBack(mValue, mEvent);
            }

            mEvent = -1;
        }
    }

    public void setValueShow(float setValue)
    {
        mValue = setValue;
        this.justShow = true;
        // Assigning value runs onValueChanged at once when the value differs, while justShow is
        // still true.
        value = setValue;
        this.justShow = false;
    }

    public void setTouchEventBack(Action<float, int> back)
    {
        mTouchEventBack = back;
    }

    List<Vector3> getTouchesPos()
    {
        List<Vector3> posList = new List<Vector3>();
        int iNum = getTouchNum();
        for (int i = 0; i < iNum; i++)
        {
            Vector3 pos = Input.touches[i].position;
            posList.Add(pos);
        }

        return posList;
    }

    int getTouchNum()
    {
        return Input.touches.Length;
    }

    bool isTouchBegan()
    {
        if (Input.touches.Length > 0)
        {
            if (Input.touches[0].phase == TouchPhase.Began)
            {
                return true;
            }
        }

        return false;
    }
}
