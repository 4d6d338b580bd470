/*
 * Builds a list of ServoSelect rows, one for each servo of the current project in ID order, and
 * tracks two separate selections: mSelectedIDs and mActionSelectedIDs. Toggling a row goes into
 * selectItem or the action handlers. These update the list, set the "Toggle" and "ToggleAction"
 * select-all toggles under mBtnSelectAll to match, and pass the list to the owner's callbacks.
 * bSetting stops the select-all listeners from acting on values set from code. In single-selection
 * mode selectItem keeps at most one ID.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class ServoSelectScrolView : MonoBehaviour 
{
    public Transform mContent;
    public Object mPrefab;
    public Button mBtnSelectAll;
    public Robot3D mRobot3D;

    /// <summary>
    /// Starts false, so selectItem begins in single-selection mode.
    /// </summary>
    private bool bMultiSelection = false;
    private List<int> mSelectedIDs = new List<int>();
	private List<int> mActionSelectedIDs = new List<int>();
    /// <summary>
    /// These callbacks receive the internal lists themselves. getAllSelectedServoIDs and
    /// getAllActionSelectedServoIDs hand out copies instead.
    /// </summary>
    private System.Action<List<int> > mSelectBack;
    private System.Action<List<int> > mActionSelectBack;
    private bool bSetting = false;

    void Awake()
    {
        initAllServo();
    }

    void initAllServo()
    {
        for (int i = 0; i < mContent.childCount; i++)
        {
            Destroy(mContent.GetChild(i).gameObject);
        }
        // Destroy is deferred, so DetachChildren empties mContent now. That way childCount, which
        // isSelectAll and isSelectActionAll compare against, counts only the new rows.
        mContent.DetachChildren();

        Project.ProjectInfo info = BLE.Receiver.BLEHandler.getCurProjectInfo();
        // Sorting a copy orders the rows by ID and leaves the project's own servos list untouched.
        List<Project.ProjectInfo.ServoInfo> servos = new List<Project.ProjectInfo.ServoInfo>(info.servos);
        servos.Sort((Project.ProjectInfo.ServoInfo x, Project.ProjectInfo.ServoInfo y) =>
        {
            return x.servoID - y.servoID;
        });
        for (int i = 0; i < servos.Count; i++)
        {
            GameObject obj = Instantiate(mPrefab) as GameObject;
            ServoSelect select = obj.GetComponent<ServoSelect>();

            Project.ProjectInfo.ServoInfo servoInfo = servos[i];
            select.initByServoID(servoInfo.servoID);
            select.addSelectBack((int servoID , bool bSelect) =>
            {
                selectItem(servoID, bSelect);
            });
            select.addActionSelectBack((int servoID, bool bSelect) =>
            {
                // Removing before adding keeps each ID at most once and moves a newly selected one
                // to the end.
                mActionSelectedIDs.Remove(servoID);
                if (bSelect)
                {
                    mActionSelectedIDs.Add(servoID);
                }
				// Raising bSetting while the select-all action toggle is set makes its listener,
				// setSelectActionAll, return at once instead of selecting or clearing every row.
				bSetting = true;
				mBtnSelectAll.transform.Find("ToggleAction").GetComponent<Toggle>().isOn = isSelectActionAll();
				bSetting = false;
				
                if (mActionSelectBack != null && !bSetting)
                {
                    mActionSelectBack(mActionSelectedIDs);
                }
            });

            obj.transform.SetParent(mContent);
            obj.transform.localScale = new Vector3(1, 1, 1);

            // Rows start unselected. Because bSetting is raised inside setBeSelect, this does not
            // call selectItem.
            select.setBeSelect(false);
        }

        initSelectAll();
    }
    void initSelectAll()
    {
        mBtnSelectAll.onClick.RemoveAllListeners();
        mBtnSelectAll.onClick.AddListener(() =>
        {
        });
        mBtnSelectAll.transform.Find("Toggle").GetComponent<Toggle>().onValueChanged.RemoveAllListeners();
        mBtnSelectAll.transform.Find("Toggle").GetComponent<Toggle>().onValueChanged.AddListener(isSelect =>
        {
            setSelectAll(isSelect);
        });
        // The view starts with nothing selected. If mSelectBack is already set, it is called here
        // with an empty list.
        setSelectAll(false);

		//***动作菜单/遥控菜单的全选功能按钮***//
		if (mBtnSelectAll.transform.Find("ToggleAction") != null)
		{
			// Only set up when the "ToggleAction" child exists, since the action toggle is
			// optional.
			mBtnSelectAll.transform.Find("ToggleAction").GetComponent<Toggle>().onValueChanged.RemoveAllListeners();
			mBtnSelectAll.transform.Find("ToggleAction").GetComponent<Toggle>().onValueChanged.AddListener(isSelect =>
			{
				setSelectActionAll(isSelect);
			});
			setSelectActionAll(false);
		}
    }
    void setSelectAll(bool isAll)
    {
        // This guard matters because setting the select-all toggle below would fire this same
        // method again through its listener.
        if(bSetting)
        {
            return;
        }
        bSetting = true;
        if(!bMultiSelection && isAll)
        {
            // Choosing select-all while in single mode calls mRobot3D.setMultiSelect(true). Note
            // that bMultiSelection itself is not changed here.
            mRobot3D.setMultiSelect(true);
        }
        mBtnSelectAll.transform.Find("Toggle").GetComponent<Toggle>().isOn = isAll;
        // Deselecting all empties the list. Selecting all adds each missing row ID after the ones
        // already there, so their order is kept.
        if (!isAll)
        {
            mSelectedIDs.Clear();
        }

        ServoSelect[] selects = mContent.GetComponentsInChildren<ServoSelect>();
        for (int i = 0; i < selects.Length; i++)
        {
            selects[i].setBeSelect(isAll);
            if(!mSelectedIDs.Contains(selects[i].getServoID()) && isAll)
            {
                mSelectedIDs.Add(selects[i].getServoID());
            }
        }
        if (mSelectBack != null)
        {
            mSelectBack(mSelectedIDs);
        }

        bSetting = false;
    }
	//** 选中所有的动作**//
	public void setAllActionSelected()
	{

		// Only the list is filled. The row toggles and the select-all toggle stay as they are, and
		// no callback runs until updateViewActionSelected or updateSelection is called.
		ServoSelect[] selects = mContent.GetComponentsInChildren<ServoSelect>();
		mActionSelectedIDs.Clear();
		for (int i = 0; i < selects.Length; i++)
		{
			mActionSelectedIDs.Add(selects[i].getServoID());
		}
        Debug.Log("setAllActionSelected 测试 所有舵机添加到动作中: "+mActionSelectedIDs.Count);
	}
	// 更新视图的动作选中状态 
	public void updateViewActionSelected()
	{
		ServoSelect[] selects = mContent.GetComponentsInChildren<ServoSelect>();
		for (int i = 0; i < selects.Length; i++)
		{
            bool bSelected = mActionSelectedIDs.Contains(selects[i].getServoID());
			selects[i].setActionBeSelect(bSelected);
		}
		// bSetting keeps the select-all action listener from acting on the value set just below.
		bSetting = true;
		Transform trans = mBtnSelectAll.transform.Find("ToggleAction");
		if (trans != null)
		{
			trans.GetComponent<Toggle>().isOn = this.isSelectActionAll();
		}
		bSetting = false;
	}
	void setSelectActionAll(bool isAll)
	{
		if (bSetting)
		{
			return;
		}
		bSetting = true;
		if (mBtnSelectAll.transform.Find("ToggleAction") != null)
		{
			mBtnSelectAll.transform.Find("ToggleAction").GetComponent<Toggle>().isOn = isAll;
		}
		// Works like setSelectAll but on the action selection, and it does not touch mRobot3D.
		if (!isAll)
		{
            Debug.Log("setSelectActionAll 清空 mActionSelectedIDs");
			mActionSelectedIDs.Clear();
		}
		ServoSelect[] selects = mContent.GetComponentsInChildren<ServoSelect>();
		for (int i = 0; i < selects.Length; i++)
		{
			selects[i].setActionBeSelect(isAll);
			if (!mActionSelectedIDs.Contains(selects[i].getServoID()) && isAll)
			{
				mActionSelectedIDs.Add(selects[i].getServoID());
			}
		}
		if (mActionSelectBack != null)
		{
			mActionSelectBack(mActionSelectedIDs);
		}
		bSetting = false;
	}
	bool isSelectAll()
	{
		// "All" means the list size equals the number of rows. With no rows and an empty list,
		// this is true.
		return mSelectedIDs.Count == mContent.transform.childCount;
	}
	bool isSelectActionAll()
	{
		return mActionSelectedIDs.Count == mContent.transform.childCount;
	}
    ServoSelect findItemByServoID(int servoID)
    {
        ServoSelect[] selects = mContent.GetComponentsInChildren<ServoSelect>();
        for (int i = 0; i < selects.Length; i++)
        {
            if (selects[i].getServoID() == servoID)
            {
                return selects[i];
            }
        }
        return null;
    }

    public void resetData()
    {
        // Both selections are cleared before the rows are rebuilt, so no stale ID survives for a
        // servo that has gone.
        mSelectedIDs.Clear();
        Debug.Log("resetData 清空 mActionSelectedIDs");
        mActionSelectedIDs.Clear();
        initAllServo();
    }
	public void clearActionSelectIDs()
	{
		Debug.Log("clearActionSelectIDs 清空 mActionSelectedIDs");
		mActionSelectedIDs.Clear();
		
		ServoSelect[] selects = mContent.GetComponentsInChildren<ServoSelect>();
		for (int i = 0; i < selects.Length; i++)
		{
			selects[i].setActionBeSelect(false);
		}
		// This is set without bSetting. If the toggle was on, its listener runs
		// setSelectActionAll(false), which also reports the empty list to mActionSelectBack.
		mBtnSelectAll.transform.Find("ToggleAction").GetComponent<Toggle>().isOn = false;
	}
    /// <summary>
    /// Sends both current lists to their callbacks again without changing anything.
    /// </summary>
    public void updateSelection()
    {
        if(mSelectBack != null)
        {
            mSelectBack(mSelectedIDs);
        }
        if (mActionSelectBack != null)
        {
            mActionSelectBack(mActionSelectedIDs);
        }
    }
    public void setMultiSelect(bool bMulti)
    {
        bMultiSelection = bMulti;
        if(!bMulti)
        {
            // Switching to single mode keeps only the last ID in the list. Example: [17, 18, 33]
            // becomes [33], and only row 33 stays ticked.
            if(mSelectedIDs.Count > 0)
			{
                selectItem(mSelectedIDs[mSelectedIDs.Count - 1], true);
            }
        }
    }
	//获取当前的选中的舵机
	public List<int> getAllSelectedServoIDs()
	{
        // A copy, so callers cannot change the internal list.
        List<int> selectServo = new List<int>();
        for (int i = 0; i < mSelectedIDs.Count; i++)
        {
            selectServo.Add(mSelectedIDs[i]);
        }
		return selectServo;
	}
    //获取进入动作的选中的舵机
    public List<int> getAllActionSelectServoIDs()
    {
        List<int> selectServo = new List<int>();
        for (int i = 0; i < mActionSelectedIDs.Count; i++)
        {
            selectServo.Add(mActionSelectedIDs[i]);
        }
        return selectServo;
    }

    public void selectItem(int servoID, bool bSelect)
    {
        if(!bMultiSelection)
        {
            // In single mode every row is set to "is this ID and bSelect", and the list is
            // cleared. Deselecting therefore leaves nothing selected.
            ServoSelect[] selects = mContent.GetComponentsInChildren<ServoSelect>();
            for (int i = 0; i < selects.Length; i++)
            {
                selects[i].setBeSelect(selects[i].getServoID() == servoID && bSelect);
            }
            mSelectedIDs.Clear();
        }
        else
        {
            // In multi mode only the one row is changed.
            ServoSelect select = findItemByServoID(servoID);
            select.setBeSelect(bSelect);
        }
        // Removing and then re-adding keeps each ID at most once, with the latest selection last.
        // setMultiSelect relies on this order.
        mSelectedIDs.Remove(servoID);
        if (bSelect)
        {
            mSelectedIDs.Add(servoID);
        }

        bSetting = true;
        // bSetting keeps setSelectAll, the listener of this toggle, from reacting.
        mBtnSelectAll.transform.Find("Toggle").GetComponent<Toggle>().isOn = isSelectAll();
        bSetting = false;
        if (mSelectBack != null)
        {
            mSelectBack(mSelectedIDs);
        }
    }

    /// <summary>
    /// Does not call mActionSelectBack itself. The row callback set in addServo does that right
    /// after calling this.
    /// </summary>
    public void selectActionItem(int servoID, bool bSelect)
    {
        ServoSelect select = findItemByServoID(servoID);
        if (select == null)
        {
            return;
        }
        select.setActionBeSelect(bSelect);
        mActionSelectedIDs.Remove(servoID);
        if (bSelect)
        {
            mActionSelectedIDs.Add(servoID);
        }

        bSetting = true;
		Transform tr = mBtnSelectAll.transform.Find("ToggleAction");
		if (tr != null)
		{
			tr.GetComponent<Toggle>().isOn = isSelectActionAll();
		}
        bSetting = false;
        
    }

    public void cleanAllSelectItem()
    {
        // Unticks every row and reports a new empty list. mSelectedIDs itself is left unchanged.
        ServoSelect[] selects = mContent.GetComponentsInChildren<ServoSelect>();
        for (int i = 0; i < selects.Length; i++)
        {
            selects[i].setBeSelect(false);
        }
        if (mSelectBack != null)
        {
            List<int> ids = new List<int>();
            mSelectBack(ids);
        }
    }

    public void deleteServo(int servoID)
    {
        // The ID leaves both selections first. No callback runs, so the owner learns of the change
        // only on the next report.
        mSelectedIDs.Remove(servoID);
        mActionSelectedIDs.Remove(servoID);
        ServoSelect select = findItemByServoID(servoID);
        GameObject obj = select.gameObject;
        Destroy(obj);
    }
    /// <summary>
    /// Rows added here route action toggles through selectActionItem, and sortList then puts the
    /// new row in its ID place.
    /// </summary>
    public void addServo(int servoID)
    {
        GameObject obj = Instantiate(mPrefab) as GameObject;
        ServoSelect select = obj.GetComponent<ServoSelect>();

        select.initByServoID(servoID);
        select.setBeSelect(false);
        // Plain selection goes through selectItem, the same as for rows built by initAllServo.
        select.addSelectBack((int id, bool bSelect) =>
        {
            selectItem(id, bSelect);
        });
        select.addActionSelectBack((int id, bool bSelect) =>
        {
            selectActionItem(id, bSelect);
            if (mActionSelectBack != null)
            {
                mActionSelectBack(mActionSelectedIDs);
            }
        });

        obj.transform.SetParent(mContent);
        obj.transform.localScale = new Vector3(1, 1, 1);

        sortList();
    }
    /// <summary>
    /// Reorders the rows by ID. Detaching all of them and then re-parenting in sorted order appends
    /// each one as the last sibling. Example: children 17, 33, 18 end up as 17, 18, 33.
    /// </summary>
    void sortList()
    {
        List<ServoSelect> selects = new List<ServoSelect>();
        for (int i = 0; i < mContent.childCount; i++)
        {
            selects.Add(mContent.GetChild(i).GetComponent<ServoSelect>());
        }
        selects.Sort((ServoSelect x, ServoSelect y) =>
        {
            return x.getServoID() - y.getServoID();
        });

        for (int i = 0; i < selects.Count; i++)
        {
            selects[i].transform.SetParent(null);
        }

        for (int i = 0; i < selects.Count; i++)
        {
            selects[i].transform.SetParent(mContent);
        }
    }

    public void setSelectBack(System.Action<List<int> > back)
    {
        mSelectBack = back;
    }
    public void setActionSelectBack(System.Action<List<int>> back)
    {
        mActionSelectBack = back;
    }

    public bool isMultiSelection()
    {
        return bMultiSelection;
    }
}
