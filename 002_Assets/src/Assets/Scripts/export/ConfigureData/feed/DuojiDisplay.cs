/*
 * Drives the servo display screen: it wires the back, real-time, tab and speed controls, and pulls
 * the robot's servo, action, macro and joystick data over BLE into the current project. Start
 * takes the BLE sender and the current project info, attaches the listeners, then refreshes the 3D
 * robot through updateServos. That refresh runs again on reconnect and through the callback given
 * to initZhuanAn. onSearch issues the servo queries and registers receiveDataBack, which queues
 * follow-up queries for each reply and, once the queue is empty, saves the project and unregisters
 * itself. OnDestroy clears both BLE callbacks that this screen sets.
 */
using UnityEngine;
using UnityEngine.UI;

public class DuojiDisplay : PublicNode
{
    public Button btnSearch;
    public Button btnRealTime;
    public GameObject mServoInfo;
    public Robot3D mRobot3D;
    public ServoSelectScrolView mSelectServo;

    public Button btnShuxing;
    public Button btnScro;

    public GameObject mServoSpeed;

    /// <summary>
    /// bRealTime mirrors the real-time button's state; bSetting blocks re-entry into the speed
    /// toggle handler while that handler changes toggles in code.
    /// </summary>
    bool bRealTime;
    bool bSetting;
    private BLE.Sender.BLESender bs;
    Project.ProjectInfo mPi;

    private PublicInterface _PublicInterface;

    void Awake()
    {
        Debug.Log("");
    }
    void Start()
    {
        _PublicInterface = this.GetComponent<PublicInterface>();
        BLE.Receiver.BLEHandler.bReplace = true;
        bs = BLE.Sender.BLESender.getInstance();
        mPi = BLE.Receiver.BLEHandler.getCurProjectInfo();

        btnSearch.onClick.AddListener(onSearch);
        UnityEngine.UI.Button[] btns = gameObject.GetComponentsInChildren<UnityEngine.UI.Button>();
        for (int i = 0; i < btns.Length; i++)
        {
            if (btns[i].name == "Btn_Back")
            {
                // Before leaving, it stores the robot model's local transform in the project,
                // clears the selection, moves the 3D camera's viewport, saves a screenshot under
                // the project ID, and asks the model to save its servos.
                _PublicInterface.setClickBack(btns[i], (btnName) =>
                {
                    GameObject RobotModel = GameObject.FindWithTag("Robot");
                    mPi.robotPosition = RobotModel.transform.localPosition;
                    mPi.robotRotation = RobotModel.transform.localEulerAngles;
                    mPi.robotScale = RobotModel.transform.localScale;

                    mRobot3D.cleanAllSelectItem();

                    GameObject cam3D = GameObject.Find("Cam3D");
                    Rect r = cam3D.GetComponent<Camera>().rect;
                    // Only the viewport origin is moved to 0,0; its width and height keep their
                    // current values.
                    r.x = 0;
                    r.y = 0;
                    cam3D.GetComponent<Camera>().rect = r;
                    ScreenShot.MyCaptureScreenshot screenShot = this.gameObject.GetComponent<ScreenShot.MyCaptureScreenshot>();
                    screenShot.ProjectScreenShot(mPi.projectID);

                    // SendMessage calls saveServoToProject on each component of the robot object
                    // that defines that method.
                    RobotModel.SendMessage("saveServoToProject");
                });
            }
        }

        btnRealTime.onClick.AddListener(() =>
        {
            // Flips the real-time state; turning it off also calls setAllServosLock with the new
            // false state.
            setRealTime(!bRealTime);
            if (!bRealTime)
            {
                setAllServosLock(bRealTime, null, true);
            }
        });

        //读取复位
        updateServos();

        //初始化数据表读取事件
        selectScroOrShuxing(false);
        // The servo info tab is shown first, and the tab buttons are then wired to switch between
        // the two views.
        initDataListEdit();

        initZhuanAn((obj) =>
        {
            updateServos();
        });

        BLE.Receiver.BLEHandler.getInstance().setConnectBackFunction((uuid, name, bConnected) =>
        {
            updateServos();
        });

        initServoSpeed();

    }

