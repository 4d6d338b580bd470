/*
 * Runs the add-servo dialog. It builds one ServoAddLine per line of the current project and lets
 * the user change the line count (1 to 10) and the cells per line (at least 1), writing both
 * counts straight into the shared ProjectInfo. After index changes and the initial build it
 * resizes the board and scroll view to fit more than 10 columns. Confirming hides the panel, asks
 * ProjectInfo to refit its servos to the new grid, and passes the IDs it returns plus the newly
 * picked IDs to the callback set with setAddBAck. Cancelling only hides the panel.
 */
using System.Collections.Generic;

using BLE.Manager;

using BLE.Receiver;

using Project;

using UnityEngine;

using UnityEngine.UI;

using System;

public class ServoAddList : MonoBehaviour
{
    public UnityEngine.Object mPrefab;

    public GameObject mContent;

    public Button mBtnLineAdd;

    public Button mBtnLineReduce;

    public Button mBtnNumAdd;

    public Button mBtnNumReduce;

    public Button mBtnAdd;

    public Button mBtnCancle;

    /// <summary>
    /// Taken when the component is created; every handler edits this same object, so count changes
    /// stay in it even when the dialog is cancelled.
    /// </summary>
    ProjectInfo mPi = BLEHandler.getCurProjectInfo();

    Vector2 mBoardSize = new Vector2(920f, 515f);

    Vector2 mScrollSize = new Vector2(890, 428);

    float mItemH = 80;

    Action<List<int>, List<int>> mAddBack;

    // Use this for initialization
    void Start()
    {
        initLines();

        transform.Find("Board/Line/Text").GetComponent<Text>().text = mPi.lineMax.ToString();
        transform.Find("Board/Index/Text").GetComponent<Text>().text = mPi.indexMax.ToString();

        mBtnLineAdd.onClick.AddListener(() =>
        {
            if (mPi.lineMax == 10)
            {
                return;
            }
            mPi.lineMax++;
            mPi.lineMax = Mathf.Min(mPi.lineMax, 10);

            addLine(mPi.lineMax);
            transform.Find("Board/Line/Text").GetComponent<Text>().text = mPi.lineMax.ToString();
        });
        mBtnLineReduce.onClick.AddListener(() =>
        {
            // From 1, lineMax drops to 0 and is clamped back to 1, so reduceLine(2) finds no row
            // and nothing is removed.
            mPi.lineMax--;
            mPi.lineMax = Mathf.Max(mPi.lineMax, 1);
            reduceLine(mPi.lineMax + 1);
            transform.Find("Board/Line/Text").GetComponent<Text>().text = mPi.lineMax.ToString();
        });

        mBtnNumAdd.onClick.AddListener(() =>
        {
            addNum();
            transform.Find("Board/Index/Text").GetComponent<Text>().text = mPi.indexMax.ToString();
        });
        mBtnNumReduce.onClick.AddListener(() =>
        {
            reduceNum();
            transform.Find("Board/Index/Text").GetComponent<Text>().text = mPi.indexMax.ToString();
            resetScrollViewRect();
        });

        mBtnAdd.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
            // Runs before getAddServoIDs is called; the first list handed to the callback is what
            // this call returns.
            List<int> subIDs = mPi.updateServosOfLineAndIndex();
            if (mAddBack!=null)
            {
                mAddBack(subIDs , getAddServoIDs());
            }
        });
        mBtnCancle.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
        });
    }

    public void initLines()
    {
        // Destroy is deferred to the end of the frame, so childCount stays fixed while this loop
        // runs.
        for (int i = 0; i < mContent.transform.childCount; i++)
        {
            Destroy(mContent.transform.GetChild(i).gameObject);
        }
        for (int i = 0; i < mPi.lineMax; i++)
        {
            addLine(i + 1);
        }
        resetScrollViewRect();
    }

	public void setAddBAck (Action<List<int>, List<int>> back)
    {
        mAddBack = back;
    }

    void addLine(int line)
    {
        GameObject getObj = Instantiate(mPrefab) as GameObject;
        getObj.GetComponent<ServoAddLine>().initServoLine(line);
        getObj.transform.SetParent(mContent.transform);
        getObj.transform.localScale = new Vector3(1f, 1f, 1f);

        transform.Find("Board/Line/Text").GetComponent<Text>().text = mPi.lineMax.ToString();
    }

    void reduceLine(int line)
    {
        Transform removeObj = mContent.transform.Find("ServoLine" + line);
        if (removeObj != null)
        {
            Destroy(removeObj.gameObject);
        }
    }

    void addNum()
    {
        mPi.indexMax++;
        for (int i = 0; i < mContent.transform.childCount; i++)
        {
            ServoAddLine item = mContent.transform.GetChild(i).GetComponent<ServoAddLine>();
            // Child order stands in for the line number, so the new cell on the i-th row gets line
            // i + 1.
            item.addItem(i + 1, mPi.indexMax);
        }

        resetScrollViewRect();
    }

    void reduceNum()
    {
        // Rows keep at least one cell, and removal always takes each row's last cell.
        if (mPi.indexMax == 1)
        {
            return;
        }
        mPi.indexMax--;
        mPi.indexMax = Mathf.Max(mPi.indexMax, 1);
        for (int i = 0; i < mContent.transform.childCount; i++)
        {
            ServoAddLine item = mContent.transform.GetChild(i).GetComponent<ServoAddLine>();
            item.reduceItem();
        }
        resetScrollViewRect();
    }


    void resetScrollViewRect()
    {
        Vector2 v = new Vector2();
        // Only columns past the tenth add width: e.g. indexMax 12 with mColW 80 adds 160, making
        // the board 1080 wide and the scroll view 1050.
        float adddelta = Mathf.Max(0 , (mPi.indexMax - 10) * ServoAddLine.mColW);
        v.x = mBoardSize.x + adddelta;
        v.y = mBoardSize.y;
        transform.Find("Board").GetComponent<RectTransform>().sizeDelta = v;

        v.x = mScrollSize.x + adddelta;
        v.y = mScrollSize.y;
        transform.Find("Scroll View").GetComponent<RectTransform>().sizeDelta = v;
    }

    public List<int> getAddServoIDs()
    {
        List<int> addServos = new List<int>();
        for (int i = 0; i < mContent.transform.childCount; i++)
        {
            ServoAddLine item = mContent.transform.GetChild(i).GetComponent<ServoAddLine>();
            addServos.AddRange(item.getAllAddServoIDs());
        }
        return addServos;
    }
}
