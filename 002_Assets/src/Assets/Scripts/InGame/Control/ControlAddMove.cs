/*
 * Drives an editor screen for a rocker layout. For ID 0 it shows a fixed PS2 prefab and hides the
 * editing buttons; for any other ID it loads a Rocker.RockerInfo and spawns one prefab per item
 * under mItems. The user can drag items, add new ones from a picker panel and delete selected
 * ones, and each of these changes is saved through saveRockerInfo. A drag is split across calls:
 * the item's pointer-down callback records the start points, Update moves the object each frame,
 * and pointer-up stores the final position.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ControlAddMove : MonoBehaviour
{
    /// <summary>
    /// Picker entry currently highlighted, parsed from the entry's name; -1 means none, and
    /// initAddItems resets it each time the picker closes.
    /// </summary>
    int mSelectIndex = -1;

    public GameObject mNewItemsNode;
    public GameObject mItems;
    public Button mBtnBack;
    public Button mBtnAdd;
    public Button mBtnDelete;
    public Button mBtnOK;
    public Text mTitle;

    /// <summary>
    /// Drag state: the object being dragged (null when idle), the pointer and object positions at
    /// pointer-down, and the factor that turns screen pixel deltas into the parent's units.
    /// </summary>
    GameObject mMoveObj;
    Vector2 mTouchDownP;
    Vector2 mObjectDownP;
    float mScale;

    /// <summary>
    /// True while delete mode is on; it blocks dragging and makes pointer-up toggle an item's
    /// selection instead.
    /// </summary>
    bool bDelete = false;
    /// <summary>
    /// Stays null on the ID 0 path, which Start uses to choose the default title.
    /// </summary>
    Rocker.RockerInfo mRi;
    
    int mRockerID = 0;
	// Use this for initialization
	void Start ()
    {
        mRockerID = RuntimeInfos.GetInstance().RuntimeSundryInfos.ID;

        mBtnAdd.onClick.AddListener(()=>
        {
            mNewItemsNode.SetActive(!mNewItemsNode.activeSelf);
        });

        mBtnDelete.onClick.AddListener(() =>
        {
            // Entering delete mode swaps the Delete button for OK; items tapped from now on toggle
            // their selection.
            mBtnDelete.gameObject.SetActive(false);
            mBtnOK.gameObject.SetActive(true);
            bDelete = true;
        });

        mBtnOK.onClick.AddListener(() =>
        {
            mBtnDelete.gameObject.SetActive(true);
            mBtnOK.gameObject.SetActive(false);
            bDelete = false;

            // Destroy is deferred to the end of the frame, so childCount and child indices stay
            // stable while this loop removes items.
            for (int i = 0; i < mItems.transform.childCount;i++ )
            {
                ControlItem ci = mItems.transform.GetChild(i).GetComponent<ControlItem>();
                if (ci.bSelected)
                {
                    mRi.deleteItemByID(ci.mRi.ID);
                    GameObject.Destroy(ci.gameObject);
                }
            }

            saveRockerInfo();
        });

        initAddItems();
        initWithRockerID(mRockerID);

        // mRi is null only on the ID 0 path, so the title falls back to the string looked up by
        // the "Default" key.
        if (mRi == null)
        {
            mTitle.text = CSV.CSVManger.GetInstance().GetStringByKey("Default");
        }
        else
        {
            mTitle.text = mRi.mRockerName;
        }

        Vector2 parentSize = transform.GetComponent<RectTransform>().sizeDelta;
        Vector3 parentScale = transform.GetComponent<RectTransform>().localScale;

        // Ratio of the parent's scaled width to the screen width; e.g. a 1920-wide parent at scale
        // 1 on a 960-pixel screen gives 2, so a 10-pixel mouse move shifts the item by 20.
        mScale = parentSize.x * parentScale.x / Screen.width;
    }

    public void initWithRockerID(int rockerID)
    {
        mRockerID = rockerID;
        // ID 0 shows the fixed PS2 prefab as a preview: no RockerInfo is loaded and the add,
        // delete and OK buttons are hidden, so nothing can be edited.
        if (mRockerID==0)
        {
            string prefabPath = "Prefabs/Control/PS2";
            UnityEngine.Object prefab = Resources.Load(prefabPath);
            GameObject ps2 = GameObject.Instantiate(prefab) as GameObject;
            ps2.transform.SetParent(mItems.transform);
            ps2.transform.GetComponent<RectTransform>().localPosition = new Vector3(0, 150, 0);
            RectTransform trans = ps2.GetComponent<RectTransform>();
            trans.localScale = new Vector3(1, 1, 1);
            mBtnAdd.gameObject.SetActive(false);
            mBtnDelete.gameObject.SetActive(false);
            mBtnOK.gameObject.SetActive(false);

            Animator anim = ps2.GetComponent<Animator>();
            // Starts the PS2 state at a fixed normalized time rather than from its beginning.
            anim.Play("PS2", 0, 0.30612245f); 
        }
        else
        {
            // Any other ID loads its saved items and spawns a prefab for each.
            mRi = new Rocker.RockerInfo();
            mRi.loadRockerInfo(rockerID);
            initWithRockerInfo(mRi);
        }
    }

    void initWithRockerInfo(Rocker.RockerInfo ri)
    {
        foreach (var item in ri.mItems)
        {
            addNewItem(item);
        }
    }

    void initAddItems()
    {
        Transform content = mNewItemsNode.transform.Find("Board/Scroll View/Viewport/Content");
        Transform btnClose = transform.Find("SelectYuansu/Btn_Close");
        btnClose.GetComponent<Button>().onClick.RemoveAllListeners();
        // Closing the picker adds the highlighted element, if any, then calls initAddItems again
        // to clear highlights, reset the selection and hide the panel; the RemoveAllListeners
        // calls keep these repeated calls from stacking handlers.
        btnClose.GetComponent<Button>().onClick.AddListener(()=>
        {
            if (mSelectIndex>0)
            {
                createNewItem(mSelectIndex);
            }

            initAddItems();
        });

        for (int i = 0;i < content.childCount; i++)
        {
            Button itemBtn = content.GetChild(i).GetComponent<Button>();
            itemBtn.transform.Find("Image").gameObject.SetActive(false);
            // Copy of i so each closure keeps its own entry index.
            int index = i;
            itemBtn.onClick.RemoveAllListeners();
            itemBtn.onClick.AddListener(()=>
            {
                string name = content.GetChild(index).name; 
                if (mSelectIndex > 0)
                {
                    // Unhighlights the previous pick by name, which relies on entries being named
                    // "yuansu" plus their index.
                    content.Find("yuansu" + mSelectIndex.ToString()+"/Image").gameObject.SetActive(false);
                }
                content.GetChild(index).Find("Image").gameObject.SetActive(true);
                // The index is the last character of the entry name, e.g. "yuansu3" gives 3, so
                // only a single-digit suffix is read.
                mSelectIndex = int.Parse(name[name.Length-1].ToString()); 

            });
        }

        mSelectIndex = -1;
        mNewItemsNode.SetActive(false);
    }

    void createNewItem(int index)
    {
        // New items start at (0,0) and are saved at once.
        Rocker.RockerInfo.RockerItem rockerItem = mRi.addItem(index,new Vector2(0,0));
        addNewItem(rockerItem);
        saveRockerInfo();
    }

    void saveRockerInfo()
    {
        mRi.saveTheRockerInfo();
    }

    GameObject addNewItem(Rocker.RockerInfo.RockerItem ri)
    {
        // The prefab is chosen by the item's numeric type, e.g. type 2 loads yuansu2.
        string path = "Prefabs/Control/yuansu"+(int)ri.type;
        UnityEngine.Object prefab = Resources.Load(path);
        GameObject NewObj = GameObject.Instantiate(prefab) as GameObject;
        NewObj.transform.SetParent(mItems.transform);
        NewObj.GetComponent<RectTransform>().localScale = new Vector3(1,1,1);

        ControlItem ci = NewObj.GetComponent<ControlItem>();
        ci.mRi = ri;
        ci.mIsMove = true;
        // Saved x and y are applied as the world position.
        NewObj.transform.position = new Vector2(ri.x, ri.y);

        ci.mPointerDown = (p) =>
        {
            // In delete mode pointer-down starts no drag.
            if (!bDelete)
            {
                mMoveObj = NewObj;
                mTouchDownP = Input.mousePosition;
                mObjectDownP = NewObj.transform.position;
            }
        };

        ci.mPointerLong = (p) =>
        {
        };

        ci.mPointerUp = (p) =>
        {
            // Any release ends the drag; the position, truncated to whole units (123.7 becomes
            // 123), is saved even when nothing moved.
            mMoveObj = null;
            if (bDelete)
            {
                ci.selectItem();
            }

            ri.x = (int)NewObj.transform.position.x;
            ri.y = (int)NewObj.transform.position.y;
            saveRockerInfo();
        };
        return NewObj;
    }
    static Action<int> eg;

    // Update is called once per frame
    void Update ()
    {
	    // While a drag is active, the object is placed at its start position plus the scaled
	    // pointer offset since pointer-down.
	    if(mMoveObj!=null&& !bDelete)
        {
            Vector2 mousePos = Input.mousePosition;
            Vector2 p = (mousePos - mTouchDownP) * mScale;
            mMoveObj.transform.position = new Vector2(mObjectDownP.x + p.x, mObjectDownP.y + p.y);
        }
	}
}