    void initServoSpeed()
    {
        // Names and values are parallel arrays: index i pairs a slider with the fast, medium or
        // slow field, and userServoSpeed stores the selected row as i + 1 (1 fast, 2 medium, 3
        // slow).
        string[] Names = {"ServoSpeedFast", "ServoSpeedMedium", "ServoSpeedSlow"};
        int[] values = {mPi.servoSpeedFast, mPi.servoSpeedMedium, mPi.servoSpeedSlow};
        for(int i=0; i<Names.Length; i++)
        {
            int index = i;
            Transform tObj = mServoSpeed.transform.Find(Names[i]);
            ValueSlider slider = tObj.GetComponent<ValueSlider>();
            slider.setValue(values[i]);
            // Each slider writes back only to the speed field matching its captured index.
            slider.setValueBack((value, bSlider) =>
            {
                if(index == 0)
                    mPi.servoSpeedFast = (int)value;
                if(index == 1)
                    mPi.servoSpeedMedium = (int)value;
                if(index == 2)
                    mPi.servoSpeedSlow = (int)value;
            });

            Toggle _ToggleComponent = tObj.Find("Toggle").GetComponent<Toggle>();
            // The selected toggle is disabled so it cannot be switched off directly; choosing
            // another speed is the way to change it.
            _ToggleComponent.isOn = (mPi.userServoSpeed == i+1);
            _ToggleComponent.enabled = !(mPi.userServoSpeed == i + 1);
            //检测到改变，则设置主界面的点击按钮切换
            //如果人为设置为false，那么真实状态可能还是为true；

            _ToggleComponent.onValueChanged.AddListener((bOn) =>
            {
                // Setting isOn below raises onValueChanged again, so bSetting turns those nested
                // calls into no-ops.
                if (!bSetting)
                {
                    bSetting = true;
                    //解除菜单锁
                    tObj = mServoSpeed.transform.Find(Names[mPi.userServoSpeed - 1]);
                    _ToggleComponent = tObj.Find("Toggle").GetComponent<Toggle>();
                    _ToggleComponent.isOn = false;
                    _ToggleComponent.enabled = true;

                    //替换指定菜单锁
                    tObj = mServoSpeed.transform.Find(Names[index]);
                    _ToggleComponent = tObj.Find("Toggle").GetComponent<Toggle>();

                    // For example, picking the slow row (index 2) stores 3.
                    mPi.userServoSpeed = (index+1);

                    _ToggleComponent.isOn = true;
                    _ToggleComponent.enabled = false;
                    bSetting = false;
                }
            });
        }
    }

    void initDataListEdit()
    {
        btnShuxing.onClick.RemoveAllListeners();
        btnShuxing.onClick.AddListener(() =>
        {
            selectScroOrShuxing(false);
        });
        btnScro.onClick.RemoveAllListeners();
        btnScro.onClick.AddListener(() =>
        {
            selectScroOrShuxing(true);
        });
    }

    /// <summary>
    /// When bscro is true the servo select list is shown and the info panel is hidden; otherwise it
    /// is the reverse. The active tab gets its button's pressed sprite and the other tab its
    /// disabled sprite.
    /// </summary>
    void selectScroOrShuxing(bool bscro)
    {
        Debug.Log("selectScroOrShuxing: "+bscro);
        var btnShuxingBtn = btnShuxing.GetComponent<Button>();
        Transform tObj = mServoInfo.transform;
        tObj.gameObject.SetActive(!bscro);
        mSelectServo.gameObject.SetActive(bscro);
        if (bscro)
        {
            btnShuxing.GetComponent<Image>().sprite = btnShuxingBtn.spriteState.disabledSprite;
            btnScro.GetComponent<Image>().sprite = btnScro.GetComponent<Button>().spriteState.pressedSprite;
            // Opening the list also re-registers both tab listeners, clearing any old ones first.
            initDataListEdit();
        }
        else
        {
            btnShuxing.GetComponent<Image>().sprite = btnShuxingBtn.spriteState.pressedSprite;
            btnScro.GetComponent<Image>().sprite = btnScro.GetComponent<Button>().spriteState.disabledSprite;
        }
    }

