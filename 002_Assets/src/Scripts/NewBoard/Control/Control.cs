/*
 * Builds the remote-control screen. It loads a controller layout prefab chosen from RuntimeInfos,
 * wires the edit, add, delete and settings buttons, and attaches pointer handlers to the layout's
 * buttons. Two canvases alternate, the rocker view and the settings view for one button, and the
 * EditMode and IsSetting flags are mirrored into the RuntimeInfos dictionary so Start can restore
 * them. ID 0 gets the fixed PS2 edit bar, and any other ID gets the user-defined bar, whose added
 * buttons live under their own group node. UserDefinedButtons holds one delete flag per child of
 * that group, matched by sibling index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/*
 * 控制界面类
 */
public class Control : MonoBehaviour
{
    /// <summary>
    /// Canvas_Rocker is the normal control canvas and Canvas_RockerSetting edits one button's
    /// event. Start and the handlers switch one on and the other off.
    /// </summary>
    private Transform Canvas_Rocker, Canvas_RockerSetting;
    private bool IsSetting; // 是否在设置按钮类型、事件类型与ID
    public bool EditMode;//是否在编辑模式
    public bool DeleteMode; // 是否在删除模式
    
    private PublicInterface _PublicInterface; 

    /// <summary>
    /// Set by a Drag event in edit mode and cleared on every PointerUp, so the release that ends a
    /// drag does not open the settings canvas.
    /// </summary>
    private bool DragButton;//拖动按钮

    /// <summary>
    /// Receives the chosen event type, the event ID, the trigger of the button being edited and the
    /// final Confirm.
    /// </summary>
    private Control_EventTriggers EventClass;

    // 用户定义的按钮
    private List<ControlButtonInfos> UserDefinedButtons = new List<ControlButtonInfos>();

    /// <summary>
    /// Per-button record for user-added buttons. As a struct it is stored in the list by value, so
    /// a changed copy must be written back by index.
    /// </summary>
    public struct ControlButtonInfos
    {
        public bool DeleteTarget;

        /// <summary>
        /// Flips the flag on this copy only; the caller stores it back into UserDefinedButtons.
        /// </summary>
        public void OnOffDeleteTarget()
        {
            DeleteTarget = !DeleteTarget;
        }
    }


