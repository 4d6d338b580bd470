/*
 * Drives a screen listing saved projects as a horizontal scroll of items and moves projects
 * between local storage and a connected BLE device. Start consumes a pending shared file, builds
 * the list through UpdateScrollView, and wires the top buttons for creating, deleting and loading
 * projects. Loading and exporting both queue requests through BLESender, register a reply callback
 * on BLEHandler, and guard the exchange with a 3.5 second Invoke timeout that resends up to three
 * times before giving up. The two flows share bExporting, mResendDataCount and the current project
 * held by BLEHandler, so only one exchange is meant to run at a time.
 * CancleExportToDeviceLoadFromDevice and OnDestroy detach the callbacks again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using BLE.Manager;
using BLE.Receiver;
using BLE.Sender;
using Project;
using JaltaVik;
using Data.UserData;
using UnityEngine.Events;
using ScreenShot;
using CSV;

public class ZhuanAnDang : PublicNode
{
    private PublicInterface _PublicInterface;
    /// <summary>
    /// Item template loaded once in Start from Resources "Prefabs/ZhuanAn" and cloned for every
    /// list entry.
    /// </summary>
    private UnityEngine.Object prefab;
    /// <summary>
    /// Scroll content under ScrollView/Viewport/Content; child i is expected to show the i-th
    /// project returned by getAllProjectInfo, because UpdateScrollView builds the children in that
    /// order.
    /// </summary>
    private Transform ParentNode;
    /// <summary>
    /// While true, tapping an item's Btn_Board toggles its delete mark and the item's export button
    /// does nothing.
    /// </summary>
    public bool DeleteMode;

    /// <summary>
    /// Per-item record behind one list entry: the stored project ID, the shown name, the joystick
    /// label and the delete mark.
    /// </summary>
    public class ZhuanAnInfo
    {
        public int ZhuanAnID;
        public string ZhuanAnName;
        public string RockerName;
        public bool DeleteTarget;

        /// <summary>
        /// Every instance starts with ID 0 and unmarked; callers assign ZhuanAnID right after
        /// construction.
        /// </summary>
        public ZhuanAnInfo(string z, string r, bool dt)
        {
            ZhuanAnID = 0;
            ZhuanAnName = z;
            RockerName = r;
            DeleteTarget = false;
        }
        public void OnOffDeleteTarget()
        {
            this.DeleteTarget = !this.DeleteTarget;
        }
    }
    //記錄畫面上的節點，刪除的時候是刪除這個 list 裡面的元件
    private List<ZhuanAnInfo> ScrollViewGameObjectList = new List<ZhuanAnInfo>();
    /// <summary>
    /// Width of one list item and the horizontal step between item positions.
    /// </summary>
    private int itemZhuanAnW = 700;
    public MyScrollViewSlider mScrollSlider;
    public GameObject mZhuanAnSelect;
    /// <summary>
    /// Path of a shared project file passed in through user data; empty or null means there is
    /// nothing to import and the selection panel stays hidden.
    /// </summary>
    public string mShareFile;
    /// <summary>
    /// Project ID chosen in the import panel; 0 stands for the first fixed entry, which imports the
    /// file as its own project instead of overwriting one.
    /// </summary>
    private int mSelectZhuanAnID;
    /// <summary>
    /// Set while a load from the device or an export to it is running, so a second tap on either
    /// cannot start an overlapping exchange.
    /// </summary>
    private bool bExporting = false;
    /// <summary>
    /// Number of resends made since the last reply; both timeout handlers allow three resends
    /// before reporting failure.
    /// </summary>
    private int mResendDataCount = 0;

    // Start
    void Start()
    {
        //開始進BLEHandler來接收封包
        BLEHandler.getInstance();
        // The stored share-file key is read and then blanked, so a given shared file triggers the
        // import panel only once.
        mShareFile = AppData.AppUserData.getStringByKey("getShareFileKey");
        AppData.AppUserData.setStringByKey("getShareFileKey", string.Empty);
        Debug.Log ("专案档：sharefile:" + mShareFile);
        if (mShareFile == null || mShareFile.Length == 0)
        {
            mZhuanAnSelect.SetActive (false);
        } 
        else
        {
            mZhuanAnSelect.SetActive (true);
            initZhuanAnSelectList ();
        }
        RuntimeInfos.GetInstance ().SetDictionaryDate ("getShareFile", string.Empty);

        // The PublicInterface component must be fetched before UpdateScrollView, because
        // ScrollViewAddNewOBJ creates every item through it.
        this._PublicInterface = this.GetComponent<PublicInterface>();
        //讀取 專案 範本
        string prefabPath = "Prefabs/ZhuanAn";
        this.prefab = Resources.Load(prefabPath);
        ParentNode = this.transform.Find("ScrollView/Viewport/Content");
        UpdateScrollView();

        //建立
        Transform Btn_Add = this.transform.Find("top/Btn_Add");
        Transform Btn_Delete = this.transform.Find("top/Btn_Delete");
        Transform Btn_OK = this.transform.Find("top/Btn_OK");
        Transform Btn_Load = this.transform.Find("top/Btn_Load");

        //建立
        Btn_Add.GetComponent<Button>().onClick.AddListener (ScrollViewAddNewOBJ);

        // Entering delete mode hides the add, delete and load buttons, shows OK, and puts an
        // interactable Btn_Board over every item so a tap marks it instead of opening it.
        Btn_Delete.GetComponent<Button>().onClick.AddListener(() =>
        {
            RuntimeInfos.GetInstance().SetDictionaryDate("DeleteMode", "1");
            Btn_Add.gameObject.SetActive(false);
            Btn_Delete.gameObject.SetActive(false);
            Btn_Load.gameObject.SetActive(false);
            Btn_OK.gameObject.SetActive(true);
            DeleteMode = true;
            // Normal item clicks are detached here and reattached by BtnResumeListener when OK
            // finishes.
            this._PublicInterface.BtnRemoveListener();
            for (int i = 0; i < ParentNode.childCount; i++)
            {
                Transform cc = ParentNode.GetChild(i);
                cc.Find("Btn_Board").gameObject.SetActive(true);
                cc.Find("Btn_Board").GetComponent<Button>().interactable = true;
            }
        });

        // Leaving delete mode first checks whether anything is marked; only then does it ask for
        // confirmation before deleting.
        Btn_OK.GetComponent<Button>().onClick.AddListener(() =>
        {
            RuntimeInfos.GetInstance().SetDictionaryDate("DeleteMode", string.Empty);
            bool bHaveDelete = false;
            // This first pass only detects a mark, so the confirmation dialog is skipped when
            // nothing was chosen.
            for (int i = this.ScrollViewGameObjectList.Count - 1; i >= 0; i--)
            {
                ZhuanAnInfo info = this.ScrollViewGameObjectList[i];
                if (info.DeleteTarget)
                {
                    bHaveDelete = true;
                    break;
                }
            }
            // func receives the dialog's button value: 1 deletes every marked project, any other
            // value only clears the marks; in both cases delete mode ends afterwards.
            Action<int> func = (obj) =>
            {
                // The loop runs from the end so RemoveAt does not shift entries that are still to
                // be visited.
                for (int i = this.ScrollViewGameObjectList.Count - 1; i >= 0; i--)
                {
                    ZhuanAnInfo info = this.ScrollViewGameObjectList[i];
                    if (info.DeleteTarget)
                    {
                        if (obj == 1)
                        {
                            // Deletion removes the stored project, its screenshot folder and the
                            // list entry, keyed by the same project ID.
                            UserData.getInstance().deleteProjectByProjectID(info.ZhuanAnID);

                            MyCaptureScreenshot.deleteProjectPath(info.ZhuanAnID);
                            this.ScrollViewGameObjectList.RemoveAt(i);
                        } else
                        {
                            info.DeleteTarget = false;
                        }
                    }
                }
                Thread.Sleep(100);
                this._PublicInterface.BtnResumeListener();
                // Rebuilding the view after removal also recomputes item positions, so no gap is
                // left where deleted items were.
                this.UpdateScrollView();
                Btn_Add.gameObject.SetActive(true);
                Btn_Delete.gameObject.SetActive(true);
                Btn_Load.gameObject.SetActive(true);
                Btn_OK.gameObject.SetActive(false);
                DeleteMode = false;

                // The Btn_Board overlays of the rebuilt items are hidden so taps reach the normal
                // item buttons again.
                for (int i = 0; i < ParentNode.childCount; i++)
                {
                    Transform cc = ParentNode.GetChild(i);
                    cc.Find("Btn_Board").gameObject.SetActive(false);
                }
                initMoveSlider();
            };
            if (bHaveDelete)
            {
                Warnning warnning = this.GetComponent<Warnning>();
                warnning.showWarning("Prefabs/Warnning/CoverWarnning");
                string waString = CSVManger.GetInstance().GetStringByKey("Delete Project Confirm");
                warnning.setWarnningText(waString);
                // The dialog passes the pressed button's value straight to func, so only the
                // button that reports 1 confirms deletion.
                warnning.setBtnClickBack(new Action<int>((obj) =>
                {
                    warnning.hideWarnning();
                    func(obj);
                }));
            } else
            {
                // Nothing was marked, so func(0) just restores the normal layout without deleting.
                func(0);
            }
        });

        // Loading a project from the device needs a connected BLE item; without one only a
        // dismissable connect warning is shown.
        Btn_Load.GetComponent<Button>().onClick.AddListener(() => {
            Debug.Log("点击下载专案...");
            Warnning warnning = this.GetComponent<Warnning>();
            if (BLEScript.getInstance().getConnectedBLEItem() == null)
            {
                warnning.showWarning("Prefabs/Warnning/ConnectWarnning");
                warnning.setBtnClickBack(new Action<int>((obj) => {
                    warnning.hideWarnning();
                }));
            }
            else
            {
				warnning.showWarning("Prefabs/Warnning/ConnectWarnning");
				string wString = CSVManger.GetInstance().GetStringByKey("Loading project");
				warnning.setWarnningText (wString);
				// Cancel stops sending, detaches the reply callbacks and clears bExporting so a
				// later load or export can start.
				warnning.setBtnText("Cancle", 0);
				warnning.setBtnClickBack(new Action<int>((obj) => {
					CancleExportToDeviceLoadFromDevice();
					warnning.hideWarnning();
					bExporting = false;
				}));

				// The loading dialog is still shown when a transfer is already running, but no
				// second request is started.
				if (bExporting)
					return;
				bExporting = true;
				mResendDataCount = 0;
				{
					//get data from device.
					Project.ProjectInfo curProjectInfo = new ProjectInfo ();
					BLEHandler.setCurProjectInfo (curProjectInfo);
					// Any raw data received resets the resend count, so a slow but still answering
					// device is not abandoned after three timeouts.
					BLEHandler.getInstance().testReceiveDataBack = (byte[] obj) =>
					{
						mResendDataCount = 0;
					};
					// receiveDataBack is called once per reply and drives the rest of the
					// download.
					BLEHandler.getInstance().setReceiveDataBackFunction(receiveDataBack);
					BLESender.getInstance().QueryProjectIDRequest();
					// If no reply arrives within 3.5 seconds, loadProjectTimeOut resends the last
					// message.
					Invoke("loadProjectTimeOut", 3.5f);
				}
            }
        });

        // OK is only shown while delete mode is active.
        Btn_OK.gameObject.SetActive(false);
        showSelectProject();
        initMoveSlider();
    }

    void initMoveSlider()
    {
            // Recomputes the slider that goes with the scroll view; called again after every
            // change to the item count.
            mScrollSlider.initMoveSlider();
    }
    /// <summary>
    /// When a current project exists, the content is scrolled so its item sits near the horizontal
    /// middle. Example: an item at x 1100 gives 640 - 1100 = -460, which is then limited to the
    /// range from -content width to 0.
    /// </summary>
    void showSelectProject()
    {
        if (BLEHandler.getCurProjectInfo() != null)
        {
            ArrayList list = UserData.getInstance().getAllProjectInfo();
            Vector3 childPosition = Vector3.zero;
            for (int i=0; i<list.Count; i++)
            {
                ProjectInfo pp = (ProjectInfo)list[i];
                if (pp.projectID == BLEHandler.getCurProjectInfo().projectID)
                {
                    childPosition = this.ParentNode.GetChild(i).GetComponent<RectTransform>().anchoredPosition3D;
                    break;
                }
            }
            Vector3 pSize = this.ParentNode.GetComponent<RectTransform>().sizeDelta;
            var pPos = this.ParentNode.GetComponent<RectTransform>().anchoredPosition3D;
            pPos.x = 1280 / 2 - childPosition.x;
            pPos.x = Mathf.Min(0 , pPos.x);
            pPos.x = Mathf.Max(-pSize.x, pPos.x);
            this.ParentNode.GetComponent<RectTransform>().anchoredPosition3D = pPos;
        }
    }

    /// <summary>
    /// Queries servos, actions, macros, servo parameters and joystick tables from the device;
    /// BLEScript.bOneByOne is set around the requests and cleared afterwards, the same bracket
    /// ExportToDevice uses before calling sendOneByOneList.
    /// </summary>
    void loadDevice()
    {
        BLESender bs = BLESender.getInstance();
        BLEScript.bOneByOne = true;
        bs.QueryServoListRequest();
        bs.QueryServoRequest(0xFF);
        bs.QueryActionListRequest();
        bs.QueryMacroListRequest();
        bs.QueryServoParameterRequest();
        bs.QueryJoystickTableListRequest();
        BLEScript.bOneByOne = false;
    }

    /// <summary>
    /// Passes each fixed string in t to BLEScript.readData in array order.
    /// </summary>
    void sendDataTest()
    {
        Debug.Log("sendDataTest");
        string[] t = {
            "6508B2B3-5F0C-0C78-FEBD-9D557297C095,134C051DB375040069E1F505F1",
            "6508B2B3-5F0C-0C78-FEBD-9D557297C095,134C051D2B4E04000311121337",
            "6508B2B3-5F0C-0C78-FEBD-9D557297C095,134C051D354E220003115B000000120B2D0000001200000000350BA1F600001300000000020BCBEF0000A2",
            "6508B2B3-5F0C-0C78-FEBD-9D557297C095,134C051D3B75260001006BE1F505A8525C4F3100000000000000000000000000000000000000000000000000000074",
            "6508B2B3-5F0C-0C78-FEBD-9D557297C095,134C051D6375260001006AE1F505E85DC6963100000000000000000000000000000000000000000000000000000097",
            "6508B2B3-5F0C-0C78-FEBD-9D557297C095,134C051D957548000200110A00230031002D003100000000000000000000000000000000000000000000000000210A00230032002D00310000000000000000000000000000000000000000000000000080",
            "6508B2B3-5F0C-0C78-FEBD-9D557297C095,134C051D4B9C2600010068E1F50547644667000000000000000000000000000000000000000000000000000000002A",
            "6508B2B3-5F0C-0C78-FEBD-9D557297C095,134C051D457530006BE1F505A8525C4F31000000000000000000000000000000000000000000000000000000020011F6FF640021F6FF64006D",
            "6508B2B3-5F0C-0C78-FEBD-9D557297C095,134C051D6D7532006AE1F505E85DC6963100000000000000000000000000000000000000000000000000000001006BE1F50500640100E803000043",
            "6508B2B3-5F0C-0C78-FEBD-9D557297C095,134C051D494E0200FF0019"};
        for (int i=0; i<t.Length; i++)
        {
            BLEScript.getInstance().readData(t[i]);
        }
    }

    /// <summary>
    /// Called 3.5 seconds after a load request with no reply. The first three calls resend and
    /// reschedule (count 0 to 1, 1 to 2, 2 to 3); the fourth gives up, so a silent device is
    /// abandoned about 14 seconds after the request.
    /// </summary>
    void loadProjectTimeOut()
    {
        Debug.Log("loadProjectTimeOut");
        if (mResendDataCount < 3)
        {
            mResendDataCount++;
            Invoke("loadProjectTimeOut", 3.5f);
            BLEScript.getInstance().resendMsg();
            return;
        }
        // Giving up clears bExporting and detaches the callbacks before the timeout message is
        // shown.
        bExporting = false;
        CancleExportToDeviceLoadFromDevice();
        Warnning warnning = this.GetComponent<Warnning>();
        warnning.showWarning("Prefabs/Warnning/ConnectWarnning");
		string wString = CSVManger.GetInstance().GetStringByKey("Load project timeout");
		warnning.setWarnningText (wString);
		warnning.setBtnClickBack(new Action<int>((obj) => {
            warnning.hideWarnning();
        }));
    }

    /// <summary>
    /// Handles each reply during a download. Every reply cancels the pending timeout and resets the
    /// resend count; the reply code decides which follow-up queries are issued, and the download
    /// counts as finished once BLEScript.mSendOneByOneData is empty.
    /// </summary>
    public void receiveDataBack(int command)
    {
        //下載專案時，收到的指令處理
        BLESender bs = BLESender.getInstance();
        Debug.Log("receiveDataBack:" + command);
        BLEScript.bOneByOne = true;
        ProjectInfo pi =  BLEHandler.getCurProjectInfo();
        CancelInvoke("loadProjectTimeOut");
        mResendDataCount = 0;
        // For reply code 30131 the code checks whether a local project already has the ID the
        // device reported in pi.projectID.
        if (command == 30131)
        {
            ProjectInfo checkProjectinfo = UserData.getInstance().getProjectInfoByProjectID(pi.projectID);
            // No clash: the download proceeds under the next free project name.
            if (checkProjectinfo == null)
            {
                pi.projectName = UserData.getInstance().getNextProjectName();
                Debug.Log("专案名:" + pi.projectName);
                loadDevice ();
                Invoke("loadProjectTimeOut", 3.5f);
            } else
            {
                // On an ID clash the user picks between YES (value 1), which overwrites the local
                // project keeping its name and ID, and NO (value 0), which stores the download as
                // a new project.
                Warnning warnning = this.GetComponent<Warnning>();
                warnning.showWarning("Prefabs/Warnning/CoverWarnning");
                warnning.setBtnText("YES", 1);
                warnning.setBtnText("NO", 0);
                warnning.setBtnClickBack(new Action<int>((obj) => {
                    if (obj == 0) //新增
                    {
                        // If the next ID still equals the clashing one, one more ID is drawn so
                        // the new project cannot replace the existing one.
                        pi.projectID = ProjectInfo.getNextProjectID();
                        if (pi.projectID == checkProjectinfo.projectID)
                        {
                            pi.projectID = ProjectInfo.getNextProjectID();
                        }
                        pi.projectName = UserData.getInstance().getNextProjectName();
                        Debug.Log("取消，新名字：" + pi.projectName + ", 专案ID：（" + pi.projectID + "," + checkProjectinfo.projectID + ")");
                    } else //覆蓋
                    {
                        pi.projectName = checkProjectinfo.projectName;
                        Debug.Log("覆盖，名字：" + pi.projectName);
                    }

                    loadDevice ();
					// Here the queued queries are sent explicitly, because this branch runs later
					// from the dialog rather than in the middle of a reply.
					BLEScript.getInstance().sendOneByOneList();

					warnning.showWarning("Prefabs/Warnning/ConnectWarnning");
					string wString = CSVManger.GetInstance().GetStringByKey("Loading project");
					warnning.setWarnningText (wString);
					warnning.setBtnText("Cancle", 0);
					warnning.setBtnClickBack(new Action<int>((obj2) => {
						CancleExportToDeviceLoadFromDevice();
						warnning.hideWarnning();
						bExporting = false;
					}));

					// The timeout is armed again because the dialog delayed the queries past the
					// earlier CancelInvoke.
					Invoke("loadProjectTimeOut", 3.5f);
                }));
            }
            // Returning here skips the completion check, since the queries of this branch are only
            // queued once the user answers.
            return;
        } else if (command == 30011)
        {
            // Each of these reply codes follows a list reply, and one detail query is queued per
            // ID found in the matching list of pi.
            for (int i = 0; i < pi.actionsList.Count; i++)
            {
                ProjectInfo.ActionInfo ai = pi.actionsList[i];
                bs.QueryActionRequest(ai.actionID);
            }
        } else if (command == 30051)
        {
            for (int i = 0; i < pi.macroList.Count; i++)
            {
                ProjectInfo.MacroInfo mi = pi.macroList[i];
                bs.QueryMacroRequest(mi.macroID);
            }
        } else if (command == 40011)
        {
            for (int i = 0; i < pi.joystickList.Count; i++)
            {
                ProjectInfo.JoystickInfo ji = pi.joystickList[i];
                bs.QueryJoystickTableRequest(ji.joystickID);
            }
        }

        BLEScript.bOneByOne = false;
        // An empty queue means every requested item has arrived, so the project is finalised and
        // saved.
        if (BLEScript.mSendOneByOneData.Count == 0)
        {
            Debug.Log ("接收完毕！！");
            // The callbacks are detached first so late replies no longer reach this handler.
            BLEHandler.getInstance().setReceiveDataBackFunction (null);
            BLEHandler.getInstance().testReceiveDataBack = null;
            changeAngleUnityType (ProjectInfo.UnitType.UnitTypeDegree);

            // The loaded data is normalised before saving: display servo IDs set up, servos of all
            // actions added, and actions reset by angle correction.
            pi.initDisplayServoIDs();
            pi.addAllActionsServos();
            pi.resetAllActionByAngleCorrection();

            Debug.Log("保存专案 ID：" + pi.projectID);
            Data.UserData.UserData.getInstance().saveProjectInfo(pi);
            // The view is rebuilt before scrolling because gotoZhuanAn looks up the item by its
            // index in the stored list.
            UpdateScrollView();
            gotoZhuanAn(BLEHandler.getCurProjectInfo().projectID);
            bExporting = false;

            CancelInvoke("loadProjectTimeOut");

            Warnning warnning = this.GetComponent<Warnning>();
            warnning.showWarning ("Prefabs/Warnning/ConnectWarnning");
			string wString = CSVManger.GetInstance().GetStringByKey("Load project Successfully");
			warnning.setWarnningText (wString);
			warnning.setBtnClickBack(new Action<int>((obj) => {
				warnning.hideWarnning();
			}));
            initMoveSlider();
            return;
        } else
        {
            // Replies that do not finish the download rearm the timeout for the next one.
            Invoke("loadProjectTimeOut", 3.5f);
        }

    }

    /// <summary>
    /// Scrolls the content so the item of projectID is centred when possible. Example with frame
    /// 1280, content 3000 and item at 2500: 640 - 2500 = -1860, raised to 1280 - 3000 = -1720, then
    /// kept at or below 0, giving -1720.
    /// </summary>
    void gotoZhuanAn(int projectID)
    {
        Vector2 frameSize = this.GetComponent<RectTransform>().sizeDelta;
        ArrayList list = UserData.getInstance().getAllProjectInfo();
        int index = -1;
        for (int i=0; i<list.Count; i++)
        {
            ProjectInfo pp = (ProjectInfo)list[i];
            if (pp.projectID == projectID)
            {
                index = i;
                break;
            }
        }
        // An ID that is not stored leaves the scroll position unchanged.
        if (index >= 0)
        {
            GameObject child = ParentNode.transform.GetChild(index).gameObject;
            var childPosition = child.transform.GetComponent<RectTransform>().anchoredPosition3D;

            Vector2 pSize = this.ParentNode.GetComponent<RectTransform>().sizeDelta;
            var pPos = this.ParentNode.GetComponent<RectTransform>().anchoredPosition3D;
            Debug.Log("");
            pPos.x = frameSize.x / 2 - childPosition.x;
            pPos.x = Mathf.Max(pPos.x, frameSize.x - pSize.x);
            pPos.x = Mathf.Min(pPos.x, 0);
            this.ParentNode.GetComponent<RectTransform>().anchoredPosition3D = pPos;
        }
    }

    /// <summary>
    /// Builds the import panel: the first child is kept as the entry for importing as its own
    /// project, and one entry per stored project is added after it.
    /// </summary>
    void initZhuanAnSelectList()
    {
        float itemH = 300;

        GameObject ParentObj = mZhuanAnSelect.transform.Find("bg/Scroll View/Viewport/Content").gameObject;
        GameObject c0 = ParentObj.transform.GetChild(0).gameObject;
        // Destroy only takes effect at the end of the frame, so DetachChildren empties the list at
        // once and c0 is put back as the only child.
        for (int i=1; i<ParentObj.transform.childCount; i++)
        {
            GameObject.Destroy(ParentObj.transform.GetChild(i).gameObject);
        }
        ParentObj.transform.DetachChildren();
        c0.transform.SetParent(ParentObj.transform);
        c0.transform.Find("btn").GetComponent<Button>().onClick.AddListener(() => {
            this.selectZhuanAnItem(0, 0);
        });
        c0.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);

        UnityEngine.Object o0 = Resources.Load ("Prefabs/Project/ZhuanItem");
        ArrayList list = UserData.getInstance().getAllProjectInfo();
        foreach (ProjectInfo pi in list)
        {
            GameObject newsObj = Instantiate(o0) as GameObject;
            // childCount is read before SetParent, so i equals the index this entry will occupy
            // and matches what selectZhuanAnItem compares.
            int i = ParentObj.transform.childCount;
            newsObj.transform.Find("Btn_Action/Name/Text").GetComponent<Text>().text = pi.projectName;
            newsObj.transform.Find("Btn_Action").GetComponent<Button>().onClick.AddListener(() => {
                this.selectZhuanAnItem(i, pi.projectID);
            });
            newsObj.transform.localScale = new Vector3(1f, 1f, 1f);
            newsObj.transform.SetParent(ParentObj.transform);

        }
        // Content width is 300 per entry and each entry is centred in its slot; with three
        // children the width is 900 and the centres are 150, 450 and 750.
        ParentObj.GetComponent<RectTransform>().sizeDelta = new Vector2(itemH * ParentObj.transform.childCount, 0);
        for (int i = 0; i < ParentObj.transform.childCount; i++)
        {
            ParentObj.transform.GetChild(i).GetComponent<RectTransform>().anchoredPosition3D = new Vector3(itemH * i + itemH / 2, 0, 0);
        }

        // OK imports the shared file: with entry 0 selected the file keeps its own ID unless that
        // ID is taken, in which case it gets a new one; otherwise it takes the selected project's
        // ID and replaces that project on save.
        mZhuanAnSelect.transform.Find("bg/btn_OK").GetComponent<Button>().onClick.AddListener(() => {
            ProjectInfo shareProjectInfo = DataBase.LoadXml(mShareFile);
            int selID = this.mSelectZhuanAnID;
            if (this.mSelectZhuanAnID == 0)
            {
                ProjectInfo temp = UserData.getInstance().getProjectInfoByProjectID(shareProjectInfo.projectID);
                if (temp != null)
                {
                    shareProjectInfo.projectID = ProjectInfo.getNextProjectID();
                }
            } else
            {
                shareProjectInfo.projectID = selID;
            }
            UserData.getInstance().saveProjectInfo(shareProjectInfo);
            Debug.Log ("mZhuanAnSelect " + (mZhuanAnSelect != null));
            mZhuanAnSelect.gameObject.SetActive(false);
            this.UpdateScrollView();
            this.gotoZhuanAn(shareProjectInfo.projectID);
            Debug.Log("UpdateScrollView: ok");
        });

        // Entry 0 starts selected, so a plain OK imports without overwriting anything.
        this.selectZhuanAnItem(0, 0);
    }

    /// <summary>
    /// Rebuilds ScrollViewGameObjectList from storage in stored order. Every entry gets the
    /// localized "Joystick" label, and a project's first joystick is renamed to it in memory only.
    /// </summary>
    void getAllProjectInfo()
    {
        ScrollViewGameObjectList.Clear();
        ArrayList list = UserData.getInstance().getAllProjectInfo();

        foreach (ProjectInfo pi in list)
        {
            String str_joyStick = CSVManger.GetInstance().GetStringByKey("Joystick");
            if (pi.joystickList.Count > 0)
            {
                ProjectInfo.JoystickInfo joystick = pi.joystickList[0];
                joystick.name = str_joyStick;
            }
            ZhuanAnInfo info = new ZhuanAnInfo(pi.projectName, str_joyStick, false);
            info.ZhuanAnID = pi.projectID;
            ScrollViewGameObjectList.Add(info);
        }
    }

    /// <summary>
    /// Records the chosen ID and shows the selection frame only on the child at index.
    /// </summary>
    void selectZhuanAnItem(int index, int id)
    {
        mSelectZhuanAnID = id;
        GameObject ParentObj = mZhuanAnSelect.transform.Find("bg/Scroll View/Viewport/Content").gameObject;
        for (int i = 0; i < ParentObj.transform.childCount; i++)
        {
            if (index == i)
            {
                ParentObj.transform.GetChild(i).transform.Find("BoardImage_Selected").gameObject.SetActive(true);
            } else
            {
                ParentObj.transform.GetChild(i).transform.Find("BoardImage_Selected").gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Rebuilds every item from storage: old children are removed, the content width is reset to
    /// 112, and each record is added again through ScrollViewAddNewOBJ.
    /// </summary>
    private void UpdateScrollView()
    {
        getAllProjectInfo();
        Debug.Log("ZhuanAnDang UpdateScrollView");
        for (int i = 0; i < ParentNode.childCount; i++)
        {
            GameObject child = ParentNode.GetChild(i).gameObject;
            GameObject.Destroy(child);
        }
        // Detaching empties the children at once, because Destroy is deferred and
        // ScrollViewAddNewOBJ must start from an empty content.
        ParentNode.DetachChildren();
        Vector2 cv2 = ParentNode.GetComponent<RectTransform>().sizeDelta;
        cv2.x = 112;
        cv2.y = 0;
        ParentNode.GetComponent<RectTransform>().sizeDelta = cv2;


        // The list is copied and cleared because ScrollViewAddNewOBJ appends each record and uses
        // the current count as its index.
        List<ZhuanAnInfo> temp = new List<ZhuanAnInfo>(this.ScrollViewGameObjectList);
        ScrollViewGameObjectList.Clear();

        for (int i=0; i<temp.Count; i++)
        {
            ScrollViewAddNewOBJ(temp[i]);
        }
    }

    //新增一個專案列表的項目
    private void ScrollViewAddNewOBJ(ZhuanAnInfo info)
    {
        // The item's index is its position in ScrollViewGameObjectList, and it sets its x: index 0
        // sits at 400 and index 2 at 400 + 2 * 700 = 1800.
        int index = ScrollViewGameObjectList.Count;
        Vector3 loc = new Vector3(400 + (index * itemZhuanAnW), 0, 0);

        if (this._PublicInterface == null)
        {
            Debug.Log ("_PublicInterface == null");
        }
        // ScrollViewController is given the parent, the item size, the template and the position,
        // and its returned object is filled in below.
        GameObject NewObj = _PublicInterface.ScrollViewController(ParentNode, new Vector2(itemZhuanAnW, 0), prefab, loc);
        InputField ifd = NewObj.GetComponentInChildren<InputField>();
        if (ifd != null)
        {
            // A non-empty name is saved to the stored project; an empty one is rejected and the
            // field shows the stored name again.
            ifd.onEndEdit.AddListener((string inp) => {
                ProjectInfo pp = UserData.getInstance().getProjectInfoByProjectID(info.ZhuanAnID);
                if (inp.Length > 0)
                {
                    pp.projectName = inp;
                    UserData.getInstance().saveProjectInfo(pp);
                } else
                {
                    ifd.text = pp.projectName;
                }
            });
        }
        NewObj.transform.Find("Btn_Example/Name/Text").GetComponent<Text>().text = info.ZhuanAnName;
        NewObj.transform.Find("RockerUse/Text").GetComponent<Text>().text = info.RockerName;
        // Only in delete mode does a tap toggle both the visible BoardImage and the record's mark
        // that the OK handler reads.
        NewObj.transform.Find("Btn_Board").GetComponent<Button>().onClick.AddListener(() => {
            if (DeleteMode)
            {
                GameObject og = NewObj.transform.Find("BoardImage").gameObject;
                og.SetActive(!og.activeSelf);
                info.OnOffDeleteTarget();
                this.ScrollViewGameObjectList[index] = info;
            }
        });

        // Every button of the item makes its project the current one; Btn_ZhuanAn and Btn_Example
        // also clear the shared paramInt list.
        Button[] btnArr1 = NewObj.GetComponentsInChildren<Button>();
        for (int i=0; i<btnArr1.Length; i++)
        {
            if (btnArr1[i].name == "Btn_ZhuanAn" || btnArr1[i].name == "Btn_Example")
            {
                this._PublicInterface.setClickBack(btnArr1[i], (btnName) => {
                    ProjectInfo pi1 = UserData.getInstance().getProjectInfoByProjectID(info.ZhuanAnID);

                    BLEHandler.setCurProjectInfo(pi1);
                    PublicInterface.passParam.paramInt.Clear();
                });
            } else
            {
                this._PublicInterface.setClickBack(btnArr1[i], (btnName) => {
                    ProjectInfo pi1 = UserData.getInstance().getProjectInfoByProjectID(info.ZhuanAnID);

                    BLEHandler.setCurProjectInfo(pi1);
                });
            }
        }

        // The item shows the project's stored screenshot, found by project ID.
        Image imgTemp = NewObj.transform.Find("Btn_Example/Image").GetComponent<Image>();
        string imgPath = MyCaptureScreenshot.getProjectImagePath(info.ZhuanAnID);
        MyCaptureScreenshot.showImageToImageObject(imgTemp, imgPath);

        Button btn_export = NewObj.transform.Find("Btn_Export").GetComponent<Button>();
        // Export needs a connected device and is ignored in delete mode; the progress dialog opens
        // before the transfer, and a running transfer is not started twice.
        btn_export.onClick.AddListener(() => {
            if (DeleteMode)
                return;
            if (BLEScript.getInstance().getConnectedBLEItem() == null)
            {
                Warnning warnning = this.GetComponent<Warnning>();
                warnning.showWarning("Prefabs/Warnning/ConnectWarnning");
                warnning.setBtnClickBack(new Action<int>((obj) => {
                    warnning.hideWarnning();
                }));
            }
            else
            {
				Warnning warnning = this.GetComponent<Warnning>();
				warnning.showWarning("Prefabs/Warnning/ConnectWarnning");
				string wString = CSVManger.GetInstance().GetStringByKey("LoadingToChip");
				warnning.setWarnningText (wString);
				warnning.setBtnText("Cancle", 0);
				warnning.setBtnClickBack(new Action<int>((obj) => {
					CancleExportToDeviceLoadFromDevice();
					warnning.hideWarnning();
					bExporting = false;
				}));
                if (!bExporting)
				    ExportToDevice(info.ZhuanAnID);
            }
        });
        //BtnShare 輸出檔案
        Button btn_BtnShare = NewObj.transform.Find("Btn_Share").GetComponent<Button>();
        // Sharing makes the project current and hands the full path of its stored XML to
        // BLEScript.ShareFileOut.
        btn_BtnShare.onClick.AddListener(() => {
            ProjectInfo pPro1 = UserData.getInstance().getProjectInfoByProjectID(info.ZhuanAnID);
            BLEHandler.setCurProjectInfo(pPro1);
            int projectID = pPro1.projectID;
            string fullPath = MyXML.UserDataXML.getFullPathByProjectID (projectID);
            BLEScript.getInstance ().ShareFileOut (fullPath);
        });

        // The record is appended last, so its position equals the index captured above.
        ScrollViewGameObjectList.Add(info);
    }

    /// <summary>
    /// Sets the angle unit from the current project's IsAngleUnitDegree and then calls
    /// setAllServosLock with false.
    /// </summary>
    void initZhuanAn(bool bSameID)
    {
        if (BLEHandler.getCurProjectInfo().IsAngleUnitDegree)
        {
            changeAngleUnityType(ProjectInfo.UnitType.UnitTypeDegree);
        }
        else
        {
            changeAngleUnityType(ProjectInfo.UnitType.UnitTypeADC);
        }
        setAllServosLock(false, null, true);
    }

    /// <summary>
    /// Stops every pending send, detaches both reply callbacks and cancels both timeouts; it leaves
    /// bExporting alone, so callers clear it themselves.
    /// </summary>
    void CancleExportToDeviceLoadFromDevice()
    {
        BLEScript.getInstance().stopAllSendList();
        BLEHandler.getInstance().setReceiveDataBackFunction(null);
        BLEHandler.getInstance().testReceiveDataBack = null;
        CancelInvoke("ExportTimeOut");
        CancelInvoke("loadProjectTimeOut");
        this.mResendDataCount = 0;
    }

    /// <summary>
    /// Queues the whole project for the device in a fixed order: clear data, memory size query,
    /// project ID, the first joystick table only, each macro, each action with its current servo
    /// moves, then servo parameters. After that the queue is sent, replies go to exportDataBack,
    /// and the timeout is armed.
    /// </summary>
    public void ExportToDevice(int projectID)
    {
        bExporting = true;
        ProjectInfo pi = UserData.getInstance().getProjectInfoByProjectID(projectID);
        BLEHandler.setCurProjectInfo(pi);
        mResendDataCount = 0;
        BLEScript.bOneByOne = true;
        BLESender.getInstance().ClearAllDataRequest();
        BLESender.getInstance().QueryMemorySizeRequest();
        BLESender.getInstance().WriteProjectIDRequest(projectID);
        if (pi.joystickList.Count > 0)
        {
            ProjectInfo.JoystickInfo ji = pi.joystickList[0];
            //joystickID
            BLESender.getInstance().AddJoystickTableRequest(ji.joystickID, ji.name, new ArrayList(ji.buttons));
        }
        for (int i = 0; i < pi.macroList.Count; i++)
        {
            ProjectInfo.MacroInfo mi = pi.macroList[i];
            BLESender.getInstance().AddMacroRequest(mi.macroID, mi.name, mi.items);
        }
        for (int i = 0; i < pi.actionsList.Count; i++)
        {
            ProjectInfo.ActionInfo ai = pi.actionsList[i];
            ArrayList servoList = new ArrayList();
            // getCurrectMovesOfAction supplies the moves actually sent for each action, copied
            // into an ArrayList for the request.
            List<ProjectInfo.ServoMove> temp = pi.getCurrectMovesOfAction(ai);
            servoList.AddRange(temp);
            BLESender.getInstance().AddActionRequest(ai.actionID, ai.name, servoList);
        }
        BLESender.getInstance().AddServoParameterRequest(pi.servos);
        BLEScript.bOneByOne = false;
        Debug.Log ("开始发送：" + BLEScript.mSendOneByOneData.Count);
        BLEScript.getInstance().sendOneByOneList();
        BLEHandler.getInstance().setReceiveDataBackFunction(exportDataBack);
        Invoke("ExportTimeOut", 3.5f);
    }

    /// <summary>
    /// Runs only while bExporting is set, so a completed or cancelled export ignores a stray call;
    /// three resends are made before the failure message.
    /// </summary>
    void ExportTimeOut()
    {
        if (bExporting)
        {
            if (mResendDataCount < 3)
            {
                mResendDataCount++;
                Debug.Log ("发送指令超时次数：" + mResendDataCount);
                Invoke("ExportTimeOut", 3.5f);
                BLEScript.getInstance().resendMsg();
                return;
            }
            Warnning warnning = this.GetComponent<Warnning>();
            bExporting = false;
            warnning.showWarning("Prefabs/Warnning/ConnectWarnning");
			string wString = CSVManger.GetInstance().GetStringByKey("LoadToChipFail");
			warnning.setWarnningText (wString);
			warnning.setBtnClickBack(new Action<int>((obj) => {
                warnning.hideWarnning();
            }));
        }
    }
    /// <summary>
    /// Every reply cancels the timeout and resets the resend count; reply code 30111 ends the
    /// export with success, and any other reply rearms the timeout.
    /// </summary>
    private void exportDataBack(int command)
    {
        CancelInvoke("ExportTimeOut");
        mResendDataCount = 0;

        if (command == 30111)
        {
            bExporting = false;
            Warnning warnning = this.GetComponent<Warnning>();
            warnning.showWarning("Prefabs/Warnning/ConnectWarnning");
			string wString = CSVManger.GetInstance().GetStringByKey("LoadToChipSuccessfully");
			warnning.setWarnningText (wString);
			warnning.setBtnClickBack(new Action<int>((obj) => {
				warnning.hideWarnning();
			}));
        } else
        {
            Invoke("ExportTimeOut", 3.5f);
        }
    }

    /// <summary>
    /// Creates and stores a new project, appends its item with the localized "Custom" label, and
    /// scrolls to it; the stored list grows first, so the new project's index matches the appended
    /// child.
    /// </summary>
    void ScrollViewAddNewOBJ()
    {
        ProjectInfo pi = UserData.getInstance().createNewProject();
        ZhuanAnInfo info = new ZhuanAnInfo(pi.projectName, CSVManger.GetInstance().GetStringByKey("Custom"), false);
        info.ZhuanAnID = pi.projectID;
        ScrollViewAddNewOBJ(info);
        gotoZhuanAn(pi.projectID);
        initMoveSlider();
    }

    /// <summary>
    /// Detaches both callbacks so BLEHandler does not call into this component after it is
    /// destroyed.
    /// </summary>
    void OnDestroy()
    {
        BLEHandler.getInstance().setReceiveDataBackFunction(null);
        BLEHandler.getInstance().testReceiveDataBack = null;
    }

}
