/*
 * Logs when exactly one touch lands inside this object, using its own hit test instead of UI
 * events. Start caches the scale and size of the object named "Canvas", this object's size scaled
 * by the canvas, and the ratio of canvas width to screen width. Each frame, isClickMe uses these
 * values to place the touch and the object in the same space, measured from the canvas centre.
 */
using System.Collections.Generic;
using UnityEngine;

public class MyButton : MonoBehaviour
{
    private Camera mCamera;
    private GameObject mCanvas;
    private Vector3 mCanvasScale;
    private Vector2 cSize;
    private Vector2 mySize;
    private Vector2 myPos;

    private float scale = 1;

    void Start()
    {
        mCanvas = GameObject.Find("Canvas");
        mCanvasScale = mCanvas.GetComponent<RectTransform>().localScale;
        cSize = mCanvas.GetComponent<RectTransform>().sizeDelta;
        mySize = transform.GetComponent<RectTransform>().sizeDelta;
        mySize.x = mySize.x * mCanvasScale.x;
        mySize.y = mySize.y * mCanvasScale.y;
        // Converts screen pixels to canvas units. A 1920-wide canvas on a 960-pixel screen gives
        // 2.
        scale = cSize.x / Screen.width;
    }

    // Update is called once per frame
    void Update()
    {
        List<Vector3> touchPos = getTouchesPos();
        if (touchPos.Count == 1 && isClickMe(touchPos[0]))
        {
            Debug.Log("点中");
        }
    }

    bool isClickMe(Vector3 tp)
    {
        myPos = transform.position;
        myPos.x = myPos.x / mCanvasScale.x;
        myPos.y = myPos.y / mCanvasScale.y;
        Debug.Log("myPos:" + myPos);
        // The rectangle is centred on the object's position divided by the canvas scale.
        Rect rect = new Rect(new Vector2(myPos.x - mySize.x / 2, myPos.y - mySize.y / 2), mySize);

        tp = scale * tp;

        // Subtracting half the canvas size measures the touch from the canvas centre. With a scale
        // of 2, touch x 480 becomes 960, and on a 1920-wide canvas that gives 0.
        Vector3 scaledPos = new Vector3(tp.x - cSize.x / 2, tp.y - cSize.y / 2);
        if (rect.Contains(scaledPos))
        {
            return true;
        }

        return false;
    }

    int getTouchNum()
    {
        return Input.touches.Length;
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

    public void BtnOnClick()
    {
        Debug.Log("On Click!");
    }
}
