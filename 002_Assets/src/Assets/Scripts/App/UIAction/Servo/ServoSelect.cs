/*
 * One row in the servo selection list, with a toggle for plain selection and an optional toggle
 * for action selection. Each toggle reports (servoID, isOn) to a callback that the owner sets.
 * While the owner sets a toggle from code, bSetting is raised so the change is not reported back.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ServoSelect : MonoBehaviour 
{
    public Toggle mToggle;
    public Toggle mToggleAction;
    public Image mImage;

    private int mServoID;
    private System.Action<int, bool> mSelectBack;
    private System.Action<int, bool> mActionSelectBack;
    private bool bSetting = false;


    void Awake()
    {
        mToggle.onValueChanged.AddListener(arg0 =>
        {
            if(!bSetting && mSelectBack != null)
            {
                mSelectBack(mServoID, arg0);
            }
        });
        if(mToggleAction != null)
        {
			mToggleAction.isOn = false;
			mToggleAction.onValueChanged.AddListener(arg0 =>
			{
				if (!bSetting && mActionSelectBack != null)
				{
					mActionSelectBack(mServoID, arg0);
				}
			});
        }
    }
    public void initByServoID(int servoID)
    {
        mServoID = servoID;
        int line = servoID / 16;
        // The row number picks the colour, so row 1 uses the first entry of gLineColors.
        mImage.color = Project.ProjectInfo.gLineColors[line - 1];

        Text text = transform.Find("Text").GetComponent<Text>();
        text.text = Project.ProjectInfo.getServoNameByServoID(servoID);
    }
    public void addSelectBack(System.Action<int, bool> func)
    {
        mSelectBack = func;
    }
    public void setBeSelect(bool bSelect)
    {
        // bSetting stays raised only while isOn changes, so the listener added in Awake skips
        // mSelectBack.
        bSetting = true;
        mToggle.isOn = bSelect;
        bSetting = false;
    }
    public bool isSelect()
    {
        return mToggle.isOn;
    }

    public void addActionSelectBack(System.Action<int, bool> func)
    {
        mActionSelectBack = func;
    }
    public void setActionBeSelect(bool bSelect)
    {
        bSetting = true;
		if(mToggleAction != null)
		{
			mToggleAction.isOn = bSelect;
		}
        bSetting = false;
    }
    public bool isActionSelect()
	{
		if (mToggleAction != null)
		{
			return mToggleAction.isOn;
		}
		// When there is no action toggle, the row counts as action-selected.
		return true;
    }
	public int getServoID()
	{
		return mServoID;
	}
}
