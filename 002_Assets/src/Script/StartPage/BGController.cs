/*
 * Moves this UI element against the device's tilt. It averages the last ten accelerometer readings
 * per axis to smooth jitter and clamps the offset to 50 units each way.
 */
using UnityEngine;
using System.Collections.Generic;

public class BGController : MonoBehaviour
{
    private RectTransform mTransform;
    public float speed = 80;
    List<float> xArr = new List<float>();
    List<float> yArr = new List<float>();
    int arrNum = 10;
    // Use this for initialization
    void Start()
    {
        mTransform = GetComponent<RectTransform>();
        // Ten starting zeros fix the window length, so the offset eases in from zero rather than
        // jumping.
        for (var i = 0; i < arrNum; i++)
        {
            xArr.Add(0);
            yArr.Add(0);
        }
    }

    // Update is called once per frame
    void Update()
    {
        var tempAcc = Input.acceleration;
        var tempPos = mTransform.anchoredPosition;

        //填充数据
        xArr.Add(tempAcc.x);
        xArr.RemoveAt(0);
        yArr.Add(tempAcc.y);
        yArr.RemoveAt(0);

        // An average x of 0.5 at speed 80 gives -40, while 0.8 gives -64, which setMaxMin then
        // clamps to -50.
        tempPos.x = -getArrMiddleValue(xArr) * speed;
        tempPos.y = -getArrMiddleValue(yArr) * speed;

        tempPos.x = setMaxMin(tempPos.x, 50);
        tempPos.y = setMaxMin(tempPos.y, 50);
        mTransform.anchoredPosition = tempPos;

    }
    /// <summary>
    /// 计算中间值
    /// </summary>
    /// <returns></returns>
    float getArrMiddleValue(List<float> arr)
    {
        float sum = 0;
        for (var j = 0; j < arr.Count; j++)
        {
            sum += arr[j];
        }
        // Returns the arithmetic mean of the window; the list is never empty here because Start
        // fills it first.
        sum = sum / arr.Count;
        return sum;
    }
    /// <summary>
    /// 设置最大最小值
    /// </summary>
    /// <returns></returns>
    float setMaxMin(float value, float limit)
    {
        value = Mathf.Max(-limit, value);
        value = Mathf.Min(limit, value);
        return value;
    }
}
