/*
 * Manages the rocker list screen: a fixed PS2 row, whose name lives in PlayerPrefs, followed by
 * one row per stored rocker, each with an editable name. The add button opens a template board
 * where one template is picked, and its close button creates and saves a new rocker from that
 * pick. Delete mode lets rows be marked, and the OK button removes the marked ones from the list
 * and from storage. The list of RockerInfo structs mirrors the rows by position, and each row's
 * click handler writes back to that index.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class RockerList : MonoBehaviour {
   
	static string mPS2NameKey = "mPS2NameKey";

    /// <summary>
    /// A struct, so handlers change a copy and must write it back into the list at the row's index.
    /// </summary>
    private struct RockerInfo
    {
        public string Name;
        public int rockerID;
        /// <summary>
        /// Set to the initial name and not changed by renames.
        /// </summary>
        private string _type;
	    public bool DeleteTarget;

        public RockerInfo(string n , int ID)
        {
            Name = n;
            DeleteTarget = false;
            _type = n;
            rockerID = ID;
        }

        public string Type { get { return _type; } }

	    public void OnOffDeleteTarget()
	    {
			DeleteTarget = !DeleteTarget;
	    }
    }
    private List<RockerInfo> ScrollViewRockerNameList = new List<RockerInfo>();

    private Transform ParentNode;
    private PublicInterface _PublicInterface;
    private UnityEngine.Object prefab;

	private bool DeleteMode;

    // Use this for initialization
    void Start  () {
        GameObject RockerBoard = transform.Find("SelectTemplate").gameObject;
	    _PublicInterface = GetComponent<PublicInterface>();
		ParentNode = transform.Find("Scroll View/Viewport/Content");
		
		string path = "Prefabs/RockerBar";
		prefab = Resources.Load(path);

		// ID 0 with the saved name, defaulting to "PS2"; it is added first, so it sits at index 0.
		RockerInfo ps2Controller = new RockerInfo("PS2" , 0);
		ps2Controller.Name = PlayerPrefs.GetString(mPS2NameKey, "PS2");
		ScrollViewRockerNameList.Add(ps2Controller);
		List<Rocker.RockerInfo> list = Rocker.RockerInfo.getAllRockerInfos();
		for (int i = 0; i < list.Count; i++ )
		{
		    ScrollViewRockerNameList.Add(new RockerInfo(list[i].mRockerName, list[i].mRockerID));
		}
        UpdateScrollView();

		Transform Btn_Add = transform.Find("top/Btn_Add");
		Transform Btn_Delete = transform.Find("top/Btn_Delete");
		Transform Btn_OK = transform.Find("top/Btn_OK");
		Transform return_btn = transform.Find("top/Btn_Back");
	    mBtnOK = RockerBoard.transform.Find("Btn_Close").GetComponent<Button>();
		Btn_Add.GetComponent<Button>().onClick.AddListener(() => 
		{
		    RockerBoard.SetActive(true);
		});

		Btn_Delete.GetComponent<Button>().onClick.AddListener(() =>
		{
			// Shared runtime flag, cleared again by the back button.
			RuntimeInfos.GetInstance().SetDictionaryDate("DeleteMode", "1");
			Btn_Add.gameObject.SetActive(false);
			Btn_Delete.gameObject.SetActive(false);
			Btn_OK.gameObject.SetActive(true);
			DeleteMode = true;
			_PublicInterface.BtnRemoveListener();
		});

		Btn_OK.GetComponent<Button>().onClick.AddListener(() => 
		{
		    // Walks backwards so RemoveAt does not shift entries still to be checked.
		    for (int i = ScrollViewRockerNameList.Count -1 ; i >= 0; i--)
		    {
		        RockerInfo info = ScrollViewRockerNameList[i];

		        if (info.DeleteTarget)
		        {
			        ScrollViewRockerNameList.RemoveAt(i);
					Rocker.RockerInfo.deleteRockerInfoByID(info.rockerID);
                }
		    }
            UpdateScrollView();

		    Btn_Add.gameObject.SetActive(true);
		    Btn_Delete.gameObject.SetActive(true);
		    Btn_OK.gameObject.SetActive(false);
		    DeleteMode = false;
		    _PublicInterface.BtnResumeListener();

		});

        return_btn.GetComponent<Button>().onClick.AddListener(() =>
		{
			RuntimeInfos.GetInstance().SetDictionaryDate("DeleteMode", string.Empty);
		});

	    mBtnOK.onClick.AddListener(() =>
	    {
	        selectModle();
	    });

	    // Each template button selects by its position; index is copied so every closure keeps its
	    // own value.
	    Button[] array = RockerBoard.transform.Find("Board/Scroll View").GetComponentsInChildren<Button>();
	    for (int i = 0; i < array.Length; i++)
	    {
	        int index = i;
	        array[i].onClick.AddListener(() =>
	        {
	            selectModle(index);
	        });
	    }

	    Btn_OK.gameObject.SetActive(false);
    }

    int mSelectIndex;
    string mSelectName;
    private Button mBtnOK;
    void selectModle(int index)
    {
        mSelectIndex = index;

        GameObject RockerBoard = transform.Find("SelectTemplate").gameObject;

        Button[] array = RockerBoard.transform.Find("Board/Scroll View").GetComponentsInChildren<Button>();
        for (int i = 0; i < array.Length; i++)
        {
            //绘制选中框
            if (i == index)
            {
                // The picked button's name becomes the new rocker's name.
                mSelectName = array[i].name;
            }
            array[i].transform.Find("Image").gameObject.SetActive(index == i);
        }
    }

    void selectModle()
    {
        GameObject RockerBoard = transform.Find("SelectTemplate").gameObject;
        RockerBoard.SetActive(false);
        //生成新摇杆信息
        if (mSelectName != null)
        {
            // mSelectName is not reset, so a later close reuses the last pick; with no pick yet,
            // nothing is created.
            Rocker.RockerInfo info = createNewRockerInfoByTypeIndex(mSelectIndex ,mSelectName);
            ScrollViewAddNewOBJ(new RockerInfo(info.mRockerName, info.mRockerID));
        }
    }

    private Rocker.RockerInfo createNewRockerInfoByTypeIndex(int typeindex , string name)
    {
		Rocker.RockerInfo info = Rocker.RockerInfo.createNewRockerInfo();
        info.mRockerName = name;
        // Template 0 gets no items; other templates are built from a prefab.
        if (typeindex == 0)
        {
        }
        else
        {
			string path = "Prefabs/Control/Type" + typeindex;
		    UnityEngine.Object loadPrefab = Resources.Load(path);

            GameObject GO = Instantiate(loadPrefab) as GameObject;

			//保存下信息
		    for (int i = 0; i < GO.transform.childCount; i++)
		    {
		        GameObject go = GO.transform.GetChild(i).gameObject;
		        string GONameString = go.name;
		        // The last character of the child's name is parsed as a digit, e.g. "Btn3" gives
		        // item 3, so only 0 to 9 fit and a non-digit ending throws; the child's world X
		        // and Y are stored.
		        int index = int.Parse(GONameString[GONameString.Length - 1].ToString());
				Vector3 v = go.transform.position;
				info.addItem(index , new Vector2(v.x , v.y));
		    }
        }

		info.saveTheRockerInfo();
        return info;
    }

    private void UpdateScrollView()
    {
		//销毁界面上的所有Statistics
        Button[] items = ParentNode.GetComponentsInChildren<Button>();
        foreach (var t in items)
        {
            Destroy(t.gameObject);
        }

        //添加新的Statistics
		List<RockerInfo> CopyInfo = new List<RockerInfo>(ScrollViewRockerNameList);
		// Rows are rebuilt from a copy so each re-added entry gets a count equal to its new
		// position.
		ScrollViewRockerNameList.Clear();
		for (int i = 0; i < CopyInfo.Count; i++ )
        ScrollViewAddNewOBJ(CopyInfo[i]);
    }

    private void ScrollViewAddNewOBJ(RockerInfo info)
    {
	    int count = ScrollViewRockerNameList.Count;
        // Rows stack 110 apart below -130; e.g. the third row (count 2) sits at -350.
        Vector3 v3 = new Vector3(0, -130 - count * 110);
        GameObject NewObj = _PublicInterface.ScrollViewController(ParentNode, new Vector2(0, 110), prefab, v3);

        NewObj.GetComponentInChildren<InputField>().text = info.Name;
	    NewObj.GetComponentInChildren<InputField>().onEndEdit.AddListener((string arg0) =>
	    {
		    // Empty names revert to the name captured when the row was built. Other names go to
		    // the matching stored rocker, or to the PS2 key when no stored rocker has that ID.
		    if (arg0.Length > 0)
		    {
			    Rocker.RockerInfo rockerinfo = Rocker.RockerInfo.getRockerInfoByRockerID(info.rockerID);
			    if (rockerinfo != null)
			    {
				    rockerinfo.mRockerName = arg0;
					rockerinfo.saveTheRockerInfo();
			    }
			    else
			    {
				    PlayerPrefs.SetString(mPS2NameKey , arg0);
			    }
		    }
		    else
		    {
			    NewObj.GetComponentInChildren<InputField>().text = info.Name;
		    }
	    });

	    GameObject highlight = NewObj.transform.Find("Selected").gameObject;

	    EventTrigger trigger = NewObj.AddComponent<EventTrigger>();
	    EventTrigger.Entry pointerClick = new EventTrigger.Entry();
	    pointerClick.eventID = EventTriggerType.PointerClick;
	    pointerClick.callback.AddListener((a) =>
	    {
			RuntimeInfos.GetInstance().RuntimeSundryInfos.Clear();
			RuntimeInfos.GetInstance().RuntimeSundryInfos.ID = info.rockerID;

		    // count 0 is the PS2 row, which can never be marked. The closure's own info copy is
		    // toggled and written back, so repeated clicks alternate.
		    if ((count != 0) && DeleteMode)
		    {
			    highlight = NewObj.transform.Find("Selected").gameObject;
			    highlight.SetActive(!highlight.activeSelf);
			    info.OnOffDeleteTarget();
			    ScrollViewRockerNameList[count] = info;
		    }
		});
	    trigger.triggers.Add(pointerClick);

	    ScrollViewRockerNameList.Add(info);
    }

    // Update is called once per frame
    void Update () {
		// Runs every frame, removing any object tagged "inputfield" as soon as it appears.
		GameObject[] objs = GameObject.FindGameObjectsWithTag("inputfield");
		foreach (GameObject obj in objs)
		{
			Destroy(obj);
		}
	}
}
