/*
 * Links a MySlider to the horizontal position of mParentNode, content wider than this view.
 * Dragging the slider moves the content, and any content movement updates the slider and fades it
 * in. The slider fades out once mSliderTime, reset to two seconds by each movement, runs out.
 * initMoveSlider runs through Invoke 0.1 s after Start, and the callback it installs is what moves
 * the content.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

//这个类用来管理下面的黑线的
public class MyScrollViewSlider : MonoBehaviour
{
    public MySlider mMoveSlider;
    public GameObject mParentNode;
    private float mProjectListPosX;
    private float mSliderTime;
    private bool mMoveSliderIsToShow;

    // Start is called before the first frame update
    void Start()
    {
        Invoke("initMoveSlider", 0.1f);
    }

    void setSliderAlpha(Slider slider, float alpha)
    {
        Color color = slider.transform.Find("Background").GetComponent<Image>().color;
        // The track's alpha is capped at 0.5, while the fill and handle can reach full opacity.
        color.a = Mathf.Min(0.5f, alpha);
        slider.transform.Find("Background").GetComponent<Image>().color = color;

        color = slider.transform.Find("Fill Area/Fill").GetComponent<Image>().color;
        color.a = alpha;
        slider.transform.Find("Fill Area/Fill").GetComponent<Image>().color = color;
        color = slider.transform.Find("Handle Slide Area/Handle").GetComponent<Image>().color;
        color.a = alpha;
        slider.transform.Find("Handle Slide Area/Handle").GetComponent<Image>().color = color;
    }

    float getSliderAlpha(Slider slider)
    {
        // The fill's alpha serves as the current fade level.
        return slider.transform.Find("Fill Area/Fill").GetComponent<Image>().color.a;
    }

    public void initMoveSlider()
    {
        Vector2 size = GetComponent<RectTransform>().sizeDelta;
        Vector2 sliderSize = new Vector2();
        sliderSize.x = size.x * 0.78f;
        sliderSize.y = 40;
        mMoveSlider.GetComponent<RectTransform>().sizeDelta = sliderSize;
        Vector2 propChildSize = mParentNode.GetComponent<RectTransform>().sizeDelta;
        mMoveSlider.minValue = 0;
        // The range equals the hidden width. Content 1500 wide in a 1000-wide view gives 0 to 500,
        // and Max keeps the range at 0 when the content fits.
        mMoveSlider.maxValue = Mathf.Max(0, propChildSize.x - size.x);
        mMoveSlider.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 30);

        mMoveSlider.setTouchEventBack((arg1, arg2) =>
        {
            Vector3 pos = mParentNode.GetComponent<RectTransform>().anchoredPosition3D;
            // Slider value v puts the content at x = -v, so value 0 shows the left edge.
            pos.x = -arg1;
            mParentNode.GetComponent<RectTransform>().anchoredPosition3D = pos;
            // Code 2 is MySlider's release event, which restarts the two-second display.
            if (arg2 == 2)
            {
                mSliderTime = 2;
            }
        });
    }

    // Update is called once per frame
    void Update()
    {
        if (mMoveSlider == null || mParentNode == null)
        {
            return;
        }

        mSliderTime -= Time.deltaTime;
        if (mSliderTime <= 0)
        {
            mMoveSliderIsToShow = false;
        }

        Vector3 pos = mParentNode.GetComponent<RectTransform>().anchoredPosition3D;
        // setValueShow updates the slider without firing its callback, so this does not feed back
        // into the content position.
        mMoveSlider.setValueShow(-pos.x);
        // Any change in content x since the last frame shows the slider and restarts the
        // two-second timer.
        if (mProjectListPosX != pos.x)
        {
            mMoveSliderIsToShow = true;
            mProjectListPosX = pos.x;
            mSliderTime = 2;
        }

        float alpha = getSliderAlpha(mMoveSlider);
        if (mMoveSliderIsToShow)
        {
            // Alpha changes per frame, not per second: fading in from 0 takes about 50 frames, and
            // fading out from 1 about 100.
            alpha += 0.02f;
        }
        else
        {
            alpha -= 0.01f;
        }

        alpha = Mathf.Max(0, alpha);
        alpha = Mathf.Min(1, alpha);
        setSliderAlpha(mMoveSlider, alpha);
    }
}
