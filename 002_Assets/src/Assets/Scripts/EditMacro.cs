/*
 * Drives a Unity screen that edits either one servo action or a macro, which is an ordered list of
 * action, delay and child-macro items. Start picks the mode: a runtime type of "EditAction" with
 * its ID selects action editing, and otherwise the macro is found from passParam.paramInt[1]. In
 * macro mode the flow is mMi.items → initMacroItemData → showMacroItem →
 * ScrollViewAddNewOBJ_EditMacros, which builds one tile per item. Clicking a tile goes through
 * selectMacroItem to selectMacroItemEX, which loads poses and the info panel. Dragging, adding,
 * copying and deleting all rewrite mMi.items and rebuild the tiles, with each tile's mChildIndex
 * kept equal to its position in mMi.items. The add panel builds mActionInfo, and Btn_OK appends it
 * to the macro.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Project;
using ServoAction;
using ScreenShot;
using BLE.Receiver;
using System;
using System.Diagnostics;
using System.Timers;
using Data.UserData;
using BLE.Sender;
using BLE.Manager;
using static BLE.Manager.BLEScript;
using static Robot3D;
using CSV;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

/// <summary>
/// All edits change the shared project object mPi in place and are written out with
/// UserData.saveProjectInfo. The macro being edited, mMi, is one entry inside mPi.
/// </summary>
public class EditMacro : PublicNode {

    /// <summary>
    /// showAddView uses this only when it holds exactly two entries. It shows entry 0 while the
    /// edit canvas is visible and entry 1 while the add panel is visible.
    /// </summary>
    public Image[] mBG;
    public Transform Canvas_EditMacro;
    public Transform Canvas_NewAction;
    public Transform Cam3D;

    public Robot3D mRobot;

    public ServoSelectScrolView mSelectView;

    /// <summary>
    /// Display records for mMi.items, in the same order. initMacroItemData rebuilds the list, and
    /// showMacroItem copies and clears it while creating the tiles from that copy.
    /// </summary>
    List<StructActionInfo> ScrollViewGameObjectList_EditMacros = new List<StructActionInfo>();

    private PublicInterface _PublicInterface;

    /// <summary>
    /// Slot the dragged tile currently occupies, worked out from its x position. Update compares it
    /// each frame to detect a slot change.
    /// </summary>
    private int mMoveItemIndex;
    /// <summary>
    /// Tile being dragged after a long press. A non-null value means a drag is active, and Update
    /// and the edge-scroll callback both act only on it.
    /// </summary>
    private GameObject mMoveMacroItem;

    /// <summary>
    /// One macro entry as shown in the UI or in the add panel. The meaning of CastTime depends on
    /// Type: the action's total use time, the delay length, or the child macro's repeat count.
    /// </summary>
    public struct StructActionInfo
    {
        /// <summary>
        /// The ints cast from these values are the MacroItem.type and mType codes 0, 1 and 2 used
        /// throughout. They are also the index into prefabTypes_EditMacros, and their names are the
        /// prefab resource names. None (-1) marks the add panel as having nothing chosen.
        /// </summary>
        public enum ActionType
        {
            None = -1,
            Action,
            DelayTime,
            ChildMacro,
        }

        public ActionType Type;
        public string Name;
        public int CastTime;    //单位ms
        public int ID;  //Action ID or Macro ID
        /// <summary>
        /// Playback ratio as a percentage. New items get 100, and the Ratio slider edits it for
        /// action tiles.
        /// </summary>
        public int Scale;

        public StructActionInfo(ActionType T, string N, int C, int id, int scale)
        {
            Type = T;
            Name = N;
            CastTime = C;
            ID = id;
            Scale = scale;
        }

    }

    /// <summary>
    /// Sync button wired to saveAction. It is enabled only while an action tile is selected,
    /// because saveAction writes poses only into actions.
    /// </summary>
    private Button mBtn_tongbu;

    private Transform ParentNode_EditMacros;
    /// <summary>
    /// Tile prefabs indexed by (int)ActionType. They are loaded in Start only in macro mode, which
    /// is the only mode that creates tiles.
    /// </summary>
    private Object[] prefabTypes_EditMacros = new Object[3];
    private Object prefab_EditMacros;
    private delegate void InputFieldListener(string arg0);

    private Transform ParentNode_DefaultActions;
    private List<GameObject> ScrollViewGameObjectList_DefaultActions = new List<GameObject>();
    private Object prefab_DefaultActions;


    /// <summary>
    /// isEditAction treats any value above 0 as action-editing mode. In macro mode it stays 0.
    /// </summary>
    private int beEditActionID = 0; //是否是编辑动作

    /// <summary>
    /// Pending item in the add panel. The four tab buttons, the input listeners and the list-row
    /// clicks fill it. Btn_OK turns it into a MacroItem, unless Type is None.
    /// </summary>
    private StructActionInfo mActionInfo;

    private Project.ProjectInfo mPi;
    private Project.ProjectInfo.MacroInfo mMi;

    /// <summary>
    /// Set to true whenever a pick list is rebuilt, so the first row added is clicked automatically
    /// and fills the inputs and mActionInfo.
    /// </summary>
    private bool NewActionInitInfoWindow = true;
    /// <summary>
    /// Read only by saveAction; the code here never changes it from true.
    /// </summary>
    bool bCanEditAction = true;

    /// <summary>
    /// Tile currently selected. It is reset to null after every rebuild. highLightMacroItem also
    /// sets it, so playback moves the selection along as it goes.
    /// </summary>
    private Transform mSelectMacroItem = null;
    /// <summary>
    /// True only when the NewAction tab was the last one chosen. Btn_OK then creates a new project
    /// action before adding the item.
    /// </summary>
    private bool bNewAction;

    /// <summary>
    /// Real-time mode flag. While it is on, selecting a tile or toggling the mode pushes the pose
    /// to the connected device.
    /// </summary>
    bool bRealTime = false;
    /// <summary>
    /// Last item index reported by the playback callback. It starts at -1, so the first report of
    /// index 0 counts as a change.
    /// </summary>
    int mRunMacroItemCount = 0;

    bool mBLock = false;

    // Use this for initialization
    void Start () {
        // The ID is taken only when the type string is exactly "EditAction"; for any other value
        // the screen opens in macro mode.
        if (RuntimeInfos.GetInstance().RuntimeSundryInfos.Type != null && RuntimeInfos.GetInstance().RuntimeSundryInfos.Type.Length > 0 && RuntimeInfos.GetInstance().RuntimeSundryInfos.Type == "EditAction")
        {
            beEditActionID = RuntimeInfos.GetInstance().RuntimeSundryInfos.ID;

        }

        // Times the whole of Start; the result is logged as "total: N ms" at the end of Start.
        Stopwatch sw = new Stopwatch();
        sw.Start();

        // This project object is shared with the rest of the app, and every change below is made
        // directly on it.
        mPi = BLE.Receiver.BLEHandler.getCurProjectInfo();

        updateServo3D();
        // Later code calls mRobot.GetComponent<RunMacroAction>() without a null check, so the
        // component is added here when it is missing.
        RunMacroAction _runMacroAction = mRobot.gameObject.GetComponent<RunMacroAction>();
        if (_runMacroAction == null)  // 初始化一个动作组件
        {
            _runMacroAction = mRobot.gameObject.AddComponent<RunMacroAction>();
        }

        // Sets the connection label from the current state, then the callback keeps it updated and
        // redraws the servos on each connect or disconnect report.
        BLEItem bleitem = BLEScript.getInstance().getConnectedBLEItem();
        Text bleState = Canvas_EditMacro.Find("EditMenu/Text2").GetComponent<Text>();
        if (bleitem == null)
        {
            bleState.text = CSVManger.GetInstance().GetStringByKey("BLE disconnect");
        }
        else
        {
            bleState.text = CSVManger.GetInstance().GetStringByKey("BLE connected");
        }
        BLEHandler.getInstance().setConnectBackFunction((string uuid, string name, bool bConnected) => {
            bleState.text = bConnected ? CSVManger.GetInstance().GetStringByKey("BLE connected") : CSVManger.GetInstance().GetStringByKey("BLE disconnect");
            updateServo3D();
        });

        mBtn_tongbu = Canvas_EditMacro.Find("EditMenu/Btn_tongbu").GetComponent<Button>();

        // Action mode: copies the stored angle and time of each move into the project's ServoInfo
        // objects, so the 3D robot shows the saved pose. Each moved servo is marked as selected.
        if (isEditAction())
        {
            Project.ProjectInfo.ActionInfo ai = mPi.findActionByActionID(beEditActionID);
            Canvas_EditMacro.Find("EditMenu/MacroName").GetComponent<InputField>().text = ai.name;
            // An empty name is refused and the field is put back to the current name.
            Canvas_EditMacro.Find("EditMenu/MacroName").GetComponent<InputField>().onEndEdit.AddListener((arg0) =>
            {
                if (arg0.Length > 0)
                {
                    ai.name = arg0;
                }
                else
                {
                    Canvas_EditMacro.Find("EditMenu/MacroName").GetComponent<InputField>().text = ai.name;
                }
            });

            for (int i = 0; i < ai.moves.Count; i++)
            {
                Project.ProjectInfo.ServoMove sm = ai.moves[i];
                Project.ProjectInfo.ServoInfo info = mPi.getServoByServoID(sm.servoID);
                info.angle = sm.angle;
                info.useTime = sm.useTime;
                mSelectView.selectActionItem(info.servoID, true);
            }
            // Passes the selected servo IDs to the robot, then redraws the servos with the copied
            // angles.
            mRobot.updateSelectActionServos(mSelectView.getAllActionSelectServoIDs());
            updateServo3D();
        }
        else if(!isEditAction())
        {

            #region 加载所有动作和巨集编辑条目预制
            // Loops over the values 0..2. For example, i = 1 gives DelayTime and loads
            // "Prefabs/EditMacro/DelayTime".
            for (int i = 0; i < 3; i++)
            {
                StructActionInfo.ActionType e = (StructActionInfo.ActionType)i;
                string name = e.ToString();
                string prefabname = "Prefabs/EditMacro/" + name;
                prefabTypes_EditMacros[i] = Resources.Load(prefabname);
            }
            #endregion

            // The previous scene must have placed the macro ID at index 1 of paramInt.
            int beMacroID = PublicInterface.passParam.paramInt[1];
            mMi = mPi.findMacroByMacroID(beMacroID);
            // cleanStringLastData is applied both when the name is shown and when it is saved, so
            // both paths store the name in the same form.
            Canvas_EditMacro.Find("EditMenu/MacroName").GetComponent<InputField>().text = BLEPublic.cleanStringLastData(mMi.name);
            Canvas_EditMacro.Find("EditMenu/MacroName").GetComponent<InputField>().onEndEdit.AddListener((arg0) =>
            {
                if (arg0.Length > 0)
                {
                    mMi.name = BLEPublic.cleanStringLastData(arg0);
                    // Logs the UTF-16 byte length of the name; for example, a 4-character name
                    // logs len=8.
                    byte[] ss = System.Text.Encoding.Unicode.GetBytes(mMi.name);
                    Debug.Log("len=" + ss.Length);
                }
                else
                {
                    Canvas_EditMacro.Find("EditMenu/MacroName").GetComponent<InputField>().text = mMi.name;
                }
            });

            // Builds the tiles for the loaded macro and selects the first one, or resets the robot
            // selection if the macro is empty.
            UpdateScrollView_EditMacros();

            #region
            {
                Transform board = Canvas_EditMacro.Find("Board");
                Transform Btn_AddAction = board.Find("Btn_AddAction");
                // Opens the add panel. showAddView(true) also clicks the action-select tab, so the
                // panel opens on the list of existing actions.
                Btn_AddAction.GetComponent<Button>().onClick.AddListener(() => {
                    Action<int> backFunc = (obj) => {
                        showAddView(true);
                    };
                    backFunc(1);
                });

                Button BtnNewAction = Canvas_NewAction.Find("FourBtn/Btn_NewAction").GetComponent<Button>();
                // NewAction tab: reads the visible Text of the inputs. An empty name becomes the
                // localized "Action" and an empty time becomes 1000. The ID stays 0 until Btn_OK
                // creates the action.
                BtnNewAction.onClick.AddListener(() => {
                    selectAddItemBtn(BtnNewAction);

                    string str = Canvas_NewAction.Find("NewAction/A/InputName/Text").GetComponent<Text>().text;
                    string time = Canvas_NewAction.Find("NewAction/A/InputTime/Text").GetComponent<Text>().text;
                    if (str == null || str.Length == 0)
                    {
                        str = CSVManger.GetInstance().GetStringByKey("Action");
                        Canvas_NewAction.Find("NewAction/A/InputName").GetComponent<InputField>().text = str;
                    }
                    if (time == null || time.Length == 0)
                    {
                        time = "1000";
                        Canvas_NewAction.Find("NewAction/A/InputTime").GetComponent<InputField>().text = time;
                    }
                    mActionInfo = new StructActionInfo(StructActionInfo.ActionType.Action, str, int.Parse(time), 0, 100);
                });

                Button BtnAction = Canvas_NewAction.Find("FourBtn/Btn_ActionSelect").GetComponent<Button>();
                // Lists every project action, each with its total use time as computed by the
                // project info.
                BtnAction.onClick.AddListener(() =>
                {
                    selectAddItemBtn(BtnAction);

                    StructActionInfo[] ses = new StructActionInfo[mPi.actionsList.Count];
                    for (int i = 0; i < mPi.actionsList.Count; i++)
                    {
                        Project.ProjectInfo.ActionInfo ai = mPi.actionsList[i];
                        StructActionInfo sai = new StructActionInfo();
                        sai.Type = StructActionInfo.ActionType.Action;
                        sai.Name = ai.name;
                        sai.ID = ai.actionID;
                        sai.CastTime = BLEHandler.getCurProjectInfo().getActionUseTime(ai.actionID);
                        ses[i] = sai;
                    }
                    UpdateScrollView_DefaultActions(ses, StructActionInfo.ActionType.Action);
                });

                Transform delayed = Canvas_NewAction.Find("delayed");
                Button BtnDelay = Canvas_NewAction.Find("FourBtn/Btn_delayed").GetComponent<Button>();
                InputField DelayTime = delayed.Find("A/InputField").GetComponent<InputField>();

                // Prefills the last delay the user entered, stored under "delaytimekey", or 500 if
                // none is stored, and makes that the pending delay item.
                BtnDelay.onClick.AddListener(() =>
                {
                    selectAddItemBtn(BtnDelay);
                    //把输入框赋值成上一次的输入值
                    string delaytimestr = AppData.AppUserData.getStringByKey("delaytimekey");
                    if (delaytimestr == null)
                    {
                        delaytimestr = "500";
                    }
                    DelayTime.text = delaytimestr;
                    mActionInfo = new StructActionInfo(StructActionInfo.ActionType.DelayTime, CSVManger.GetInstance().GetStringByKey("Delay"), int.Parse(delaytimestr), 0, 100);
                });
                // An empty entry is stored and applied as 0. The value is saved so the next delay
                // starts from it.
                DelayTime.onEndEdit.AddListener((arg0) =>
                {
                    if (arg0.Length == 0)
                    {
                        arg0 = "0";
                    }
                    AppData.AppUserData.setStringByKey("delaytimekey", arg0);
                    mActionInfo.CastTime = int.Parse(arg0);
                });

                Button BtnMacro = Canvas_NewAction.Find("FourBtn/Btn_zijuji").GetComponent<Button>();
                // Lists candidate child macros. It skips the macro being edited and any macro for
                // which bChackMacroHaveMacroChild returns true. The count is left at 0 here; the
                // row builder raises it to 1.
                BtnMacro.onClick.AddListener(() =>
                {
                    selectAddItemBtn(BtnMacro);

                    StructActionInfo[] ses = new StructActionInfo[mPi.macroList.Count];
                    BLEHandler.getCurProjectInfo().updateMacroUseTime();
                    int count = 0;
                    for (int i = 0; i < mPi.macroList.Count; i++)
                    {
                        ProjectInfo.MacroInfo smi = mPi.macroList[i];
                        if (smi.macroID == mMi.macroID)
                        {
                            continue;
                        }
                        if (Project.ProjectInfo.bChackMacroHaveMacroChild(smi))
                        {
                            continue;
                        }
                        StructActionInfo sai = new StructActionInfo();
                        sai.Type = StructActionInfo.ActionType.ChildMacro;
                        sai.Name = smi.name;
                        sai.ID = smi.macroID;
                        sai.CastTime = 0;
                        ses[count] = sai;
                        count++;
                    }

                    // Trims the array to the entries actually filled; for example, 5 macros with 2
                    // skipped give 3 rows.
                    StructActionInfo[] sesex = new StructActionInfo[count];
                    for (int i = 0; i < count; i++)
                    {
                        sesex[i] = ses[i];
                    }

                    UpdateScrollView_DefaultActions(sesex, StructActionInfo.ActionType.ChildMacro);
                });

                Button Btn_OK = Canvas_NewAction.Find("top/Btn_OK").GetComponent<Button>();
                // Commits the pending item. A new action is first created with the entered name
                // and time and given an ID. Delays store their length in codeID, and child macros
                // store their repeat count in count. The item is then appended, the project saved,
                // a tile added and the last tile selected.
                Btn_OK.onClick.AddListener(() =>
                {
                    UnityEngine.Debug.Log("保存并返回");
                    showAddView(false);
                    mActionInfo.Scale = 100;
                    if (mActionInfo.Type != StructActionInfo.ActionType.None)
                    {
                        if (bNewAction)
                        {
                            ProjectInfo.ActionInfo ai = mPi.createNewActionInfoWithNameAndTime(mActionInfo.Name, mActionInfo.CastTime);
                            mPi.actionsList.Add(ai);
                            mActionInfo.ID = ai.actionID;
                        }

                        Project.ProjectInfo.MacroItem mitem = new Project.ProjectInfo.MacroItem();
                        mitem.type = (int)mActionInfo.Type;
                        mitem.scale = 100;
                        mitem.count = 1;
                        if (mActionInfo.Type == StructActionInfo.ActionType.Action)
                        {
                            mitem.codeID = mActionInfo.ID;
                        }
                        else if (mActionInfo.Type == StructActionInfo.ActionType.ChildMacro)
                        {
                            mitem.codeID = mActionInfo.ID;
                            mitem.count = mActionInfo.CastTime;
                        }
                        else
                        {
                            mitem.codeID = mActionInfo.CastTime;
                        }
                        mMi.items.Add(mitem);
                        UserData.getInstance().saveProjectInfo(mPi);
                        ScrollViewAddNewOBJ_EditMacros(mActionInfo);

                        // Cleared so the selection below starts fresh on the tile just added
                        // rather than the previous one.
                        mSelectMacroItem = null;
                        if (ParentNode_EditMacros.childCount > 0)
                        {
                            selectMacroItem(ParentNode_EditMacros.GetChild(ParentNode_EditMacros.childCount - 1), true);
                        }
                    }

                });
                Button Btn_Cancel = Canvas_NewAction.Find("top/Btn_Cancel").GetComponent<Button>();
                Btn_Cancel.onClick.AddListener(() =>
                {
                    UnityEngine.Debug.Log("返回");
                    showAddView(false);
                });

                InputField MacroCircleTimes = Canvas_NewAction.Find("zijuji/A/InputCount").GetComponent<InputField>();
                Button Btn_MacroCircleAdd = Canvas_NewAction.Find("zijuji/A/Btn_Add").GetComponent<Button>();
                Button Btn_MacroCircleReduce = Canvas_NewAction.Find("zijuji/A/Btn_Reduce").GetComponent<Button>();

                // Repeat-count buttons act only on a child-macro item. Reduce never goes below 1:
                // 3 becomes 2, and 1 stays 1.
                Btn_MacroCircleAdd.onClick.AddListener(() => {
                    if (mActionInfo.Type == StructActionInfo.ActionType.ChildMacro)
                    {
                        mActionInfo.CastTime++;
                        MacroCircleTimes.text = mActionInfo.CastTime.ToString();
                    }
                });

                Btn_MacroCircleReduce.onClick.AddListener(() => {
                    if (mActionInfo.Type == StructActionInfo.ActionType.ChildMacro)
                    {
                        mActionInfo.CastTime = mActionInfo.CastTime - 1 > 1 ? mActionInfo.CastTime - 1 : 1;
                        MacroCircleTimes.text = mActionInfo.CastTime.ToString();
                    }
                });

                Button Btn_DelayAdd = delayed.Find("A/Btn_Add").GetComponent<Button>();
                Button Btn_DelayReduce = delayed.Find("A/Btn_Reduce").GetComponent<Button>();

                // Delay buttons step by 100 from the current field text. Reduce subtracts only
                // when the value is above 100: 150 becomes 50, and 80 stays 80.
                Btn_DelayAdd.onClick.AddListener(() => {
                    if (mActionInfo.Type == StructActionInfo.ActionType.DelayTime)
                    {
                        int delayt = int.Parse(DelayTime.text) + 100;
                        mActionInfo.CastTime = delayt;
                        DelayTime.text = delayt.ToString();
                    }
                });

                Btn_DelayReduce.onClick.AddListener(() => {
                    if (mActionInfo.Type == StructActionInfo.ActionType.DelayTime)
                    {
                        int delayt = int.Parse(DelayTime.text);
                        if (delayt > 100)
                        {
                            delayt -= 100;
                        }
                        mActionInfo.CastTime = delayt;
                        DelayTime.text = delayt.ToString();
                    }
                });

                Button btnPlayMacro = Canvas_EditMacro.Find("Board/Btn_Play").GetComponent<Button>();
                // Play toggles playback of the whole macro. The callback reports each item index
                // as it starts. A new index of 0 or more highlights that tile and fills its panel.
                // An index of -1 means playback finished: the play sprite is reset and the servo
                // info re-read. A second press interrupts playback.
                btnPlayMacro.onClick.AddListener(() => {
                    Action<int> backFunc = (obj)=> {

                        if (!mRobot.GetComponent<RunMacroAction>().isRunning())
                        {
                            btnPlayMacro.GetComponent<Image>().sprite = btnPlayMacro.GetComponent<Button>().spriteState.pressedSprite;
                            mRunMacroItemCount = -1;
                            mRobot.GetComponent<RunMacroAction>().runMacroForBack(mMi, bRealTime, (count) => {
                                Debug.Log("播放巨集回调：" + count);
                                if (count >= 0 && mRunMacroItemCount != count)
                                {
                                    mRunMacroItemCount = count;
                                    // highLightMacroItem also makes this tile mSelectMacroItem, so
                                    // the type checks below refer to the item now playing.
                                    highLightMacroItem(ParentNode_EditMacros.GetChild(count));
                                    mSelectView.clearActionSelectIDs();
                                    if (mSelectMacroItem.GetComponent<MacroItem>().mType == 0)
                                    {
                                        initActionInfo();
                                        mBtn_tongbu.enabled = true;
                                        mBtn_tongbu.GetComponent<Image>().sprite = mBtn_tongbu.spriteState.highlightedSprite;
                                        Project.ProjectInfo.ActionInfo ai = mPi.findActionByActionID(mSelectMacroItem.GetComponent<MacroItem>().mValue);
                                        for (int i = 0; i < ai.moves.Count; i++)
                                        {
                                            Project.ProjectInfo.ServoMove sm = ai.moves[i];
                                            mSelectView.selectActionItem(sm.servoID, true);
                                        }
                                    }
                                    else if (mSelectMacroItem.GetComponent<MacroItem>().mType == 1)
                                    {
                                        initDelayInfo();
                                        mBtn_tongbu.enabled = false;
                                        mBtn_tongbu.GetComponent<Image>().sprite = mBtn_tongbu.spriteState.disabledSprite;
                                        mRobot.resetSelectView();
                                        mRobot.setAllActionSelected();
                                    }
                                    else if (mSelectMacroItem.GetComponent<MacroItem>().mType == 2)
                                    {
                                        initMacroInfo();
                                        mBtn_tongbu.enabled = false;
                                        mBtn_tongbu.GetComponent<Image>().sprite = mBtn_tongbu.spriteState.disabledSprite;
                                        mRobot.resetSelectView();
                                        mRobot.setAllActionSelected();
                                    }
                                    mRobot.updateSelectActionServos(mSelectView.getAllActionSelectServoIDs());
                                }
                                else if (count == -1)
                                {
                                    btnPlayMacro.GetComponent<Image>().sprite = btnPlayMacro.GetComponent<Button>().spriteState.disabledSprite;
                                    mRobot.initServoInfoByServoIDs();
                                }
                            });
                        }
                        else
                        {
                            mRobot.GetComponent<RunMacroAction>().interruptibleRunning();
                            btnPlayMacro.GetComponent<Image>().sprite = btnPlayMacro.GetComponent<Button>().spriteState.disabledSprite;
                        }
                    };
                    backFunc(1);
                });
            }
            #endregion
        }

        // Sync writes the servos currently selected, with their angles and times, into the edited
        // or selected action.
        if (mBtn_tongbu) {
            mBtn_tongbu.onClick.AddListener(() => {
                saveAction();
            });
        }

        Button btnRealTime = Canvas_EditMacro.Find("EditMenu/Btn_RealTime").GetComponent<Button>();
        Button btnSearch = Canvas_EditMacro.Find("EditMenu/Btn_Search").GetComponent<Button>();
        // Search is ignored during playback. Without a connection it shows a warning; otherwise it
        // queries the servo list and servo 255. When the AllServoInfo reply arrives, each servo's
        // angleCorrection is added to its angle and the robot is redrawn.
        btnSearch.onClick.AddListener(() => {
            if (mRobot.GetComponent<RunMacroAction>().isRunning())
            {
                return;
            }
            if (BLEScript.getInstance().getConnectedBLEItem() == null)
            {
                Warnning warn = this.GetComponent<Warnning>();
                warn.showWarning("Prefabs/Warnning/ConnectWarnning");
                warn.setBtnClickBack((int obj) =>
                {
                    warn.hideWarnning();
                });
            }
            else
            {
                BLESender.getInstance().QueryServoListRequest();
                BLESender.getInstance().QueryServoRequest(255);
                BLEHandler.getInstance().setReceiveDataBackFunction((commondID) =>
                {
                    if (commondID == (int)ReceiveData.ReceiveType.AllServoInfo)
                    {
                        for (int i = 0; i < mPi.servos.Count; i++)
                        {
                            Project.ProjectInfo.ServoInfo si = mPi.servos[i];
                            si.angle = si.angle + si.angleCorrection;
                        }
                        mRobot.pudateAll();
                    }
                });
            }
        });
        // Toggles real-time mode and locks or unlocks all servos to match. When it is turned on
        // with a tile selected, action and delay tiles send the current pose and a child macro is
        // replayed. In action mode the edited action is synced; otherwise the pose is sent.
        // Turning it off unlocks the servos through the robot.
        btnRealTime.onClick.AddListener(() =>
        {
            bRealTime = !bRealTime;
            if (bRealTime)
            {
                btnRealTime.GetComponent<Image>().sprite = btnRealTime.GetComponent<Button>().spriteState.highlightedSprite;
                Debug.Log("启动实时");
            }
            else
            {
                btnRealTime.GetComponent<Image>().sprite = btnRealTime.GetComponent<Button>().spriteState.disabledSprite;
                Debug.Log("关闭实时");
            }

            mPi.setAllServosLock(bRealTime);
            mRobot.setRealTime(bRealTime);

            if (mSelectMacroItem != null && bRealTime)
            {
                if (mSelectMacroItem.GetComponent<MacroItem>().mType == 0) //动作
                {
                    mRobot.sendRealTime();
                }
                else if (mSelectMacroItem.GetComponent<MacroItem>().mType == 1) //延时
                {
                    mRobot.sendRealTime();
                }
                else if (mSelectMacroItem.GetComponent<MacroItem>().mType == 2) //巨集
                {
                    int ii = mSelectMacroItem.GetComponent<MacroItem>().mValue;
                    Project.ProjectInfo.MacroInfo smi = mPi.findMacroByMacroID(ii);
                    mRobot.GetComponent<RunMacroAction>().runMacroForBack(smi, bRealTime, (a)=> {
                    });
                }
            }
            else if (isEditAction())
            {
                if (bRealTime)
                {
                    syncActionToDevice(beEditActionID);
                }
            }
            else
            {
                if (bRealTime)
                {
                    mRobot.sendRealTime();
                }
            }
            if (!bRealTime)
            {

                mRobot.setAllServosLock(false, null, true);
            }

            mRobot.initServoInfoByServoIDs();
        });

        inputManager();

        // Starts with the add panel hidden, so the edit canvas and 3D camera are visible.
        showAddView(false);

        initDataListEdit();

        _PublicInterface = GetComponent<PublicInterface>();

        // Replaces every listener on each child button named Btn_Back. Back unlocks the servos,
        // clears the 3D selection and moves the camera viewport to 0,0 before the screenshot. It
        // then saves the project, passes 0 (action) or 1 (macro) to the previous scene and loads
        // that scene.
        Button[] Btns = gameObject.GetComponentsInChildren<Button>();
        for (int i = 0; i < Btns.Length; i++)
        {
            if (Btns[i].name == "Btn_Back")
            {
                Btns[i].onClick.RemoveAllListeners();
                Btns[i].onClick.AddListener(() =>
                {
                    Action<int> backFunc = (obj) => {
                        setAllServoLockEX(false, null);
                        GameObject robot = GameObject.FindWithTag("Robot");
                        Robot3D robot3d = robot.GetComponent<Robot3D>();
                        robot3d.cleanAllSelectItem();
                        Rect rect = Cam3D.GetComponent<Camera>().rect;
                        rect.x = 0;
                        rect.y = 0;
                        Cam3D.GetComponent<Camera>().rect = rect;

                        MyCaptureScreenshot sc = this.gameObject.GetComponent<MyCaptureScreenshot>();
                        if (!isEditAction())
                        {
                            sc.MacroScreenShot(mPi.projectID, mMi.macroID);
                        }
                        else
                        {
                            sc.ActionScreenShot(mPi.projectID, beEditActionID);
                        }

                        UserData ud = UserData.getInstance();
                        ud.saveProjectInfo(mPi);

                        Cam3D.GetComponent<Camera>().rect = rect;
                        PublicInterface.passParam.paramInt.Clear();

                        if (isEditAction())
                        {
                            PublicInterface.passParam.paramInt.Add(0);
                        }
                        else
                        {
                            PublicInterface.passParam.paramInt.Add(1);
                        }

                        string sceneName = RuntimeInfos.GetInstance().BackToLastScene();


                        UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
                    };
                    backFunc(0);

                });
            }
        }

        sw.Stop();
        UnityEngine.Debug.Log(string.Format("total: {0} ms", sw.ElapsedMilliseconds));
    }

    /// <summary>
    /// Turns each stored MacroItem into a display record. Actions look up their name and total use
    /// time. Delays use the localized "Delay" name and codeID as the length. Child macros use their
    /// name and repeat count. A type of -1 becomes None and is later dropped by showMacroItem.
    /// </summary>
    void initMacroItemData() {
        ScrollViewGameObjectList_EditMacros.Clear();

        for (int i = 0; i < mMi.items.Count; i++)
        {

            Project.ProjectInfo.MacroItem mitem = mMi.items[i];

            StructActionInfo si = new StructActionInfo();
            si.Type = (StructActionInfo.ActionType)mitem.type;
            si.Scale = mitem.scale;
            if (si.Type == StructActionInfo.ActionType.Action)
            {
                si.ID = mitem.codeID;
                Project.ProjectInfo.ActionInfo ai = mPi.findActionByActionID(mitem.codeID);
                si.Name = ai.name;
                si.CastTime = mPi.getActionUseTime(ai.actionID);
            }
            else if (si.Type == StructActionInfo.ActionType.DelayTime)
            {
                si.Name = CSVManger.GetInstance().GetStringByKey("Delay");
                si.CastTime = mitem.codeID;
            }
            else if (si.Type == StructActionInfo.ActionType.ChildMacro)
            {
                si.ID = mitem.codeID;
                Project.ProjectInfo.MacroInfo mi = mPi.findMacroByMacroID(mitem.codeID);
                si.Name = mi.name;
                si.CastTime = mitem.count;
            }
            ScrollViewGameObjectList_EditMacros.Add(si);
        }
    }

    /// <summary>
    /// Applies the lock state to all servos, then shows "ON" or "OFF" on the Locking row of the
    /// servo info panel.
    /// </summary>
    void setAllServoLockEX(bool bLock, System.Action<int> back) {

        setAllServosLock(bLock, back, true);
        Transform IColor = Canvas_EditMacro.Find("DataList/Image/Infos/ServoInfo/Viewport/Content");

        //设置选中选择按钮
        Transform TTm = IColor.Find("Locking");
        TTm.Find("Button").Find("Text").GetComponent<Text>().text = bLock ? "ON" : "OFF";
    }

    //设置脱机输入框实时更新
    private void inputManager()
    {
        if (isEditAction())
        {
            return;
        }
        InputField[] iiArr = { Canvas_NewAction.Find("NewAction/A/InputName").GetComponent<InputField>(), Canvas_NewAction.Find("Action/A/InputName").GetComponent<InputField>(),
        Canvas_NewAction.Find("zijuji/A/InputName").GetComponent<InputField>() };
        foreach (InputField input in iiArr)
        {
            input.onEndEdit.AddListener((arg0) =>
            {
                mActionInfo.Name = input.text;
            });
        }

        InputField[] iiArr1 = { Canvas_NewAction.Find("NewAction/A/InputTime").GetComponent<InputField>(), Canvas_NewAction.Find("Action/A/InputTime").GetComponent<InputField>(),
        Canvas_NewAction.Find("zijuji/A/InputCount").GetComponent<InputField>() };
        foreach (InputField input in iiArr1)
        {
            input.onEndEdit.AddListener((arg0) =>
            {
                if (input.name == "InputCount" && arg0 == "0")
                {
                    arg0 = "1";
                    input.text = arg0;
                }
                mActionInfo.CastTime = int.Parse(input.text);
            });
        }
    }

    /// <summary>
    /// Shows the panel at the same index as the pressed tab and makes that tab non-interactable,
    /// while the other tabs are re-enabled. For the NewAction tab it prefills the next free action
    /// name from UserData.
    /// </summary>
    private void selectAddItemBtn(Button btn)
    {

        Transform[] trs = new Transform[4]
            {Canvas_NewAction.Find("NewAction"), Canvas_NewAction.Find("Action"),
                Canvas_NewAction.Find("delayed"), Canvas_NewAction.Find("zijuji")};
        Button[] btns = new Button[4]
        {Canvas_NewAction.Find("FourBtn/Btn_NewAction").GetComponent<Button>(), Canvas_NewAction.Find("FourBtn/Btn_ActionSelect").GetComponent<Button>(),
                Canvas_NewAction.Find("FourBtn/Btn_delayed").GetComponent<Button>(), Canvas_NewAction.Find("FourBtn/Btn_zijuji").GetComponent<Button>()};

        for (int i = 0; i < 4; i++)
        {
            trs[i].gameObject.SetActive(btn == btns[i]);
            btns[i].interactable = !(btn == btns[i]);
        }
        bNewAction = (btn == btns[0]);

        if (bNewAction)
        {
            string nextName = UserData.getInstance().getNextActionName(mPi);
            trs[0].Find("A/InputName/").GetComponent<InputField>().text = nextName;
        }
    }

    /// <summary>
    /// The target is the edited action in action mode, or else the selected tile if it is an
    /// action. An ID of 0 skips the write. The action's moves are replaced with one move per
    /// selected servo, copying its current angle and time. The tile time is then refreshed and the
    /// project saved.
    /// </summary>
    void saveAction()
    {
        int actionID = 0;
        if (isEditAction() && bCanEditAction)
        {
            actionID = beEditActionID;
        }
        else if(mSelectMacroItem != null && mSelectMacroItem.GetComponent<MacroItem>().mType == 0)//保存：只保存动作
        {
            actionID = mSelectMacroItem.GetComponent<MacroItem>().mValue;
        }
        if(actionID > 0)
        {
            Project.ProjectInfo.ActionInfo ai = mPi.findActionByActionID(actionID);
            if (ai != null)
            {
                ai.moves.Clear();
                List<int> sis = mSelectView.getAllActionSelectServoIDs();
                for (int i = 0; i < sis.Count; i++)
                {
                    Project.ProjectInfo.ServoInfo info = mPi.getServoByServoID(sis[i]);
                    Project.ProjectInfo.ServoMove sm = new Project.ProjectInfo.ServoMove();
                    sm.servoID = info.servoID;
                    sm.angle = info.angle;
                    sm.useTime = info.useTime;
                    ai.moves.Add(sm);
                }
            }
        }
        updateMacroItemActionTime();
        UserData.getInstance().saveProjectInfo(mPi);
    }

    /// <summary>
    /// In macro mode the add panel copies the edit canvas's RectTransform, so it covers the same
    /// area. The edit canvas and 3D camera are hidden while the panel is shown.
    /// </summary>
    private void showAddView(bool show)
    {
        if(!isEditAction())
        {
            Canvas_NewAction.gameObject.SetActive(show);
            if (show)
            {
                Canvas_NewAction.GetComponent<RectTransform>().anchoredPosition3D = Canvas_EditMacro.GetComponent<RectTransform>().anchoredPosition3D;
                Canvas_NewAction.GetComponent<RectTransform>().sizeDelta = Canvas_EditMacro.GetComponent<RectTransform>().sizeDelta;
                Canvas_NewAction.GetComponent<RectTransform>().localScale = Canvas_EditMacro.GetComponent<RectTransform>().localScale;
                Canvas_NewAction.GetComponent<RectTransform>().anchoredPosition3D = Canvas_EditMacro.GetComponent<RectTransform>().anchoredPosition3D;
                Canvas_NewAction.GetComponent<RectTransform>().pivot = Canvas_EditMacro.GetComponent<RectTransform>().pivot;
            }
        }
        
        Canvas_EditMacro.gameObject.SetActive(!show);
        Cam3D.gameObject.SetActive(!show);


        if (show && !isEditAction())
        {
            Button BtnAction = Canvas_NewAction.Find("FourBtn/Btn_ActionSelect").GetComponent<Button>();
            BtnAction.onClick.Invoke();
        }

        if (mBG != null && mBG.Length == 2)
        {
            if (mBG[0] != null)
            {
                mBG[0].gameObject.SetActive(!show);
            }
            if (mBG[1] != null)
            {
                mBG[1].gameObject.SetActive(show);
            }
        }

    }

    /// <summary>
    /// Asks the robot, by message, to redraw from the current ServoInfo values, then refreshes the
    /// servo info display.
    /// </summary>
    private void updateServo3D()
    {
        mRobot.SendMessage("updateServo");
        initServoInfo();
    }

    /// <summary>
    /// Destroy takes effect only at the end of the frame, so DetachChildren is needed to bring
    /// childCount to 0 at once. New tiles take their x position and mChildIndex from childCount.
    /// Entries of type None are skipped.
    /// </summary>
    void showMacroItem()
    {
        _PublicInterface = GetComponent<PublicInterface>();
        ParentNode_EditMacros = Canvas_EditMacro.Find("Board/Scroll View/Viewport/Content");
        for (int i = 0; i < ParentNode_EditMacros.childCount; i++)
        {
            GameObject go = ParentNode_EditMacros.GetChild(i).gameObject;
            GameObject.Destroy(go);
        }
        ParentNode_EditMacros.DetachChildren();

        Vector2 CC = ParentNode_EditMacros.GetComponent<RectTransform>().sizeDelta;
        CC.x = 30;
        ParentNode_EditMacros.GetComponent<RectTransform>().sizeDelta = CC;

        List<StructActionInfo> ScrollViewGameObjectListTEMP = new List<StructActionInfo>(ScrollViewGameObjectList_EditMacros);

        ScrollViewGameObjectList_EditMacros.Clear();

        for (int i = 0; i < ScrollViewGameObjectListTEMP.Count; i++)
        {
            if (ScrollViewGameObjectListTEMP[i].Type != StructActionInfo.ActionType.None)
            {
                ScrollViewAddNewOBJ_EditMacros(ScrollViewGameObjectListTEMP[i]);
            }
        }
    }

    /// <summary>
    /// The selected tile's mChildIndex is used as the index into mMi.items. For an action it
    /// refreshes the tile label with the recomputed use time, which is needed after saveAction
    /// changes the moves.
    /// </summary>
    void updateMacroItemActionTime()
    {
        if (mSelectMacroItem != null)
        {
            MacroItem mpc = mSelectMacroItem.GetComponent<MacroItem>();
            Project.ProjectInfo.MacroItem mitem = mMi.items[mpc.mChildIndex];
            if (mitem.type == (int)StructActionInfo.ActionType.Action)
            {
                Project.ProjectInfo.ActionInfo ai = mPi.findActionByActionID(mitem.codeID);
                StructActionInfo si = new StructActionInfo();
                si.Type = StructActionInfo.ActionType.Action;
                si.Name = ai.name;
                si.CastTime = mPi.getActionUseTime(ai.actionID);
                si.ID = ai.actionID;
                si.Scale = mitem.scale;
                initMacroItemInfo(mSelectMacroItem.gameObject, si);
            }
        }
    }

    /// <summary>
    /// Rebuilds the row and re-selects the tile at the old index when it still exists, otherwise
    /// the first tile. For example, with the third of three tiles selected, deleting it leaves 2
    /// tiles, which is not more than index 2, so tile 0 is selected. With no tiles, the robot
    /// selection is reset.
    /// </summary>
    private void UpdateScrollView_EditMacros(bool update = true)
    {
        int oldSelectIndex = 0;
        if (mSelectMacroItem != null)
        {
            oldSelectIndex = mSelectMacroItem.GetComponent<MacroItem>().mChildIndex;
        }

        initMacroItemData();
        showMacroItem();

        mSelectMacroItem = null;
        showInfosByType(SelectItemType.SelectItemTypeNone);

        if (ParentNode_EditMacros.childCount > oldSelectIndex)
        {
            selectMacroItem(ParentNode_EditMacros.GetChild(oldSelectIndex), update);
        }
        else if (ParentNode_EditMacros.childCount > 0)
        {
            selectMacroItem(ParentNode_EditMacros.GetChild(0), update);
        }
        else
        {
            mRobot.resetSelectView();
            mRobot.setAllActionSelected();
            updateServo3D();
        }
    }

    /// <summary>
    /// mValue holds the delay length for a delay tile and the action or macro ID otherwise. mCount
    /// is set only for child macros. The second label shows "(Times)" for child macros and "(ms)"
    /// for everything else.
    /// </summary>
    void initMacroItemInfo(GameObject item, StructActionInfo info)
    {
        MacroItem mpc = item.GetComponent<MacroItem>();
        if (mpc == null)
        {
            mpc = item.AddComponent<MacroItem>();
        }

        mpc.name = info.Name;
        mpc.mType = (int)info.Type;
        mpc.mScale = info.Scale;
        mpc.mScrollView = Canvas_EditMacro.Find("Board/Scroll View").GetComponent<ScrollRect>();
        if (info.Type == StructActionInfo.ActionType.DelayTime)
        {
            mpc.mValue = info.CastTime;
        }
        else
        {
            mpc.mValue = info.ID;
            if (info.Type == StructActionInfo.ActionType.ChildMacro)
            {
                mpc.mCount = info.CastTime;
            }
        }

        item.transform.Find("Text").GetComponent<Text>().text = info.Name;
        if (info.Type == StructActionInfo.ActionType.ChildMacro)
        {
            item.transform.Find("Text2").GetComponent<Text>().text = info.CastTime.ToString() + "(Times)";
        }
        else
        {
            item.transform.Find("Text2").GetComponent<Text>().text = info.CastTime.ToString() + "(ms)";
        }
    }

    /// <summary>
    /// Tiles sit 110 units apart starting at 65: tile 0 at 65, tile 1 at 175. mChildIndex is
    /// childCount - 1 after the new tile is parented. Clicking a tile stops playback, resets the
    /// play sprite and selects the tile.
    /// </summary>
    public void ScrollViewAddNewOBJ_EditMacros(StructActionInfo info)
    {
        Vector3 position = new Vector3(65 + ParentNode_EditMacros.childCount * 110, 0, 0);

        prefab_EditMacros = prefabTypes_EditMacros[(int)info.Type];
        GameObject NewObj = _PublicInterface.ScrollViewController(ParentNode_EditMacros, new Vector2(110, 0), prefab_EditMacros, position);

        NewObj.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

        initMacroItemInfo(NewObj, info);
        NewObj.GetComponent<MacroItem>().mChildIndex = ParentNode_EditMacros.childCount - 1;
        NewObj.GetComponent<Button>().onClick.AddListener(() => {
            if (mRobot.GetComponent<RunMacroAction>().isRunning())
            {
                mRobot.GetComponent<RunMacroAction>().interruptibleRunning();
            }
            Button btnPlayMacro = Canvas_EditMacro.Find("Board/Btn_Play").GetComponent<Button>();
            btnPlayMacro.GetComponent<Image>().sprite = btnPlayMacro.GetComponent<Button>().spriteState.disabledSprite;
            selectMacroItem(NewObj.transform, true);
        });

        NewObj.GetComponent<MacroItem>().mPointerDown = (a) => {
            UnityEngine.Debug.Log("点击图标拖动");
        };
        // Long press starts a drag. Re-parenting moves the tile to the last sibling so it draws
        // above the others; its position is then restored and it grows to 120.
        NewObj.GetComponent<MacroItem>().mPointerLong = (a) => {
            selectMacroItem(NewObj.transform, true);
            mMoveMacroItem = NewObj;
            mMoveItemIndex = getMacroItemIndex(mMoveMacroItem);
            Vector3 v3 = mMoveMacroItem.GetComponent<RectTransform>().anchoredPosition3D;
            mMoveMacroItem.transform.SetParent(null);
            mMoveMacroItem.transform.SetParent(ParentNode_EditMacros);
            mMoveMacroItem.GetComponent<RectTransform>().anchoredPosition3D = v3;
            mMoveMacroItem.GetComponent<RectTransform>().sizeDelta = new Vector2(120, 120);
        };
        // Drop: the tile's current slot comes from its x position. replaceMacroItem rewrites
        // mMi.items in mChildIndex order, the row is rebuilt, and the rebuilt tile in that slot
        // animates from the drop point into place.
        NewObj.GetComponent<MacroItem>().mPointerUp = (a) => {
            if (mMoveMacroItem != null)
            {
                mMoveItemIndex = getMacroItemIndex(mMoveMacroItem);
                Vector3 fromV3 = mMoveMacroItem.GetComponent<RectTransform>().anchoredPosition3D;
                mMoveMacroItem.GetComponent<MacroItem>().moveToPosition(mMoveItemIndex * 110 + 65, 300);
                mMoveMacroItem.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);

                mMoveMacroItem = null;
                replaceMacroItem();
                UpdateScrollView_EditMacros();

                selectMacroItem(mMoveItemIndex);
                Vector3 v3 = mSelectMacroItem.GetComponent<RectTransform>().anchoredPosition3D;
                mSelectMacroItem.GetComponent<RectTransform>().anchoredPosition3D = fromV3;
                mSelectMacroItem.GetComponent<MacroItem>().moveToPosition(v3.x, 1000);
            }
        };
        // Edge auto-scroll while dragging. The visible width is 1280 plus the Scroll View's offset
        // difference. Each call moves the content by (1 + |len|) * 2, for example 8 units when len
        // is 3, clamped to between -(content width - visible width) and 0. The dragged tile moves
        // the opposite way, so it stays under the pointer.
        NewObj.GetComponent<MacroItem>().mMaxMinSideBack = (side, len) => {
            Vector3 underV3 = ParentNode_EditMacros.GetComponent<RectTransform>().anchoredPosition3D;
            GameObject scv = Canvas_EditMacro.Find("Board/Scroll View").gameObject;
            Vector2 min1 = scv.GetComponent<RectTransform>().offsetMin;
            Vector2 max1 = scv.GetComponent<RectTransform>().offsetMax;
            float WW = 1280 + max1.x - min1.x;

            Vector2 v2 = ParentNode_EditMacros.GetComponent<RectTransform>().sizeDelta;
            float xx = 0;
            if (side < 0)
            {
                if (underV3.x < 0)
                {
                    xx = (1 + Math.Abs(len)) * 2;
                }
            }
            else
            {
                if ((underV3.x + v2.x) > WW)
                {
                    xx = -(1 + Math.Abs(len)) * 2;
                }
            }
            float oldx = underV3.x;
            underV3.x = underV3.x + xx;
            underV3.x = Mathf.Max(underV3.x, -(v2.x - WW));
            underV3.x = Mathf.Min(underV3.x, 0);
            xx = underV3.x - oldx;
            Vector3 v3 = mMoveMacroItem.GetComponent<RectTransform>().anchoredPosition3D;
            v3.x = v3.x - xx;
            mMoveMacroItem.GetComponent<RectTransform>().anchoredPosition3D = v3;
            ParentNode_EditMacros.GetComponent<RectTransform>().anchoredPosition3D = underV3;
        };
    }

    /// <summary>
    /// Returns the list position of the tile whose mChildIndex equals childindex, or -1 if none
    /// matches.
    /// </summary>
    int getItemIndexInArrayByChildIndex(List<GameObject> arr, int childindex)
    {
        for (int i = 0; i < arr.Count; i++)
        {
            GameObject go = arr[i];
            if (go.GetComponent<MacroItem>().mChildIndex == childindex)
            {
                return i;
            }
        }
        Debug.Log("出错了......");
        return -1;
    }

    /// <summary>
    /// Detaches all tiles, then re-attaches them in mChildIndex order 0..n-1 and rebuilds mMi.items
    /// from each tile's fields, so the tile order and the data order match again. This needs
    /// mChildIndex values covering 0..n-1 once each, which Update keeps during a drag. Only child
    /// macros copy count.
    /// </summary>
    void replaceMacroItem()
    {
        List<GameObject> gos = new List<GameObject>();

        while (ParentNode_EditMacros.childCount > 0)
        {
            GameObject go = ParentNode_EditMacros.GetChild(0).gameObject;
            gos.Add(go);
            ParentNode_EditMacros.GetChild(0).SetParent(null);
        }
        mMi.items.Clear();

        for (int i = 0; i < gos.Count; i++)
        {
            int ii = getItemIndexInArrayByChildIndex(gos, i);
            gos[ii].transform.SetParent(ParentNode_EditMacros);

            Project.ProjectInfo.MacroItem mitem = new Project.ProjectInfo.MacroItem();
            mitem.type = gos[ii].GetComponent<MacroItem>().mType;
            mitem.codeID = gos[ii].GetComponent<MacroItem>().mValue;
            mitem.scale = gos[ii].GetComponent<MacroItem>().mScale;
            if(mitem.type == 2)
            {
                mitem.count = gos[ii].GetComponent<MacroItem>().mCount;
            }
            mMi.items.Add(mitem);
        }
        mPi.updateMacroParent();
        mPi.updateMacroUseTime();
        UserData.getInstance().saveProjectInfo(mPi);
    }

    /// <summary>
    /// During a drag, when the dragged tile's slot changes, it takes the new index. The others are
    /// renumbered in sibling order, skipping that slot, and animated to 65 + 110 × slot. Example:
    /// tiles A B C D with A moved to slot 2 give B = 0, C = 1, A = 2, D = 3.
    /// </summary>
    void Update()
    {
        if (mMoveMacroItem != null)
        {
            int index = getMacroItemIndex(mMoveMacroItem);
            if (index != mMoveItemIndex)
            {
                mMoveMacroItem.GetComponent<MacroItem>().mChildIndex = index;
                int j = 0;
                for (int i = 0; i < ParentNode_EditMacros.childCount; i++)
                {
                    Transform tran = ParentNode_EditMacros.GetChild(i);
                    if (tran.gameObject == mMoveMacroItem)
                    {
                        continue;
                    }
                    if (j == index)
                    {
                        j++;
                    }
                    tran.GetComponent<MacroItem>().mChildIndex = j;
                    tran.GetComponent<MacroItem>().moveToPosition(j * 110 + 65, 300);
                    j++;
                }
                mMoveItemIndex = index;
            }
        }
    }

    /// <summary>
    /// The x position is cast to int before dividing by 110 and clamped to 0..childCount-1. For
    /// example, x = 240 gives slot 2, and x = -200 gives -1, clamped to 0.
    /// </summary>
    int getMacroItemIndex(GameObject item)
    {
        Vector3 v3 = item.GetComponent<RectTransform>().anchoredPosition3D;
        int index = Mathf.Min((int)v3.x / 110, ParentNode_EditMacros.childCount - 1);
        index = Mathf.Max(index, 0);
        return index;
    }

    /// <summary>
    /// Sibling position of the selected tile under the content node, or -1 when nothing is
    /// selected.
    /// </summary>
    int getSelectMacroIndex()
    {
        Transform parent = Canvas_EditMacro.Find("Board/Scroll View/Viewport/Content");
        for (int i = 0; i < parent.childCount; i++)
        {
            if (mSelectMacroItem == parent.GetChild(i))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Stops any playback first. An action tile loads its moves into the servo infos and selection,
    /// enables sync, sends the pose in real-time mode and redraws when update is true. Delay and
    /// child-macro tiles disable sync and select all servos, and a child macro is also previewed.
    /// Finally the tile is highlighted and the selection passed to the robot.
    /// </summary>
    void selectMacroItemEX(Transform item, bool update)
    {
        if (mSelectMacroItem != item)
        {
            mSelectMacroItem = item;
        }

        mRobot.GetComponent<RunMacroAction>().interruptibleRunning();

        MacroItem mic = item.GetComponent<MacroItem>();
        if (mic.mType == 0) //动作
        {
            mSelectView.clearActionSelectIDs();
            mBtn_tongbu.enabled = true;
            mBtn_tongbu.GetComponent<Image>().sprite = mBtn_tongbu.spriteState.highlightedSprite;
            Project.ProjectInfo.ActionInfo ai = mPi.findActionByActionID(mic.mValue);
            for (int i = 0; i < ai.moves.Count; i++)
            {
                Project.ProjectInfo.ServoMove sm = ai.moves[i];
                Project.ProjectInfo.ServoInfo info = mPi.getServoByServoID(sm.servoID);
                info.angle = sm.angle;
                info.useTime = sm.useTime;
                mSelectView.selectActionItem(sm.servoID, true);
            }
            if (bRealTime)
            {
                syncActionToDevice(ai.actionID);
            }
            if (update)
            {
                updateServo3D();
            }
            initActionInfo();
        }
        else if (mic.mType == 1)  //延时
        {
            mBtn_tongbu.enabled = false;
            mBtn_tongbu.GetComponent<Image>().sprite = mBtn_tongbu.spriteState.disabledSprite;
            mRobot.setAllActionSelected();
            initDelayInfo();
        }
        else if (mic.mType == 2) //巨集
        {
            mBtn_tongbu.enabled = false;
            mBtn_tongbu.GetComponent<Image>().sprite = mBtn_tongbu.spriteState.disabledSprite;
            mRobot.setAllActionSelected();
            initMacroInfo();

            int ii = mic.mValue;
            Project.ProjectInfo.MacroInfo smi = mPi.findMacroByMacroID(ii);
            mRobot.GetComponent<RunMacroAction>().runMacroForBack(smi, bRealTime, (a)=> {
            });

        }
        highLightMacroItem(mSelectMacroItem);
        

        mRobot.updateSelectActionServos(mSelectView.getAllActionSelectServoIDs());
    }

    /// <summary>
    /// Shows the highlighted sprite on this tile and the disabled sprite on all others. It then
    /// scrolls the content so the tile stays at least half a tile (55) inside the view. Example:
    /// view width 800, tile x 65 and content x -100 give -35, which is below 55, so the content
    /// shifts by 90 to -10.
    /// </summary>
    void highLightMacroItem(Transform item)
    {
        mSelectMacroItem = item;
        Transform parent = Canvas_EditMacro.Find("Board/Scroll View/Viewport/Content");
        float ww = 110;
        int i2 = 0;
        Transform trans2 = null;
        for (int i = 0; i < parent.transform.childCount; i++)
        {
            Transform trans = parent.transform.GetChild(i);
            if (trans == item)
            {
                i2 = i;
                trans2 = trans;
                SpriteState s = trans.GetComponent<Button>().spriteState;
                trans.GetComponent<Image>().sprite = s.highlightedSprite;
            }
            else
            {
                SpriteState s = trans.GetComponent<Button>().spriteState;
                trans.GetComponent<Image>().sprite = s.disabledSprite;
            }
        }

        if (trans2 != null)
        {
            Transform tran = Canvas_EditMacro.Find("Board/Scroll View");
            Rect rec = tran.GetComponent<RectTransform>().rect;
            Vector3 v3 = parent.GetComponent<RectTransform>().anchoredPosition3D;

            Vector3 v31 = trans2.GetComponent<RectTransform>().anchoredPosition3D;
            float x1 = 0;
            if (v31.x + v3.x < ww / 2)
            {
                x1 = ww / 2 - (v31.x + v3.x);
            }
            else if (v31.x + v3.x > rec.width - ww / 2)
            {
                x1 = rec.width - ww / 2 - (v31.x + v3.x);
            }
            v3.x = v3.x + x1;
            parent.GetComponent<RectTransform>().anchoredPosition3D = v3;
        }
    }

    void toSetServoDark(int line, int index, int dark)
    {
        int[] tempI = new int[3];
        tempI[0] = line;
        tempI[1] = index;
        tempI[2] = dark;
        if (mPi == null)
        {
            Debug.Log("toSetServoDark error1");
        }
        Project.ProjectInfo.ServoInfo info = mPi.getServoByServoID(line * 16 + index);
        if (info == null)
        {
            Debug.Log("toSetServoDark error2");
        }
        mRobot.SendMessage("setServoDark", tempI);
    }

    /// <summary>
    /// Indexes outside the current tile count are ignored.
    /// </summary>
    void selectMacroItem(int index)
    {
        Transform parent = Canvas_EditMacro.Find("Board/Scroll View/Viewport/Content");
        if (index >= 0 && index < parent.childCount)
        {
            selectMacroItem(parent.GetChild(index), true);
        }
    }

    void selectMacroItem(Transform item, bool update = true)
    {
        selectMacroItemEX(item, update);
    }

    /// <summary>
    /// Removes the item at that position in mMi.items and rebuilds the tiles, which keeps
    /// mChildIndex aligned with the list.
    /// </summary>
    public void ScrollViewDelete_EditMacros(int index)
    {
        mMi.items.RemoveAt(index);
        UpdateScrollView_EditMacros();
    }

    /// <summary>
    /// Child macros fill the "zijuji" list and actions fill the "Action" list. The list is emptied
    /// and its height reset to 26. mActionInfo becomes None so that, with an empty list, Btn_OK
    /// adds nothing; otherwise the first row is clicked automatically.
    /// </summary>
    private void UpdateScrollView_DefaultActions(StructActionInfo[] T, StructActionInfo.ActionType type)
    {
        _PublicInterface = GetComponent<PublicInterface>();

        string prefabName = "Action";
        prefabName = type == StructActionInfo.ActionType.ChildMacro ? "zijuji" : prefabName;

        ParentNode_DefaultActions = Canvas_NewAction.Find(prefabName + "/List/Scroll View/Viewport/Content");

        string prefabname = "Prefabs/EditMacro/List";
        prefab_DefaultActions = Resources.Load(prefabname);

        for (int i = 0; i < ParentNode_DefaultActions.childCount; i++)
        {
            GameObject go = ParentNode_DefaultActions.GetChild(i).gameObject;
            GameObject.Destroy(go);
        }

        ParentNode_DefaultActions.DetachChildren();//子控件从内存中卸载，因为这边改变大小重建就可以了

        Vector2 CC = ParentNode_DefaultActions.GetComponent<RectTransform>().sizeDelta;
        CC.y = 26;
        ParentNode_DefaultActions.GetComponent<RectTransform>().sizeDelta = CC;

        ScrollViewGameObjectList_DefaultActions.Clear();


        mActionInfo.Type = StructActionInfo.ActionType.None;
        NewActionInitInfoWindow = true;
        for (int i = 0; i < T.Length; i++)
        {
            ScrollViewAddNewOBJ_DefaultActions(T[i]);
        }
    }

  //动作
  private void ScrollViewAddNewOBJ_DefaultActions(StructActionInfo actioninfo)
    {
        int i = ScrollViewGameObjectList_DefaultActions.Count;
        Vector3 position = new Vector3(0, -52 - i * 78);
        Debug.Log("新元素位置 1：" + position.x + ", " + position.y);
        GameObject NewObj = _PublicInterface.ScrollViewController(ParentNode_DefaultActions, new Vector2(0, 78), prefab_DefaultActions, position);

        Debug.Log(NewObj.name + "新元素位置 2：" + NewObj.GetComponent<RectTransform>().position.x + ", " + NewObj.GetComponent<RectTransform>().position.y);
        NewObj.transform.Find("Time").GetComponent<Text>().text = actioninfo.CastTime.ToString();
        NewObj.transform.Find("Text").GetComponent<Text>().text = actioninfo.Name;

        //输入框

        string inputBoxName = "Action/A/InputName";
        string inputBoxTime = "Action/A/InputTime";

        if (actioninfo.Type == StructActionInfo.ActionType.ChildMacro)
        {
            inputBoxName = "zijuji/A/InputName";
            inputBoxTime = "zijuji/A/InputCount";

            if(actioninfo.CastTime <= 0)
            {
                actioninfo.CastTime = 1;
            }
        }

        InputField ActionName = Canvas_NewAction.Find(inputBoxName).GetComponent<InputField>();
        InputField ActionTime = Canvas_NewAction.Find(inputBoxTime).GetComponent<InputField>();

        Button btn = NewObj.GetComponent<Button>();

        btn.transform.Find("Text").GetComponent<Text>().text = actioninfo.Name;
        btn.transform.Find("Time").GetComponent<Text>().text = actioninfo.CastTime.ToString();

        // Marks this row as chosen by making it the only non-interactable one. It copies the name
        // and time into the panel inputs, or into their Text child when an input is not
        // interactable, and makes this row the pending item.
        btn.onClick.AddListener(() => {
            for (int k = 0; k < ScrollViewGameObjectList_DefaultActions.Count; k++)
            {
                Button itemBtn = ScrollViewGameObjectList_DefaultActions[k].GetComponent<Button>();
                itemBtn.interactable = true;
            }
            btn.interactable = false;

            if (ActionName.interactable == true)
            {
                ActionName.text = actioninfo.Name;
            }
            else
            {
                ActionName.gameObject.transform.Find("Text").gameObject.GetComponent<Text>().text = actioninfo.Name;
            }
            if ((ActionTime.interactable) == true)
            {
                ActionTime.text = actioninfo.CastTime.ToString();
            }
            else
            {
                ActionTime.gameObject.transform.Find("Text").gameObject.GetComponent<Text>().text = actioninfo.CastTime.ToString();
            }

            mActionInfo = actioninfo;

        });
        Debug.Log("新元素位置 3：" + NewObj.GetComponent<RectTransform>().position.x + ", " + NewObj.GetComponent<RectTransform>().position.y);
        ScrollViewGameObjectList_DefaultActions.Add(NewObj);

        if (NewActionInitInfoWindow)
        {
            NewActionInitInfoWindow = false;
            btn.onClick.Invoke();
        }
        Debug.Log("新元素位置 4：" + NewObj.GetComponent<RectTransform>().position.x + ", " + NewObj.GetComponent<RectTransform>().position.y);
    }

    /*
     * 初始化资料窗口的内容
     * */
    void initDataListEdit()
    {
        #region 选择单个舵机
        // Starts on the info tab. The Shuxing button returns to it, and the SelectServos button
        // opens the servo picker with the servo panel.
        selectScroOrShuxing(false);

        Button Btnselectscroservo = Canvas_EditMacro.Find("DataList/Shuxing").GetComponent<Button>();
        Btnselectscroservo.onClick.AddListener(() => {
            selectScroOrShuxing(false);

        });
        #endregion

        #region 属性
        Button Shuxing = Canvas_EditMacro.Find("DataList/SelectServos").GetComponent<Button>();
        Shuxing.onClick.AddListener(() => {
            showInfosByType(SelectItemType.SelectItemTypeServo);
            selectScroOrShuxing(true);
        });
        // Picking a servo on the 3D robot switches the info area to the servo panel.
        mRobot.mSelectServoBack = (line) =>
        {
            showInfosByType(SelectItemType.SelectItemTypeServo);
        };
        #endregion
    }

    /// <summary>
    /// The values 1..4 index the panel array in showInfosByType; None (0) maps to its empty first
    /// slot.
    /// </summary>
    enum SelectItemType
    {
        SelectItemTypeNone,
        SelectItemTypeServo,
        SelectItemTypeAction,
        SelectItemTypeDelay,
        SelectItemTypeMacro,
    }

    /// <summary>
    /// Activates only the panel matching the type; None shows the servo panel. If that panel was
    /// not already showing, the view also switches back to the info tab. Re-showing the visible
    /// panel leaves the current tab alone.
    /// </summary>
    void showInfosByType(SelectItemType type)
    {
        Transform[] trans = new Transform[]{ null
            , Canvas_EditMacro.Find("DataList/Image/Infos/ServoInfo")
                , Canvas_EditMacro.Find("DataList/Image/Infos/ActionInfo")
                    , Canvas_EditMacro.Find("DataList/Image/Infos/DelayInfo")
                        , Canvas_EditMacro.Find("DataList/Image/Infos/MacroInfo")
                        };

        bool bShuxing = true;
        for (int i = 1; i <= 4; i++)
        {
            if (trans[i].gameObject.activeSelf && i == (int)type)
            {
                bShuxing = false;
            }
            trans[i].gameObject.SetActive(i == (int)type);
        }
        if (type == SelectItemType.SelectItemTypeNone)
        {
            trans[1].gameObject.SetActive(true);
        }
        if (bShuxing)
        {
            selectScroOrShuxing(false);
        }
    }

    void initServoInfo()
    {
        
        mRobot.initServoInfoByServoIDs();
    }

    /// <summary>
    /// The result indexes mMi.items, so it relies on mChildIndex matching the item's list position.
    /// </summary>
    int getIndexOfSelectMacroItem()
    {
        if (mSelectMacroItem != null)
        {
            MacroItem mitem = mSelectMacroItem.GetComponent<MacroItem>();
            return mitem.mChildIndex;
        }
        return -1;
    }

    /// <summary>
    /// Shows the tile's scale. Child-macro tiles get a read-only slider. For other tiles, changes
    /// write the scale into mMi.items at the index captured here and into the selected tile.
    /// </summary>
    void initMacroItemRatio(Transform ratioItem, MacroItem mpc)
    {
        ValueSlider ow = ratioItem.GetComponent<ValueSlider>();
        ow.setValueShow(mpc.mScale);
        if (mpc.mType == 2) //巨集
        {
            ow.setInputEnable(false);
        }
        else
        {
            ow.setInputEnable(true);
            int index = mpc.mChildIndex;
            ow.setValueBack((value, isSlider) => {
                Project.ProjectInfo.MacroItem curmi = mMi.items[index];
                curmi.scale = (int)value;
                mSelectMacroItem.GetComponent<MacroItem>().mScale = curmi.scale;
            });
        }
    }

    /// <summary>
    /// The name and time listeners are added only once. Each run re-reads the current selection
    /// instead of using values captured at setup, so they follow whichever action tile is selected
    /// later.
    /// </summary>
    bool beInitActionInfo = false;
    int mEditActionID = 0;
    void initActionInfo()
    {
        if (mSelectMacroItem == null || mSelectMacroItem.GetComponent<MacroItem>().mType != 0)
        {
            return;
        }
        MacroItem mpc = mSelectMacroItem.GetComponent<MacroItem>();
        showInfosByType(SelectItemType.SelectItemTypeAction);

        mEditActionID = mpc.mValue;
        int macroIndex = getIndexOfSelectMacroItem();

        ProjectInfo.ActionInfo curai = mPi.findActionByActionID(mEditActionID);
        Transform Content = Canvas_EditMacro.Find("DataList/Image/Infos/ActionInfo/Viewport/Content");
        Transform ItemName = Content.Find("Name");
        InputField nameifd = ItemName.GetComponentInChildren<InputField>();
        nameifd.text = curai.name;
        if (!beInitActionInfo)
        {
            nameifd.onEndEdit.RemoveAllListeners();
            // Renames the action, or restores the old name when the entry is empty. It then
            // rebuilds the tiles and re-selects the same position so the label updates.
            nameifd.onEndEdit.AddListener((arg0) =>
            {
                macroIndex = getIndexOfSelectMacroItem();
                mpc = mSelectMacroItem.GetComponent<MacroItem>();
                curai = mPi.findActionByActionID(mEditActionID);
                if (arg0.Length > 0)
                {
                    curai.name = arg0;
                }
                else
                {
                    nameifd.text = curai.name;
                }
                UpdateScrollView_EditMacros();
                selectMacroItem(macroIndex);
            });
        }

        int UseTime = mPi.getActionUseTime(mEditActionID);

        Transform ItemCastTime = Content.Find("Time");
        InputField timeifd = ItemCastTime.GetComponentInChildren<InputField>();
        timeifd.text = UseTime.ToString();
        if (!beInitActionInfo)
        {
            timeifd.onEndEdit.RemoveAllListeners();
            // Applies the entered time to every selected servo, both in the action's moves and in
            // the live ServoInfo. A selected servo with no move gets a new one at its current
            // angle. An empty entry counts as 0.
            timeifd.onEndEdit.AddListener((arg0) =>
            {
                macroIndex = getIndexOfSelectMacroItem();
                mpc = mSelectMacroItem.GetComponent<MacroItem>();
                curai = mPi.findActionByActionID(mEditActionID);
                if (arg0.Length == 0)
                {
                    arg0 = "0";
                }

                List<int> sis = mSelectView.getAllActionSelectServoIDs();
                for (int i = 0; i < sis.Count; i++)
                {
                    Project.ProjectInfo.ServoInfo info = mPi.getServoByServoID(sis[i]);
                    Project.ProjectInfo.ServoMove sm = mPi.getServoMoveInActionByServoID(curai, sis[i]);
                    if (sm == null)
                    {
                        sm = new Project.ProjectInfo.ServoMove();
                        sm.servoID = info.servoID;
                        sm.angle = info.angle;
                        curai.moves.Add(sm);
                    }
                    sm.useTime = int.Parse(arg0);
                    info.useTime = int.Parse(arg0);
                }

                UpdateScrollView_EditMacros();
                selectMacroItem(macroIndex);
            });
        }

        Transform ItemRatio = Content.Find("Ratio");
        initMacroItemRatio(ItemRatio, mpc);

        publicInfosButton(Content, macroIndex);

        beInitActionInfo = true;
    }

    /// <summary>
    /// For a delay item, codeID is the delay length. An edit also updates "delaytimekey", so the
    /// next new delay starts from this value.
    /// </summary>
    bool beInitDelayInfo = false;
    void initDelayInfo()
    {
        if (mSelectMacroItem == null || mSelectMacroItem.GetComponent<MacroItem>().mType != 1)
        {
            return;
        }
        MacroItem mpc = mSelectMacroItem.GetComponent<MacroItem>();
        showInfosByType(SelectItemType.SelectItemTypeDelay);
        Transform Content = Canvas_EditMacro.Find("DataList/Image/Infos/DelayInfo/Viewport/Content");
        int macroIndex = getIndexOfSelectMacroItem();
        Project.ProjectInfo.MacroItem curmi = mMi.items[macroIndex];

        Transform ItemCastTime = Content.Find("Time");
        InputField timeifd = ItemCastTime.GetComponentInChildren<InputField>();
        timeifd.text = curmi.codeID.ToString();
        if (!beInitDelayInfo)
        {
            // The listener is added only once and re-reads the selected item each time. It
            // rebuilds the tiles and re-selects the same position afterward.
            timeifd.onEndEdit.AddListener((arg0) =>
            {
                macroIndex = getIndexOfSelectMacroItem();
                curmi = mMi.items[macroIndex];
                if (arg0.Length == 0)
                {
                    arg0 = "0";
                }
                curmi.codeID = int.Parse(arg0);

                AppData.AppUserData.setStringByKey("delaytimekey", arg0);
                UpdateScrollView_EditMacros();
                selectMacroItem(macroIndex);
            });
        }

        publicInfosButton(Content, macroIndex);

        beInitDelayInfo = true;
    }

    bool beInitMacroInfo = false;
    /// <summary>
    /// Shows and edits the child macro's repeat count; an empty entry or 0 is stored as 1. The
    /// Ratio slider is read-only here.
    /// </summary>
    void initMacroInfo()
    {
        if (mSelectMacroItem == null || mSelectMacroItem.GetComponent<MacroItem>().mType != 2)
        {
            return;
        }
        showInfosByType(SelectItemType.SelectItemTypeMacro);
        MacroItem mpc = mSelectMacroItem.GetComponent<MacroItem>();
        int macroIndex = getIndexOfSelectMacroItem();
        Project.ProjectInfo.MacroItem curmi = mMi.items[macroIndex];

        Transform Content = Canvas_EditMacro.Find("DataList/Image/Infos/MacroInfo/Viewport/Content");

        Transform Itemtime = Content.Find("Time");
        InputField timeifd = Itemtime.GetComponentInChildren<InputField>();
        timeifd.text = curmi.count.ToString();
        if (!beInitMacroInfo)
        {
            timeifd.onEndEdit.AddListener((arg0) =>
            {
                macroIndex = getIndexOfSelectMacroItem();
                curmi = mMi.items[macroIndex];
                if (arg0.Length == 0)
                {
                    arg0 = "0";
                }
                if (arg0 == "0")
                {
                    arg0 = "1";
                    timeifd.text = arg0;
                }
                curmi.count = int.Parse(arg0);
                UpdateScrollView_EditMacros();
                selectMacroItem(macroIndex);
            });
        }

        Transform ItemRatio = Content.Find("Ratio");
        initMacroItemRatio(ItemRatio, mpc);

        publicInfosButton(Content, macroIndex);

        beInitMacroInfo = true;
    }

    /// <summary>
    /// Listeners are replaced on every call, so delete and copy act on the macroIndex of the latest
    /// selection. Delete removes the item only if the index is still in range. Copy appends a
    /// duplicate: actions and child macros are copied into new project entries with new IDs, and
    /// delays copy their length. The copy is then selected and saved.
    /// </summary>
    void publicInfosButton(Transform itemParent, int macroIndex)
    {
        Button deleteBtn = itemParent.Find("Button").GetComponent<Button>();

        deleteBtn.onClick.RemoveAllListeners();
        deleteBtn.onClick.AddListener(() =>
        {
            if (mMi.items.Count > macroIndex)
            {
                mMi.items.RemoveAt(macroIndex);
                UpdateScrollView_EditMacros();
            }

        });

        Button copyBtn = itemParent.Find("BtnCopy").GetComponent<Button>();
        copyBtn.onClick.RemoveAllListeners();
        copyBtn.onClick.AddListener(() =>
        {
            if (!mRobot.GetComponent<RunMacroAction>().isRunning())
            {
                Project.ProjectInfo.MacroItem smi = new Project.ProjectInfo.MacroItem();
                Project.ProjectInfo.MacroItem resmi = mMi.items[macroIndex];
                smi.codeID = resmi.codeID;
                smi.type = resmi.type;
                smi.scale = resmi.scale;
                smi.count = resmi.count;
                smi.allTime = resmi.allTime;
                if (smi.type == 0)
                {
                    Project.ProjectInfo.ActionInfo reai = mPi.findActionByActionID(resmi.codeID);
                    Project.ProjectInfo.ActionInfo ai = mPi.copyActionInfo(reai);
                    smi.codeID = ai.actionID;
                }
                else if (smi.type == 2)
                {
                    Project.ProjectInfo.MacroInfo resmi2 = mPi.findMacroByMacroID(resmi.codeID);
                    Project.ProjectInfo.MacroInfo si = mPi.copyMacroInfo(resmi2);
                    smi.codeID = si.macroID;
                }
                mMi.items.Add(smi);

                UpdateScrollView_EditMacros();
                selectMacroItem(ParentNode_EditMacros.GetChild(ParentNode_EditMacros.childCount - 1));
                UserData.getInstance().saveProjectInfo(mPi);
            }
        });
    }

    /*控制资料列表中的资料属性还是状态栏*/
    void selectScroOrShuxing(bool bscro)
    {
        Debug.Log("selectScroOrShuxing: " + bscro);
        Button Shuxing = Canvas_EditMacro.Find("DataList/Shuxing").GetComponent<Button>();
        Button SelectServos = Canvas_EditMacro.Find("DataList/SelectServos").GetComponent<Button>();
        Transform Infos = Canvas_EditMacro.Find("DataList/Image/Infos");

        Infos.gameObject.SetActive(!bscro);
        mSelectView.gameObject.SetActive(bscro);

        if (bscro)
        {
            Shuxing.GetComponent<Image>().sprite = Shuxing.spriteState.disabledSprite;
            SelectServos.GetComponent<Image>().sprite = SelectServos.spriteState.pressedSprite;
        }
        else
        {
            Shuxing.GetComponent<Image>().sprite = Shuxing.spriteState.pressedSprite;
            SelectServos.GetComponent<Image>().sprite = SelectServos.spriteState.disabledSprite;

            initServoInfo();
        }
    }

    /// <summary>
    /// Syncs only when the selected tile is an action, using its action ID.
    /// </summary>
    public void syncActionToDevice()
    {
        if (mSelectMacroItem != null && mSelectMacroItem.GetComponent<MacroItem>().mType == 0)//保存：只保存动作
        {
            syncActionToDevice(mSelectMacroItem.GetComponent<MacroItem>().mValue);
        }
    }

    bool isEditAction()
    {
        return beEditActionID > 0;
    }


    /// <summary>
    /// Clears the receive callback that Search installed, so replies arriving after this screen is
    /// gone no longer run its handler.
    /// </summary>
    private void OnDestroy()
    {
        BLEHandler.getInstance().setReceiveDataBackFunction(null);
    }
}
