/*
 * Shows one project's macros and actions as two horizontal card lists, one visible at a time. From
 * these lists the user can add macros, delete marked entries, preview a macro on a connected BLE
 * device or sync an action to it. Start reads the current ProjectInfo into mPi, and
 * initWithProjectID copies its macro and action lists into ScrollViewGameObjectList, from which
 * UpdateScrollView builds the cards. Delete mode is state shared by the Delete button, each card's
 * Btn_Board handler and the OK button: cards toggle DeleteTarget, and OK either removes the marked
 * entries from mPi and saves it, or clears the marks. mRuner and mBtnPreview track the single
 * running preview, and the page actions that change state interrupt it first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using BLE.Manager;
using BLE.Receiver;
using CSV;
using Data.UserData;
using Project;
using ScreenShot;
using ServoAction;

public class ZhuanAn : PublicNode
{

    /// <summary>
    /// Row model for one card in either list; MacroID holds a macro ID in list 0 and an action ID
    /// in list 1, and DeleteTarget marks the row for removal when OK is confirmed.
    /// </summary>
    public class MacroInfo
    {
        public int MacroID;
        public string MacroName;
        public bool DeleteTarget;
        public MacroInfo(string m, int i, bool bDT)
        {
            MacroID = i;
            MacroName = m;
            DeleteTarget = bDT;
        }
        public void OnOffDeleteTarget()
        {
            DeleteTarget = !DeleteTarget;
        }
    }
    /// <summary>
    /// Feeds mScale in Start: everyHight = 2 * 60 / √3 ≈ 69.28, which is then scaled by the screen
    /// aspect ratio and divided by the canvas's on-screen width.
    /// </summary>
    float mCZ = 60.0f;
    private float mScale;


    UnityEngine.Object prefab;
    PublicInterface _PublicInterface;

    /// <summary>
    /// Index 0 is macros and index 1 is actions, the same indexing ParentNode and PrefabsArray use.
    /// UpdateScrollView re-adds rows in card order, so each card's position in its parent equals
    /// its row's index here.
    /// </summary>
    List<MacroInfo>[] ScrollViewGameObjectList = new List<MacroInfo>[] { new List<MacroInfo>(), new List<MacroInfo>() };
    Transform[] ParentNode = new Transform[2];
    UnityEngine.Object[] PrefabsArray = new UnityEngine.Object[2];

    ProjectInfo mPi;
    RunMacroAction mRuner;
    private Button mBtnPreview;
    public MyScrollViewSlider mScrollSlider;

    //true : macro, false : action
    bool isMacroMode = true;
    private bool DeleteMode = false;
    private UnityEngine.Object mPrefabe3D;

    /// <summary>
    /// Static so the scroll offsets outlive this page object; a click that opens a macro or action
    /// stores them, and Start restores them when passParam carries a mode.
    /// </summary>
    static Vector3 mMacroListPos;
    static Vector3 mActionListPos;
 
    /// <summary>
    /// The order matters: ParentNode, PrefabsArray, _PublicInterface and mPi must all be set before
    /// initWithProjectID builds cards from them.
    /// </summary>
    void Start()
    {
		Transform ScrollNode = transform.Find ("ScrollViewNode");
        ParentNode[0] = ScrollNode.Find("Macro/Viewport/Content");
        ParentNode[1] = ScrollNode.Find("Action/Viewport/Content");
        
        string path ="Prefabs/Project/juji";
        PrefabsArray[0] = Resources.Load(path);

        path = "Prefabs/Project/Action";
        PrefabsArray[1] = Resources.Load(path);

        _PublicInterface = gameObject.GetComponent<PublicInterface>();

		mPrefabe3D = Resources.Load("Prefabs/3d/robot/Cam3D");

        mPi = BLEHandler.getCurProjectInfo();
        initWithProjectID();
     
        Transform Btn_Add = transform.Find("top/Btn_Add");
		Transform Btn_Delete = transform.Find("top/Btn_Delete");
		Transform Btn_OK = transform.Find ("top/Btn_OK");

        Button BtnMacro = transform.Find("Btn_MacroList").GetComponent<Button>();
        Button BtnAction = transform.Find("Btn_ActionList").GetComponent<Button>();

        Btn_Add.GetComponent<Button>().onClick.AddListener(() =>
        {
            addNewMacro();
        });

        // Any running preview is stopped first. Every card's Btn_Board overlay is then shown in
        // both lists, so card taps toggle deletion marks, and the page listeners stay removed
        // until OK calls BtnResumeListener.
        Btn_Delete.GetComponent<Button>().onClick.AddListener(() =>
        {
            if (mRuner != null)
            {
                mRuner.interruptibleRunning();
                mRuner = null;
                setButtonState(mBtnPreview, false);
                mBtnPreview = null;
            }
            RuntimeInfos.GetInstance().SetDictionaryDate("DeleteMode", "1");
            Btn_Add.gameObject.SetActive(false);
            Btn_Delete.gameObject.SetActive(false);
            Btn_OK.gameObject.SetActive(true);

            DeleteMode = true;

            _PublicInterface.BtnRemoveListener();

            for (int l = 0; l < 2; l++)
            {
                for (int i = 0; i < ParentNode[l].childCount; ++i)
                {
                    Transform TheNode = ParentNode[l].GetChild(i);
                    TheNode.Find("Btn_Board").gameObject.SetActive(true);
                }
            }
        });


        Btn_OK.GetComponent<Button>().onClick.AddListener(() =>
        {
            // A confirmation is shown only if at least one row in either list is marked.
            bool bNeedPopWarnning = false;

            // Captured at click time; the rebuild order below uses it to rebuild the hidden list
            // first and the visible one last.
            bool bMacro = ScrollNode.Find("Macro").gameObject.activeSelf;
            for (int n = 0; n < ScrollViewGameObjectList.Length; n++)
            {
                for (int i = ScrollViewGameObjectList[n].Count - 1; i >= 0; --i)
                {
                    MacroInfo TheNode = ScrollViewGameObjectList[n][i];
                    if (TheNode.DeleteTarget)
                    {
                        bNeedPopWarnning = true;
                    }
                }
            }
            // obj 1 confirms deletion, and any other value only clears the marks. The walk is
            // backward so RemoveAt never shifts rows not yet visited: in [A,B,C] with A and C
            // marked, i=2 removes C, then i=0 removes A, leaving [B].
            Action<int> func = (int obj) => {
                RuntimeInfos.GetInstance().SetDictionaryDate("DeleteMode", "");
                for (int n = 0; n < ScrollViewGameObjectList.Length; n++)
                {
                    for (int i = ScrollViewGameObjectList[n].Count - 1; i >= 0; --i)
                    {
                        MacroInfo TheNode = ScrollViewGameObjectList[n][i];
                        if (TheNode.DeleteTarget)
                        {
                            if (obj == 1)
                            {
                                ScrollViewGameObjectList[n].RemoveAt(i);
                                if (n == 0)
                                {
                                    // A deleted macro is passed to both removal calls on mPi by
                                    // ID, and its saved screenshot file is deleted as well.
                                    mPi.removeMacroOfMacroID(TheNode.MacroID);
                                    mPi.removeMacroFromMacro(TheNode.MacroID);

                                    string imgPath = MyCaptureScreenshot.getMacroImagePath(mPi.projectID, TheNode.MacroID);
                                    File.Delete(imgPath);

                                }
                                else
                                {
                                    mPi.removeActionOfActionID(TheNode.MacroID);
                                    string imgPath = MyCaptureScreenshot.getActionImagePath(mPi.projectID, TheNode.MacroID);
                                    File.Delete(imgPath);
                                }
                            }
                            else
                            {
                                TheNode.DeleteTarget = false;
                            }
                        }
                    }
                }
                if (obj == 1)
                {
                    // The project is saved only when a deletion was confirmed.
                    UserData.getInstance().saveProjectInfo(mPi);
                }
                _PublicInterface.BtnResumeListener();
                // Both lists are rebuilt from the trimmed rows, so card positions and captured
                // indices again match the data.
                UpdateScrollView(!bMacro);
                UpdateScrollView(bMacro);
                // BtnAction is interactable only while the macro tab is shown (see selectMacro),
                // so Add reappears only on the macro tab.
                bool bInteractable = BtnAction.interactable;
                Btn_Add.gameObject.SetActive(bInteractable);
                Btn_Delete.gameObject.SetActive(true);
                Btn_OK.gameObject.SetActive(false);

                DeleteMode = false;

                for (int l = 0; l < ParentNode.Length; l++)
                {
                    for (int i = 0; i < ParentNode[l].childCount; ++i)
                    {
                        Transform TheNode = ParentNode[l].GetChild(i);
                        TheNode.Find("Btn_Board").gameObject.SetActive(false);
                    }
                }

                // Rebuilding replaced the content's children, so the slider is pointed at the
                // current list again.
                initMoveSlider(isMacroMode ? 0 : 1);
            };

            if (bNeedPopWarnning)
            {

                Warnning comWar = GetComponent<Warnning>();
                comWar.showWarning("Prefabs/Warnning/CoverWarnning");
                string text = CSVManger.GetInstance().GetStringByKey("Delete Action Confirm");
                // BtnAction being interactable means the macro list is on screen, so the macro
                // wording is used.
                if (BtnAction.interactable)
                {
                    text = CSVManger.GetInstance().GetStringByKey("Delete Macro Confirm");
                }
                comWar.setWarnningText(text);
                comWar.setBtnClickBack((int obj) =>
                {
                    comWar.hideWarnning();
                    func(obj);
                });
            }
            else 
            {
                // With nothing marked, func(0) just leaves delete mode without touching or saving
                // the project.
                func(0);
            }

        });

        BtnMacro.onClick.AddListener(() =>
        {
			isMacroMode = true;
			selectMacro (true);
		});
        BtnAction.onClick.AddListener(() =>
        {
            if (mRuner != null)
            {
                mRuner.interruptibleRunning();
                mRuner = null;
                setButtonState(mBtnPreview, false);
                mBtnPreview = null;
            }
			isMacroMode = false;
            selectMacro(false);
        });
        // A non-empty passParam means the page was reopened from elsewhere; paramInt[0] == 0
        // reopens the action tab, and both lists get back their stored scroll offsets.
        if (PublicInterface.passParam.paramInt.Count > 0)
        {
            int mode = PublicInterface.passParam.paramInt[0];
            if (mode == 0)
            {
                isMacroMode = false;
            }
            ParentNode[0].GetComponent<RectTransform>().anchoredPosition3D = mMacroListPos;
            ParentNode[1].GetComponent<RectTransform>().anchoredPosition3D = mActionListPos;
		}

        if (isMacroMode)
        {
            // Invoking the tab button runs the same handler as a real click, which sets the mode
            // and the visible list.
            BtnMacro.onClick.Invoke();
        }
        else
        {
            BtnAction.onClick.Invoke();
        }

        float w = Screen.width;
        float h = Screen.height;
        Vector2 CanvasSize = GameObject.Find("Canvas").GetComponent<RectTransform>().sizeDelta;
        Vector3 CanvasScale = GameObject.Find("Canvas").GetComponent<RectTransform>().localScale;

        double r = Math.Sqrt(3);
        // Example: on a 1920x1080 screen, scaleV ≈ 69.28 * 1.778 ≈ 123.2; with a canvas 1920 wide
        // at scale 1, mScale ≈ 0.064.
        double everyHight = 2 * mCZ / r;
        double scaleV = everyHight * (w / h);
        float everySize = CanvasSize.x * CanvasScale.x;
        mScale = (float)(scaleV / everySize);

        Resources.Load("Prefabs/3d/robot/Cam3D");
        initZhuanAn(null);
        initMoveSlider(isMacroMode ? 0 : 1);
    }
    /// <summary>
    /// Binds the custom slider to the content node of list index (0 macros, 1 actions) and
    /// reinitialises it; it is called again whenever that list's cards or the visible list change.
    /// </summary>
    void initMoveSlider(int index)
    {
        mScrollSlider.mParentNode = ParentNode[index].gameObject;
        mScrollSlider.initMoveSlider();
    }
    /// <summary>
    /// The hidden list is deactivated and also moved to x = 9999, and the visible one is returned
    /// to x = 0. The current tab's button becomes non-interactable, Add is shown only for macros,
    /// and the delete hint text key follows the tab. initMoveSlider reads isMacroMode, which both
    /// tab handlers set to match bMacro before calling.
    /// </summary>
    void selectMacro(bool bMacro)
    {
        Transform ScrollNode = transform.Find("ScrollViewNode");
        Button BtnMacro = transform.Find("Btn_MacroList").GetComponent<Button>();
        Button BtnAction = transform.Find("Btn_ActionList").GetComponent<Button>();
        Transform Btn_Add = transform.Find("top/Btn_Add");
        Transform Btn_Delete = transform.Find("top/Btn_Delete");
		Vector3 pos = ScrollNode.Find ("Macro").transform.localPosition;

        ScrollNode.Find ("Macro").gameObject.SetActive (bMacro);
        pos = ScrollNode.Find("Macro").transform.localPosition;
        if (!bMacro)
        {
            pos.x = 9999.0f;
        }
        else
        {
            pos.x = 0.0f;
        }
        ScrollNode.Find ("Macro").transform.localPosition = pos;



        ScrollNode.Find ("Action").gameObject.SetActive (!bMacro);
        pos = ScrollNode.Find("Action").transform.localPosition;
        if (bMacro)
        {
            pos.x = 9999.0f;
            Btn_Delete.Find("HTP/HText").GetComponent<TextManager>().setLanguageKey("HTP_Macro_Delete");
        }
        else
        {
            pos.x = 0.0f;
            Btn_Delete.Find("HTP/HText").GetComponent<TextManager>().setLanguageKey("HTP_Action_Delete");
        }
        ScrollNode.Find ("Action").transform.localPosition = pos;

		BtnMacro.interactable = !bMacro;
		BtnAction.interactable = bMacro;
        Btn_Add.gameObject.SetActive(bMacro);
        initMoveSlider(isMacroMode ? 0 : 1);
    }
    public void initWithProjectID()
    {
        InputField ProjectName = transform.Find("top/ProjectName").GetComponent<InputField>();
        ProjectName.text = mPi.projectName;
        // An empty edit is not saved, so mPi keeps its previous name.
        ProjectName.onEndEdit.AddListener((arg0) =>
        {
            if (arg0.Length > 0)
            {
                ProjectName.text = arg0;
                mPi.projectName = arg0;
                UserData.getInstance().saveProjectInfo(mPi);
            }
        });
        // The row lists are rebuilt from mPi with every DeleteTarget cleared, then both card lists
        // are built.
        ScrollViewGameObjectList[0].Clear();//macro
        foreach (ProjectInfo.MacroInfo item in mPi.macroList)
        {
            MacroInfo info = new MacroInfo("", 0, false);
            info.MacroID = item.macroID;
            info.MacroName = item.name;
            info.DeleteTarget = false;
            ScrollViewGameObjectList[0].Add(info);
        }
        ScrollViewGameObjectList[1].Clear();//action
        foreach (ProjectInfo.ActionInfo item in mPi.actionsList)
        {
            MacroInfo info = new MacroInfo(item.name, item.actionID, false);
            ScrollViewGameObjectList[1].Add(info);
        }
        UpdateScrollView(true);
        UpdateScrollView(false);
    }
    /// <summary>
    /// Destroy only takes effect at the end of the frame, so DetachChildren empties the parent at
    /// once. The copy-then-clear step is needed because the add methods append rows and place each
    /// card by the current Count; re-adding temp in order rebuilds indices 0..n-1 and positions.
    /// </summary>
    void UpdateScrollView(bool Macro)
    {
        int index = Macro ? 0 : 1;
        for (int i = 0; i < ParentNode[index].childCount; i++)
        {
            GameObject TheNode = ParentNode[index].GetChild(i).gameObject;
            UnityEngine.Object.Destroy(TheNode);
        }
        ParentNode[index].DetachChildren();

        // Both branches reset the content size to 120 x 0 before the cards are added back.
        Vector2 contentsize = ParentNode[index].GetComponent<RectTransform>().sizeDelta;
        if (Macro)
        {
            contentsize.x = 120;
            contentsize.y = 0;
        }
        else
        {
            contentsize.x = 120;
            contentsize.y = 0;
        }
        ParentNode[index].GetComponent<RectTransform>().sizeDelta = contentsize;


        List<MacroInfo> temp = new List<MacroInfo>(ScrollViewGameObjectList[index]);
        ScrollViewGameObjectList[index].Clear();

        if (Macro)
        {
            for (int b = 0; b < temp.Count; b++)
            {
                ScrollViewAddNewOBJ(temp[b]);
            }
        }
        else
        {
            for (int b = 0; b < temp.Count; b++)
            {
                ScrollViewAddNewOBJ_Action(temp[b]);
            }
        }
    }

    /// <summary>
    /// Card x = 240 + index * 350; for example, the third action (index 2) is placed at 940.
    /// </summary>
    void ScrollViewAddNewOBJ_Action(MacroInfo info)
    {
        // Read before the row is added, so it is this card's slot; the Btn_Board handler writes
        // the toggled row back to that slot.
        int BoardIndex = (ScrollViewGameObjectList[1].Count);
        Vector3 Pos = new Vector3(240 + BoardIndex * 350, 0);
        GameObject newobj = _PublicInterface.ScrollViewController(ParentNode[1], new Vector2(350, 0), PrefabsArray[1], Pos);
        ScrollViewGameObjectList[1].Add(info);
        Text newobjText = newobj.transform.Find("Btn_Action/Name/Text").GetComponent<Text>();
        if (newobjText != null)
        {
            newobjText.text = info.MacroName;
        }

        String typeTip = CSVManger.GetInstance().GetStringByKey("Use time");
        // Shows the label from the "Use time" key, then mPi.getActionUseTime for this action, with
        // "ms" appended.
        newobj.transform.Find("TimeBar/Text").GetComponent<Text>().text = typeTip + ": " + mPi.getActionUseTime(info.MacroID).ToString() + "ms";

        newobj.transform.Find("Btn_Action/Name/Text").GetComponent<Text>().text = info.MacroName;

        newobj.transform.Find("Btn_Board").GetComponent<Button>().onClick.AddListener(() =>
        {
            if (DeleteMode)
            {
                GameObject TheBoard = newobj.transform.Find("BoardImage").gameObject;
                TheBoard.SetActive(!TheBoard.activeSelf);
                info.OnOffDeleteTarget();
                // info is the same object already stored at BoardIndex, so the toggle is already
                // visible in the list; the assignment stores the same reference again.
                ScrollViewGameObjectList[1][BoardIndex] = info;
            }
        });

        // The shared runtime info is cleared on every action card build; a later Btn_Action tap
        // fills it with this action's ID and the "EditAction" type and records the list's scroll
        // offset.
        RuntimeInfos.GetInstance().RuntimeSundryInfos.Clear();

        newobj.transform.Find("Btn_Action").GetComponent<Button>().onClick.AddListener(() =>
        {
            RuntimeInfos.GetInstance().RuntimeSundryInfos.ID = info.MacroID;
            RuntimeInfos.GetInstance().RuntimeSundryInfos.Type = "EditAction";

            mActionListPos = ParentNode[1].GetComponent<RectTransform>().anchoredPosition3D;
        });

        Image ActionImg = newobj.transform.Find("action").GetComponent<Image>();
        string mstrPath = MyCaptureScreenshot.getActionImagePath(mPi.projectID, info.MacroID);
        // The thumbnail object is shown only when the saved action image could be loaded into it.
        if (MyCaptureScreenshot.showImageToImageObject(ActionImg, mstrPath))
        {
            ActionImg.gameObject.SetActive(true);
        }
        //btnsync
        Button BtnSync = newobj.transform.Find("Btn_SYNC").GetComponent<Button>();
        // Sync needs a connected BLE item; otherwise the connect warning is shown and nothing else
        // happens. A running preview is stopped before syncing.
        BtnSync.onClick.AddListener(() =>
        {
            if (BLEScript.getInstance().getConnectedBLEItem() == null)
            {
                Warnning comWar1 = GetComponent<Warnning>();
                comWar1.showWarning("Prefabs/Warnning/ConnectWarnning");
                comWar1.setBtnClickBack((int obj) =>
                {
                    comWar1.hideWarnning();
                });
                return;
            }
            if (mRuner != null)
            {
                mRuner.interruptibleRunning();
                mRuner = null;
                setButtonState(mBtnPreview, false);
                mBtnPreview = null;
            }
            syncActionToDevice(info.MacroID);
        });
    }

    /// <summary>
    /// Signals whether a preview is running by swapping the Image sprite to the button's pressed
    /// sprite (on) or its disabled sprite (off); btn must not be null.
    /// </summary>
    protected void setButtonState(Button btn, bool isOn)
    {
        if (isOn)
        {
            btn.GetComponent<Image>().sprite = btn.spriteState.pressedSprite;
        }
        else
        {
            btn.GetComponent<Image>().sprite = btn.spriteState.disabledSprite;
        }
    }

    void ScrollViewAddNewOBJ(MacroInfo info)    //Macro
	{
		// Same slot capture as for actions: the index is taken before the Add, so it equals this
		// card's position.
		int BoardIndex = (ScrollViewGameObjectList[0].Count);
        Vector3 Pos = new Vector3(240 + BoardIndex * 350, 0);
        GameObject NewObj = _PublicInterface.ScrollViewController(ParentNode[0], new Vector2(350, 0), PrefabsArray[0], Pos);
		ScrollViewGameObjectList[0].Add (info);

        Text NewObjText = NewObj.transform.Find("Name/Text").GetComponent<Text>();
        if (NewObjText != null)
        {
            NewObjText.text = info.MacroName;
        }

        NewObj.transform.Find("Btn_Board").GetComponent<Button>().onClick.AddListener(() =>
        {
            if (DeleteMode)
            {
                GameObject TheBoard = NewObj.transform.Find("BoardImage_Selected").gameObject;
                TheBoard.SetActive(!TheBoard.activeSelf);
                info.OnOffDeleteTarget();
                ScrollViewGameObjectList[0][BoardIndex] = info;
            }
        });

        Image screenshotImg = NewObj.transform.Find("Btn_Example").GetComponent<Image>();
        string mstrPath = MyCaptureScreenshot.getMacroImagePath(mPi.projectID, info.MacroID);
        // If the saved macro screenshot loads into Btn_Example, its child "Image" is destroyed.
        if (MyCaptureScreenshot.showImageToImageObject(screenshotImg, mstrPath))
        {
            UnityEngine.Object.Destroy(NewObj.transform.Find("Btn_Example").transform.Find("Image").gameObject);
        }
        Button btnPreview = NewObj.transform.Find("Btn_Preview").GetComponent<Button>();
        // Only one preview runs at a time. Tapping the running card's button stops it and allows
        // page turning again. Tapping another card's button while one runs does nothing.
        btnPreview.onClick.AddListener(() =>
        {
            if (mRuner != null)
            {
                if (mBtnPreview == btnPreview)
                {
                    mRuner.interruptibleRunning();
                    setButtonState(mBtnPreview, false);
                    mRuner = null;
                    mBtnPreview = null;
                    _PublicInterface.bCanTurnPage = true;
                }
                return;
            }
            if (BLEScript.getInstance().getConnectedBLEItem() == null)
            {
                Warnning comWar = GetComponent<Warnning>();
                comWar.showWarning("Prefabs/Warnning/ConnectWarnning");
                comWar.setBtnClickBack((int obj) =>
                {
                    comWar.hideWarnning();
                });
                return;
            }

            // The running state is recorded before the run starts, so the other handlers can
            // interrupt it.
            mBtnPreview = btnPreview;
            setButtonState(btnPreview, true);
            mRuner = NewObj.GetComponent<RunMacroAction>();
            ProjectInfo.MacroInfo mi = mPi.getMacroInfoByMacroIDInProjectInfo(info.MacroID);
            // The callback's count of -1 marks the end of the run; the running state is then
            // cleared and page turning is allowed again.
            mRuner.runMacroForBack(mi, true, count =>
            {
                if (count == -1)
                {//over
                    mRuner = null;
                    setButtonState(btnPreview, false);
                    mBtnPreview = null;
                    _PublicInterface.bCanTurnPage = true;
                }
            });
        });

        // Btn_Macro is found by name among all descendant buttons. Its callback passes the project
        // ID and macro ID through passParam and stores the macro list's scroll offset for the
        // return trip.
        Button[] arrayButtons = NewObj.GetComponentsInChildren<Button>();
        for (int i = 0; i < arrayButtons.Length; i++)
        {
            if (arrayButtons[i].name == "Btn_Macro")
            {//传递参数
                _PublicInterface.setClickBack(arrayButtons[i], (btnName) =>
                {
                    PublicInterface.passParam.paramInt.Clear();
                    PublicInterface.passParam.paramInt.Add(mPi.projectID);
                    PublicInterface.passParam.paramInt.Add(info.MacroID);
                    mMacroListPos = ParentNode[0].GetComponent<RectTransform>().anchoredPosition3D;
                });
            }
        }
    }


    /// <summary>
    /// Scrolls the macro list to its end: x = min(0, view width − content width). With a 1000-wide
    /// view and 1640-wide content, x = −640 and the last card is in view; narrower content stays at
    /// 0.
    /// </summary>
    void gotoLast()
    {
        Vector2 tempViewSize = mScrollSlider.GetComponent<RectTransform>().sizeDelta;
        Vector2 tempContentSize = ParentNode[0].GetComponent<RectTransform>().sizeDelta;

        Vector3 tempContentPos = ParentNode[0].GetComponent<RectTransform>().anchoredPosition3D;
        tempContentPos.x = Mathf.Min(0, tempViewSize.x - tempContentSize.x);
        ParentNode[0].GetComponent<RectTransform>().anchoredPosition3D = tempContentPos;
    }
    /// <summary>
    /// Any running preview is stopped before the project is changed, then the new card is appended
    /// and the list is scrolled to show it.
    /// </summary>
    void addNewMacro()
    {
        if (mRuner != null)
        {
            mRuner.interruptibleRunning();
            mRuner = null;
            setButtonState(mBtnPreview, false);
            mBtnPreview = null;
        }
        ScrollViewAddNewOBJ();
        gotoLast();
    }

    /// <summary>
    /// The new macro is added to mPi and saved before its card is built, so the row and the stored
    /// project stay in step. The card lands at the end because its index is the current row count.
    /// </summary>
    void ScrollViewAddNewOBJ()
	{
		string nextMacroName = UserData.getInstance().getNextMacroName(mPi);
		ProjectInfo.MacroInfo mi = ProjectInfo.createNewMacroInfo(nextMacroName);
		mPi.macroList.Add(mi);
		UserData.getInstance().saveProjectInfo(mPi);

		MacroInfo info = new MacroInfo(mi.name, mi.macroID, false);
		ScrollViewAddNewOBJ(info);
        initMoveSlider(isMacroMode ? 0 : 1);
    }

    void Update()
    {
       
    }
}