    private void Start()
    {
        _PublicInterface = this.GetComponent<PublicInterface>();

        Canvas_Rocker = transform.Find("Canvas_Rocker");
        Canvas_RockerSetting = transform.Find("Canvas_RockerSetting");

        int sessionIndex = RuntimeInfos.GetInstance().RuntimeSundryInfos.ID; // 区分不同遥控器UI

        string  Type = RuntimeInfos.GetInstance().RuntimeSundryInfos.Type;
        // With no stored type, the screen falls back to the PS2 layout and forces ID 0, so the PS2
        // edit bar is used.
        if (Type == null)
        {
            Type = "PS2";
            sessionIndex = 0;
        }

        string path = "Prefabs/Control/";
        // Loads the layout prefab named by the type, for example Prefabs/Control/PS2.
        GameObject RockerNode = Instantiate(Resources.Load(path + Type, typeof(GameObject))) as GameObject;
        // Added elements are parented here, so child i of this node corresponds to
        // UserDefinedButtons[i].
        GameObject Rocker = new GameObject("UserDedinedBtnGroup");
        Rocker.transform.SetParent(RockerNode.transform); // 充当 UserDefinedButtons list <----> Rocker 映射器
        RockerNode.name = "BtnRockerGroup";
        
        // 共用
        Transform top = Canvas_Rocker.Find("top");
        RockerNode.transform.SetParent(Canvas_Rocker.Find("bg"));
        Button BtnBeginEdit = top.Find("Btn_Reserch").GetComponent<Button>();
        // ID 0 shows only the begin/finish edit pair. Other IDs also get add, delete and
        // delete-confirm buttons.
        if (sessionIndex == 0)
        {
            Transform PS2_EditUI = top.Find("PS2");
            PS2_EditUI.gameObject.SetActive(true);
            Button BtnOk = PS2_EditUI.Find("Btn_ok").GetComponent<Button>();

            // 开始编辑
            BtnBeginEdit.onClick.AddListener(()=> {
                // The stored "1" lets Start re-enter edit mode when this screen is built again.
                // The empty string written on finish reads back as false.
                EditMode = true;
                string key = "EditMode";
                RuntimeInfos.GetInstance().SetDictionaryDate(key, "1");

                BtnOk.gameObject.SetActive(true);
                BtnBeginEdit.gameObject.SetActive(false);

                Debug.Log("开始编辑模式");
            });

            // 确定完成编辑
            BtnOk.onClick.AddListener(() =>
            {
                EditMode = false;
                string key = "EditMode";
                RuntimeInfos.GetInstance().SetDictionaryDate(key, string.Empty);
                BtnBeginEdit.gameObject.SetActive(true);
                BtnOk.gameObject.SetActive(false);

                Debug.Log("结束编辑模式");
            });
        }
        else
        {
            Transform UD_EditUI = top.Find("UserDefined");
            UD_EditUI.gameObject.SetActive(true);
            Button BtnOk = UD_EditUI.Find("Btn_ok").GetComponent<Button>();
            Button BtnAdd = UD_EditUI.Find("Btn_Add").GetComponent<Button>();
            Button BtnDelete = UD_EditUI.Find("Btn_Delete").GetComponent<Button>();
            Button BtnDeleteConfirm = UD_EditUI.Find("Btn_DeleteConfirm").GetComponent<Button>();

            // 元素界面
            Transform BoardSelectYuansu = Canvas_Rocker.Find("SelectYuansu");
            Button BtnClose = BoardSelectYuansu.Find("Board/Btn_Close").GetComponent<Button>();

            // 可供选择的元素
            Button[] Yuansu = BoardSelectYuansu.Find("Board/Scroll View").GetComponentsInChildren<Button>();

            // 开始编辑
            BtnBeginEdit.onClick.AddListener(() =>
            {
                EditMode = true;
                string key = "EditMode";
                RuntimeInfos.GetInstance().SetDictionaryDate(key, "1");
                BtnBeginEdit.gameObject.SetActive(false);
                BtnOk.gameObject.SetActive(true);
                BtnAdd.gameObject.SetActive(true);
                BtnDelete.gameObject.SetActive(true);
                Debug.Log("开始编辑模式");
            });

            // 确定完成编辑
            BtnOk.onClick.AddListener(() =>
            {
                EditMode = false;
                string key = "EditMode";
                RuntimeInfos.GetInstance().SetDictionaryDate(key, string.Empty);
                BtnBeginEdit.gameObject.SetActive(true);
                BtnOk.gameObject.SetActive(false);
                BtnAdd.gameObject.SetActive(false);
                BtnDelete.gameObject.SetActive(false);

                Debug.Log("结束编辑模式");
            });

            // 添加元素 弹出界面
            BtnAdd.onClick.AddListener(() =>
            {
                BoardSelectYuansu.gameObject.SetActive(true);
            });

            // 关闭元素界面
            BtnClose.onClick.AddListener(() => {
                BoardSelectYuansu.gameObject.SetActive(false);
            });

            // 开始删除
            BtnDelete.onClick.AddListener(() =>
            {
                // Delete mode hides the other edit buttons, so only the confirm button leaves it.
                // While it is on, clicks on added buttons toggle their selection instead of
                // opening settings.
                DeleteMode = true;
                BtnDeleteConfirm.gameObject.SetActive(true);
                BtnOk.gameObject.SetActive(false);
                BtnAdd.gameObject.SetActive(false);
                BtnDelete.gameObject.SetActive(false);

                Debug.Log("开始删除模式");
            });

            // 确定删除
            Button BtnConfirm = BtnDeleteConfirm.GetComponent<Button>();
            BtnConfirm.onClick.AddListener(() =>
            {
                DeleteMode = false;
                BtnOk.gameObject.SetActive(true);
                BtnAdd.gameObject.SetActive(true);
                BtnDelete.gameObject.SetActive(true);
                BtnDeleteConfirm.gameObject.SetActive(false);
                // Walks backwards so removing entry i leaves lower indices valid, and destroys the
                // group child at the same index. Destroy is deferred to the frame end, so child
                // indices do not shift during the loop.
                for (int i = UserDefinedButtons.Count - 1; i >= 0; --i)
                {
                    if (UserDefinedButtons[i].DeleteTarget == true)
                    {
                        UserDefinedButtons.RemoveAt(i);
                        UnityEngine.Object.Destroy(Rocker.transform.GetChild(i).gameObject);
                    }
                }

                Debug.Log("结束删除模式");
            });

            for(int i = 0;i < Yuansu.Length;++i)
            {
                Button ele = Yuansu[i]; // 此处必须赋值一个临时变量，否则不正常。原因：事件绑定与消息分发(执行)不同的时机。(回调返回后可能才会执行到)
                ele.onClick.AddListener(() =>
                {
                    // The cap counts every active Button in the whole layout, the prefab's own
                    // buttons included, so with 12 present the click is ignored.
                    if (RockerNode.GetComponentsInChildren<Button>().Length >= 12)
                    {
                        Debug.Log("按钮添加已达上限");
                        return;
                    }
                    Debug.Log(ele.name);
                    // The element prefab shares its name with the clicked entry, so an entry named
                    // X loads Prefabs/Control/X.
                    GameObject elementGO = Instantiate(Resources.Load(path + ele.name, typeof(GameObject))) as GameObject;
                    elementGO.transform.SetParent(Rocker.transform);
                    BoardSelectYuansu.gameObject.SetActive(false);
                    // Registering as draggable appends its delete flag to UserDefinedButtons,
                    // which matches its new last position under the group node.
                    SetBtnRockerGroupEvent(elementGO.GetComponent<Button>(),true);
                });
            }
        }


        // The settings canvas setup from here on runs for both layout types.
        EventClass = this.GetComponent<Control_EventTriggers>();
        Transform MacroNode = Canvas_RockerSetting.Find("Scroll View/Viewport/Content");
        for (int i = 0; i < MacroNode.childCount; ++i)
        {
            Transform Macro = MacroNode.GetChild(i);
            Macro.Find("Btn_Board").gameObject.SetActive(true);
            // Macro is declared inside the loop body, so each listener captures its own entry.
            Macro.transform.Find("Btn_Board").GetComponent<Button>().onClick.AddListener(() =>
            {
                int eventID = -1;
                // 所有界板均要亮起
                for (int j = 0; j < MacroNode.childCount; ++j)
                {
                    MacroNode.GetChild(j).Find("BoardImage").gameObject.SetActive(true);
                }
                GameObject Board = Macro.transform.Find("BoardImage").gameObject;
                // 此界板要消失
                Board.SetActive(false); // 置灰
                // 标记哪一个动作选择为当前的动作ID
                Debug.Log("此处需要获取动作或巨集ID");
                EventClass.SetEventID(eventID);
            });
        }


        Button BtnShortPress = Canvas_RockerSetting.Find("Btn_press").GetComponent<Button>();
        Button BtnLongPress = Canvas_RockerSetting.Find("Btn_LongPress").GetComponent<Button>();
        Button BtnRelease = Canvas_RockerSetting.Find("Btn_Release").GetComponent<Button>();
        // 设定事件类型
        BtnShortPress.onClick.AddListener(() => {
            Debug.Log("按下");
            EventClass.SetType(EventTriggerType.PointerDown);
            BtnShortPress.interactable = false;
            BtnLongPress.interactable = true;
            BtnRelease.interactable = true;
        });
        BtnLongPress.onClick.AddListener(() => {
            Debug.Log("长按");
            EventClass.SetType(EventTriggerType.Drag);
            BtnLongPress.interactable = false;
            BtnShortPress.interactable = true;
            BtnRelease.interactable = true;
        });
        BtnRelease.onClick.AddListener(() => {
            Debug.Log("抬起");
            EventClass.SetType(EventTriggerType.PointerUp);
            BtnRelease.interactable = false;
            BtnLongPress.interactable = true;
            BtnShortPress.interactable = true;
        });


        // 设置动态添加的按钮编辑模式下的事件
        Button[] AllButton = RockerNode.GetComponentsInChildren<Button>();
        // The user group is still empty here, so these are the prefab's own buttons. They get
        // click-to-edit handlers but no drag handler and no delete flag.
        foreach (Button btn in AllButton)
        {
            SetBtnRockerGroupEvent(btn);
        }

        Transform BtnSure = Canvas_RockerSetting.Find("top");
        Button BtnRockerSettingOk = BtnSure.Find("Btn_ok").GetComponent<Button>();
        Button BtnCancel = BtnSure.Find("Btn_Cancel").GetComponent<Button>();

        // 确定3个选项设置
        BtnRockerSettingOk.onClick.AddListener(() =>
        {
            // Confirm reports whether an event was chosen. On false the settings canvas stays
            // open.
            if (EventClass.Confirm(ifSave: true) == false)
            {
                Debug.Log("未选择事件");
                return;
            }

            Debug.Log("保存并返回");
            IsSetting = false;
            string key = "IsSetting";
            RuntimeInfos.GetInstance().SetDictionaryDate(key, string.Empty);
            Canvas_RockerSetting.gameObject.SetActive(false);
            Canvas_Rocker.gameObject.SetActive(true);
        });

        // 确定取消
        BtnCancel.onClick.AddListener(() =>
        {
            Debug.Log("返回");
            IsSetting = false;
            string key = "IsSetting";
            RuntimeInfos.GetInstance().SetDictionaryDate(key, string.Empty);
            Canvas_RockerSetting.gameObject.SetActive(false);
            Canvas_Rocker.gameObject.SetActive(true);
        });
        // 退出此界面
        // 清除关键标记
        Button BtnBack = top.Find("Btn_Back").GetComponent<Button>();
        // Leaving the screen clears both stored flags, so the next visit starts outside edit and
        // settings mode.
        BtnBack.onClick.AddListener(() => {
            string key = "EditMode";
            RuntimeInfos.GetInstance().SetDictionaryDate(key, string.Empty);
            key = "IsSetting";
            RuntimeInfos.GetInstance().SetDictionaryDate(key, string.Empty);
        });


        // 读取编辑模式bool值
        string result = RuntimeInfos.GetInstance().GetDictionaryDate("EditMode");
        EditMode = result == "1" ? true : false;

        result = RuntimeInfos.GetInstance().GetDictionaryDate("IsSetting");
        IsSetting = result == "1" ? true : false;

        if (IsSetting)
        {
            // 载入设置界面
            Canvas_RockerSetting.gameObject.SetActive(true);
            Canvas_Rocker.gameObject.SetActive(false);
        }
        else
        {
            Canvas_Rocker.gameObject.SetActive(true);
            Canvas_RockerSetting.gameObject.SetActive(false);
        }
        if (EditMode)
        {
            // Replays the begin-edit click so the edit buttons show as before, which also stores
            // "1" again.
            BtnBeginEdit.onClick.Invoke();
        }

        return;
    }

