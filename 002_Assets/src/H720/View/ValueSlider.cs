/*
 * Ties an InputField to an optional Slider showing the same value, and reports changes to the
 * callback from setValueBack as (value, fromSlider). Slider drags are reported at most once per
 * 100 ms. A change inside that window sets bSetvalue, and Update later sends the latest mValue.
 * Typed values are parsed, clamped to the slider range and passed to setValue. bSetting marks
 * changes made from code, so the slider listener does not report them and setValue does not
 * re-enter from its own callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class ValueSlider : MonoBehaviour 
{
    InputField mInput;
    Slider mSlider;
    private System.Action<float, bool> mValueBack;
    public bool bSetting = false;
    float mValue;
    long mMs;
    bool bSetvalue;
    float mMax;
    float mMin;

    void Awake()
    {
        // The field may be on this object or a child. Awake uses it without a check, so one must
        // exist.
        mInput = GetComponent<InputField>();
        if(mInput == null)
        {
            mInput = GetComponentInChildren<InputField>();
        }
        mSlider = GetComponentInChildren<Slider>();

        mInput.onEndEdit.AddListener(value =>
        {
            // An empty entry is shown and treated as 0.
            if(value.Length == 0)
            {
                value = "0";
                mInput.text = value;
            }
            float val = mValue;
            // Text that cannot be parsed keeps the previous mValue.
            if (!float.TryParse(value, out val)) val = mValue;
            if (mSlider != null)
            {
                // Example: with a range of 0 to 180, typing 250 gives 180.
                val = Mathf.Min(mSlider.maxValue, val);
                val = Mathf.Max(mSlider.minValue, val);
            }
            setValue(val);
        });

        if (mSlider != null)
        {
            mSlider.onValueChanged.AddListener(value =>
            {
                // mValue follows the slider even during changes made from code, so a deferred
                // report sends the latest value.
                mValue = value;
                if (!bSetting)
                {
                    mInput.text = ((int)value).ToString();

                    // 速度限制10/s
                    long ms = System.DateTime.Now.Ticks / 10000;
                    if (ms - mMs > 100)
                    {
                        mMs = ms;
                        bSetvalue = false;
                        if (mValueBack != null)
                        {
                            mValueBack(value, true);
                        }
                    }
                    else
                    {
                        // The report is deferred, and Update sends it once 100 ms have passed
                        // since the last one.
                        bSetvalue = true;
                    }
                }
            });
        }
    }

    void Update()
    {
        if(bSetvalue)
        {
            long ms = System.DateTime.Now.Ticks / 10000;
            if (ms - mMs > 100)
            {
                mMs = ms;
                if (mValueBack != null)
                {
                    mValueBack(mValue, true);
                }
                bSetvalue = false;
            }
        }
    }

    public void setValue(float value)
    {
        if(bSetting)
        {
            return;
        }
        mValue = value;
        setValueShow(value);

        // bSetting is raised during the callback, so a setValue call made from inside it returns
        // at once.
        bSetting = true;
        if(mValueBack != null)
        {
            mValueBack(value, false);
        }
        bSetting = false;
    }
    public void showValueOfMultiselect()
    {
        bSetting = true;
        // "-" stands for values that differ across a multi-selection. The slider moves to 0
        // without being reported.
        mInput.text = "-";
        if (mSlider != null)
        {
            mSlider.value = 0;
        }
        bSetting = false;
    }
    public void setValueShow(float value)
    {
        bSetting = true;
        mInput.text = ((int)value).ToString();
        if(mSlider != null)
        {
            mSlider.value = value;
        }
        bSetting = false;
    }
    public float getValue()
    {
        if (mSlider != null)
        {
            return mSlider.value;
        }
        // With no slider, the value is read back from the input text.
        return float.Parse(mInput.text);
    }
    public void setMinMax(float min, float max)
    {
        mMax = max;
        mMin = min;
        if (mSlider != null)
        {
            // Changing the bounds may clamp the slider value. bSetting keeps that from being
            // reported.
            bSetting = true;
            mSlider.minValue = min;
            mSlider.maxValue = max;
            bSetting = false;
        }
    }
    public float getMin()
    {
        if(mSlider != null)
        {
            return mSlider.minValue;
        }
        return mMin;
    }
    public float getMax()
    {
        if(mSlider != null)
        {
            return mSlider.maxValue;
        }
        return mMax;
    }

    public void setValueBack(System.Action<float, bool> back)
    {
        mValueBack = back;
    }
    public void setInputEnable(bool enable)
    {
        // Disabling stops editing in the field and hides the slider.
        mInput.enabled = enable;
        if (mSlider != null)
        {
            mSlider.gameObject.SetActive(enable);
        }
    }
} 
