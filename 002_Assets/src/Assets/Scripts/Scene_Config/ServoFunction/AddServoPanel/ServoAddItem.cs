/*
 * Drives one cell of the servo-picker grid. The cell's servo ID is line * 16 + index, and its look
 * and clickability follow one of three states. initServo must run first: it colours the cell by
 * line, and a servo the current project already lists is locked in HaveSelected with its button
 * disabled and no click handler. Other cells start unselected, and each click toggles them between
 * NotSelect and BeSelected. The owning row later reads getServoID and mServoState to collect the
 * picks.
 */
using BLE.Receiver;

using Project;

using UnityEngine;

using UnityEngine.UI;



public class ServoAddItem : MonoBehaviour
{
    /// <summary>
    /// Read by ServoAddLine.getAllAddServoIDs, where only BeSelected counts as a new pick;
    /// HaveSelected marks servos the project already has.
    /// </summary>
    public ServoState mServoState;

    private int mServoID;

    public enum ServoState
    {
        ServoStateNotSelect = 0,
        ServoStateHaveSelected = 1,
        ServoStateBeSelected = 2,
    }

    // Use this for initialization
    void Start()
    {
    }

    public void initServo(int line, int index)
    {
        mServoID = line * 16 + index;

        //init name
        transform.name = index.ToString();

        //init state
        GetComponent<Image>().color = ProjectInfo.gLineColors[line - 1];

        //button
        Button btn = GetComponent<Button>();

        btn.transform.Find("Text").GetComponent<Text>().text = index.ToString();

        ProjectInfo curPi = BLEHandler.getCurProjectInfo();

        int servoID = line * 16 + index;
        bool isDisplayed = curPi.isDisplayServoIDsContainServoID(servoID);
        // Both checks must pass to lock the cell; a displayed ID with no servo info falls through
        // to the normal selectable path.
        if (isDisplayed)
        {
            ProjectInfo.ServoInfo servoInfo = curPi.getServoByServoID(servoID);
            if (servoInfo != null)
            {
                mServoState = ServoState.ServoStateHaveSelected;
                setServoState(mServoState);
                btn.enabled = false;
                return;
            }
        }

        mServoState = ServoState.ServoStateNotSelect;
        setServoState(mServoState);

        // Locked cells return before this point, so the handler never sees HaveSelected and only
        // flips between the other two states.
        btn.onClick.AddListener(() =>
        {
            if (mServoState == ServoState.ServoStateNotSelect)
            {
                mServoState = ServoState.ServoStateBeSelected;
            }
            else if (mServoState == ServoState.ServoStateBeSelected)
            {
                mServoState = ServoState.ServoStateNotSelect;
            }
            setServoState(mServoState);
        });
    }

    void setServoState(ServoState state)
    {
        Button btn = GetComponent<Button>();

        mServoState = state;
        GameObject mask = transform.Find("Image").gameObject;
        // The "Image" child acts as a mask and is shown only over locked cells.
        if (mServoState == ServoState.ServoStateNotSelect)
        {
            mask.SetActive(false);
            btn.image.sprite = btn.spriteState.disabledSprite;
            btn.transform.Find("Text").GetComponent<Text>().color = Color.black;
        }
        else if (mServoState == ServoState.ServoStateHaveSelected)
        {
            mask.SetActive(true);
            btn.enabled = false;
            btn.image.sprite = btn.spriteState.pressedSprite;
            btn.transform.Find("Text").GetComponent<Text>().color = Color.white;
        }
        else if (mServoState == ServoState.ServoStateBeSelected)
        {
            mask.SetActive(false);
            btn.image.sprite = btn.spriteState.pressedSprite;
            btn.transform.Find("Text").GetComponent<Text>().color = Color.white;
        }
    }

    public int getServoID()
    {
        return mServoID;
    }
}
