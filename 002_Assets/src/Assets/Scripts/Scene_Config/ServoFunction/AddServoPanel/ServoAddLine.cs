/*
 * Builds one row of the picker grid for a line number. It spaces ServoAddItem cells by the gap
 * between the template cells "1" and "2", then destroys those templates. Cells are appended or
 * removed at the end as the index count changes, and getAllAddServoIDs gathers the IDs of cells in
 * the BeSelected state.
 */
using System.Collections.Generic;

using BLE.Receiver;
using BLE.Manager;

using Project;

using UnityEngine;
using UnityEngine.UI;
using System;

public class ServoAddLine : MonoBehaviour
{
    public UnityEngine.Object mPrefab;

    /// <summary>
    /// Static and overwritten by each initServoLine, so ServoAddList's width maths uses the spacing
    /// measured by the last row built.
    /// </summary>
    public static float mColW = 80;

    float mFirstPosX;

    // Use this for initialization
    void Start()
    {
    }

    public void initServoLine(int line)
    {
        transform.name = "ServoLine" + line;
        //init name
        transform.Find("Text").GetComponent<Text>().text = line.ToString();
        transform.Find("Text").GetComponent<Text>().color = ProjectInfo.gLineColors[line - 1];

        ProjectInfo curPi = BLEHandler.getCurProjectInfo();

        mFirstPosX = transform.Find("1").GetComponent<RectTransform>().anchoredPosition.x;
        mColW = transform.Find("2").GetComponent<RectTransform>().anchoredPosition.x - mFirstPosX;

        // Removes template cells named "1", "2", ... until a name is missing; the spacing must be
        // measured before this loop.
        for (int i = 0; ; i++)
        {
            Transform t = transform.Find((i + 1).ToString());
            if (t == null)
            {
                break;
            }
            Destroy(t.gameObject);
        }

        for (int i = 0; i < curPi.indexMax; i++)
        {
            addItem(line, i + 1);
        }
    }

    public float getItemW()
    {
        return mColW;
    }

    public void addItem(int line, int index)
    {
        GameObject getObj = Instantiate(mPrefab) as GameObject;

        //设置PosX
        Vector2 v = getObj.GetComponent<RectTransform>().anchoredPosition;
        // E.g. with first X 40 and column width 80, index 3 lands at 40 + 2 * 80 = 200.
        v.x = mFirstPosX + (index - 1) * mColW;
        v.y = 0f;

        getObj.GetComponent<ServoAddItem>().initServo(line, index);

        getObj.transform.SetParent(transform);
        getObj.transform.localPosition = v;
        getObj.transform.localScale = new Vector3(1f, 1f, 1f);
    }

    public void reduceItem()
    {
        // Takes the last child as the highest-index cell, which holds because addItem appends each
        // new cell at the end.
        GameObject reduceObj = transform.GetChild(transform.childCount - 1).gameObject;
        Destroy(reduceObj);
    }

    public List<int> getAllAddServoIDs()
    {
        ServoAddItem[] items = GetComponentsInChildren<ServoAddItem>();
        List<int> addIDs = new List<int>();
        for (int i = 0; i < items.Length; i++)
        {
            if (items[i].mServoState == ServoAddItem.ServoState.ServoStateBeSelected)
            {
                addIDs.Add(items[i].getServoID());
            }
        }
        return addIDs;
    }
}