    // 设置按钮事件
    void SetBtnRockerGroupEvent(Button btn,bool Draggable = false)
    {
        // Buttons whose parent is named "1" keep the default hit test. Others ignore clicks on
        // pixels with alpha below 0.1, so shaped buttons react only inside their visible area.
        if (btn.transform.parent.name != "1" /*约定当父物体子物体为1时，为底板按钮*/)
        {
            btn.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.1f;
        }

        // The delete path overwrites this with the live sibling index, since earlier deletions
        // shift positions.
        int CurrentIndex = UserDefinedButtons.Count;
        // The click handler captures this local, and it persists across clicks, so repeated clicks
        // alternate the delete flag between true and false.
        ControlButtonInfos CurrentButtonInfos = new ControlButtonInfos();
        CurrentButtonInfos.DeleteTarget = false;

        EventTrigger BtnEvent = btn.GetComponent<EventTrigger>();
        // Handlers are added only when the button has no EventTrigger yet. A button that already
        // carries one keeps just its existing entries.
        if (BtnEvent == null)
        {
            BtnEvent = btn.gameObject.AddComponent<EventTrigger>();
            // 点击 修改按键属性，属性界面弹出
            var entry = new EventTrigger.Entry();
            entry.callback.AddListener((a) =>
            {
                // A release opens settings only in edit mode and outside delete mode, and only
                // when it does not end a drag.
                if (EditMode && !DragButton && !DeleteMode)
                {
                    IsSetting = true;

                    string key = "IsSetting";
                    RuntimeInfos.GetInstance().SetDictionaryDate(key, "1");
                    Canvas_Rocker.gameObject.SetActive(false);
                    Canvas_RockerSetting.gameObject.SetActive(true);
                    // Passes this button's trigger, so the settings canvas edits its entries.
                    EventClass.SetCurEditBtnEventTrigger(BtnEvent);
                    Debug.Log("No drag");
                }
                else if (DeleteMode && Draggable == true)
                {
                    Debug.Log("选中删除");
                    // Suppose there are three added buttons and the first is deleted; the old
                    // third then sits at index 1. Reading the sibling index here keeps the write
                    // aimed at the right list entry.
                    CurrentIndex = btn.transform.GetSiblingIndex();
                    CurrentButtonInfos.OnOffDeleteTarget();
                    // Writes the toggled copy back; without this the list would keep the old
                    // value.
                    UserDefinedButtons[CurrentIndex] = CurrentButtonInfos;
                    // 选中效果,选中为打开,再次点击关闭
                    GameObject SelectGO = btn.transform.Find("Select").gameObject;
                    bool FlagOn = SelectGO.activeSelf;
                    SelectGO.SetActive(!FlagOn);
                }
                DragButton = false;
            });
            entry.eventID = EventTriggerType.PointerUp;
            BtnEvent.triggers.Add(entry);

            // 拖动
            if (Draggable == true)
            {
                entry = new EventTrigger.Entry ();
                // In edit mode, each drag event moves the button to the pointer position converted
                // to world space by the main camera, with z forced to 0.
                entry.callback.AddListener((a) => {
                    if (EditMode)
                    {
                        DragButton = true;
                        Vector3 MousePos = Input.mousePosition;
                        Vector3 WorldPos = Camera.main.ScreenToWorldPoint(MousePos);
                        WorldPos.z = 0;
                        btn.transform.position = WorldPos;
                        Debug.Log("Drag and set pos");
                    }
                });
                entry.eventID = EventTriggerType.Drag;
                BtnEvent.triggers.Add(entry);
            }
        }

        // Only draggable, user-added buttons get a list entry. It is appended last, matching the
        // button's position under the group node.
        if(Draggable == true)
        {
            UserDefinedButtons.Add(CurrentButtonInfos);
        }
    }
}