    /// <summary>
    /// Stores the flag, swaps the button sprite, passes the state to mRobot3D and, only when
    /// enabling, has it send the current pose once right away.
    /// </summary>
    void setRealTime(bool real)
    {
        bRealTime = real;
        if (bRealTime)
        {
            Debug.Log("打开实时");
            btnRealTime.GetComponent<Image>().sprite = btnRealTime.GetComponent<Button>().spriteState.pressedSprite;
        }
        else
        {
            Debug.Log("关闭实时");
            btnRealTime.GetComponent<Image>().sprite = btnRealTime.GetComponent<Button>().spriteState.disabledSprite;
        }
        mRobot3D.setRealTime(real);
        if (real)
        {
            mRobot3D.sendRealTime();
        }
    }

    private void onSearch()
    {
        //查询机器人模型对应的动作、宏、摇杆
        BLE.Receiver.BLEHandler.getInstance().setReceiveDataBackFunction(receiveDataBack);
        // The one-by-one flag is raised only around these two query calls, and sendOneByOneList
        // then sends what they queued.
        BLE.Manager.BLEScript.bOneByOne = true;
        bs.QueryServoListRequest();
        bs.QueryServoRequest(255);
        BLE.Manager.BLEScript.bOneByOne = false;
        BLE.Manager.BLEScript.getInstance().sendOneByOneList();
    }

    void OnDestroy()
    {
        BLE.Receiver.BLEHandler.getInstance().setReceiveDataBackFunction(null);
        BLE.Receiver.BLEHandler.getInstance().setConnectBackFunction(null);
    }

    /// <summary>
    /// Runs for each BLE reply. Each of the three handled command codes queues one query for every
    /// action, macro or joystick already listed in the current project. Any other code queues
    /// nothing and only reaches the completion check.
    /// </summary>
    public void receiveDataBack(int command)
    {
        Debug.Log("receiveDataBack:" + command);
        BLE.Manager.BLEScript.bOneByOne = true;
        Project.ProjectInfo pi = BLE.Receiver.BLEHandler.getCurProjectInfo();
        if (command == 30011)
        {
            //查询动作
            for (int i = 0; i < pi.actionsList.Count; i++)
            {
                Project.ProjectInfo.ActionInfo ai = pi.actionsList[i];
                bs.QueryActionRequest(ai.actionID);
            }
        }
        else if (command == 30051)
        {
            //查询宏
            for (int i = 0; i < pi.macroList.Count; i++)
            {
                Project.ProjectInfo.MacroInfo mi = pi.macroList[i];
                bs.QueryMacroRequest(mi.macroID);
            }
        }
        else if (command == 40011)
        {
            //查询摇杆表
            for (int j = 0; j < pi.joystickList.Count; j++)
            {
                Project.ProjectInfo.JoystickInfo ji = pi.joystickList[j];
                bs.QueryJoystickTableRequest(ji.joystickID);
            }
        }
        BLE.Manager.BLEScript.bOneByOne = false;
        // An empty one-by-one queue ends the download: the project is saved, the view is
        // refreshed, and this handler is unregistered so later replies are ignored.
        if(BLE.Manager.BLEScript.mSendOneByOneData.Count == 0)
        {
            //保存工程文件

            Debug.Log("接收完毕！！");
            Data.UserData.UserData.getInstance().saveProjectInfo(pi);
            updateServos();
            BLE.Receiver.BLEHandler.getInstance().setReceiveDataBackFunction(null);
        }
        
    }

    /// <summary>
    /// Clears the selection view, marks all actions selected, then refreshes the whole 3D model, in
    /// that order.
    /// </summary>
    public void updateServos()
    {
        Debug.Log("DuojiDisplay -> updateServos");
        mRobot3D.resetSelectView();
        mRobot3D.setAllActionSelected();
        mRobot3D.pudateAll();
    }
}
