/*
 * Shared per-scene UI behaviour: buttons whose names appear in SceneButtonDic load scenes, with
 * the scene stack in RuntimeInfos handling Back. It also places tap-catching buttons over input
 * fields and dropdowns, shows the help overlay on the first visit for mSceneDataKey, and reloads
 * the Logo scene when a shared file is waiting. Awake registers the buttons found at load; Start
 * builds the overlays and the help background. BtnInfos holds optional per-button callbacks that
 * run before navigation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using BLE.Manager;
using BLE.Sender;
using System;
using Project;
using BLE.Receiver;


/**
 * All MiddleTiers has use the script 
 * 1.All the red buttons in Bottom should Register use of this script
 * 
 **/
public class PublicInterface : MonoBehaviour
{
    public Action<string> dclickBack;


    /// <summary>
    /// One entry per registered Button; clickBack is set through setClickBack.
    /// </summary>
    List<ButtonInfo> BtnInfos = new List<ButtonInfo>();
    /// <summary>
    /// Keys are GameObject names; the value "LastScene" pops the back stack instead of naming a
    /// scene.
    /// </summary>
    public Dictionary<string, string> SceneButtonDic = new Dictionary<string, string>{
        { "Btn_Back",  "LastScene"         },
        { "Btn_BTpair","Bluetooth"         },
        { "Btn_Project", "ZhuanAnDang"     },
        { "Btn_Control","RockerList"       },
        { "Btn_Setting","Setting"          },
        { "Btn_ZhuanAn","DuojiDisplay"     },
        { "RockerBar","ControlEdit"        },
        { "RockerUse","ControlUse"        },
        { "Btn_Example","ZhuanAn"        },
        { "Btn_Macro","EditMacro"          },
        { "Btn_Action","EditAction"          },
        { "SettingLanguage","Language"     },
    }; //按键跳转场景字典

    /// <summary>
    /// AppUserData key under which "1" is stored after the first help check.
    /// </summary>
    public string mSceneDataKey = string.Empty;
    /// <summary>
    /// When false, navigation buttons do nothing: no callback and no scene load.
    /// </summary>
    public bool bCanTurnPage = true;

    bool bShow = false;


    //! help
    UnityEngine.Object mPrefabBG;
    GameObject mHTPBg;
    HTP.HTPItem[] mHTPItems;
    //! endf


    //跳转参数，最初放这里为了全项目可用，但OpenGL手机不能用
    /*
     * paramStr[0]:来自场景的参数
     * paramInt[0]:来自场景的参数
     * 
     * 
     */
    public struct ParamPass
    {
        public List<string> paramStr;
        public List<int> paramInt;
        public ParamPass(int a)
        {
            paramStr = new List<string>();
            paramInt = new List<int>();
        }
    };
    /// <summary>
    /// The int argument is ignored; the constructor only creates two empty lists, which a default
    /// struct value would leave null.
    /// </summary>
    public static ParamPass passParam = new ParamPass(0);
    //跳转end

    UnityEngine.Object InputFieldEditBtn;
    /// <summary>
    /// The text before editing, restored when an edit on a field without the intInput tag ends
    /// empty.
    /// </summary>
    string LastInputFieldText = string.Empty;
    private void Awake()
    {

        // Registers the buttons present at load; the overlay prefab loaded next is only used in
        // Start.
        BtnResumeListener();
        InputFieldEditBtn = Resources.Load("Prefabs/InputFieldEditBtn");

    }
    public bool canShowHTP()
    {
        return bShow;
    }

    void Start()
    {
        ScrollRect[] scroll = transform.GetComponentsInChildren<ScrollRect>();
        foreach (ScrollRect s in scroll)
        {
            s.gameObject.AddComponent<ScrollController>();
        }

        var inputFields = transform.GetComponentsInChildren<InputField>();
        foreach (var inputField in inputFields)
        {

            if (inputField.CompareTag("intInput"))
            {
                inputField.keyboardType = TouchScreenKeyboardType.NumberPad;
            }
            if (inputField.transform.Find("Placeholder") != null)
            {
                Text phText = inputField.transform.Find("Placeholder").GetComponent<Text>();
                phText.text = string.Empty;
            }
            // A transparent-stretch button over the field catches the first tap: it hides itself
            // and focuses the field, and onEndEdit shows it again.
            GameObject editbtn = Instantiate(InputFieldEditBtn) as GameObject;
            editbtn.transform.tag = "inputfield";
            editbtn.transform.SetParent(inputField.transform);
            editbtn.transform.localScale = Vector3.one;
            editbtn.transform.localPosition = Vector3.zero;
            RectTransform rt = editbtn.GetComponent<RectTransform>();
            rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, 0);
            rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Right, 0, 0);
            rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, 0);
            rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, 0);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            var inputFieldInput = inputField;
            editbtn.GetComponent<Button>().onClick.AddListener(() =>
            {
                Debug.Log("隐藏InputField上按钮");
                LastInputFieldText = inputFieldInput.text;
                // A lone "0" is cleared so a number can be typed fresh.
                if (string.Compare(inputFieldInput.text, "0") == 0)
                {
                    inputFieldInput.text = string.Empty;
                }
                inputFieldInput.ActivateInputField();
                editbtn.SetActive(false);
            });

            inputField.onEndEdit.AddListener((string arg0) =>
            {
                Debug.Log("显示InputField上按钮");
                // An empty result becomes "0" on intInput fields and the previous text otherwise.
                if (string.Compare(arg0, string.Empty) == 0)
                {
                    if (inputFieldInput.CompareTag("intInput"))
                    {
                        inputFieldInput.text = "0";
                    }
                    else
                    {
                        inputFieldInput.text = LastInputFieldText;
                    }
                }
                editbtn.SetActive(true);
            });

            // Moved to the field's parent; SetParent keeps the world position and makes it the
            // last sibling, so it stays over the field and is drawn after it.
            editbtn.transform.SetParent(editbtn.transform.parent.parent);
        }
        Dropdown[] drops = transform.GetComponentsInChildren<Dropdown>();
        foreach (var drop in drops)
        {
            // Same overlay for dropdowns; a tap opens the list through Show.
            GameObject dropbtn = Instantiate(InputFieldEditBtn) as GameObject;
            dropbtn.transform.SetParent(drop.transform);
            dropbtn.transform.localScale = Vector3.one;
            dropbtn.transform.localPosition = Vector3.zero;
            RectTransform rt = dropbtn.GetComponent<RectTransform>();
            rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, 0);
            rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Right, 0, 0);
            rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, 0);
            rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, 0);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            dropbtn.GetComponent<Button>().onClick.AddListener(() =>
            {
                drop.Show();
            });

            dropbtn.transform.SetParent(dropbtn.transform.parent.parent);
        }

        //HTP INIT
        mPrefabBG = Resources.Load("Prefabs/WarnningBG", typeof(GameObject));
        // The help background is scaled to 1.5 and hidden at once by hideHTP.
        mHTPBg = Instantiate(mPrefabBG) as GameObject;
        mHTPBg.transform.SetParent(transform);
        mHTPBg.transform.localPosition = new Vector3(0, 0, 0);
        mHTPBg.transform.localScale = new Vector3(1.5f, 1.5f, 1);
        mHTPItems = transform.GetComponentsInChildren<HTP.HTPItem>();
        hideHTP();

        // Help is shown automatically only in scenes with an object tagged btnHelp.
        GameObject btnHelp = GameObject.FindGameObjectWithTag("btnHelp");
        if (btnHelp != null)
        {
            StartCoroutine(initHTP());
        }
        //! end
    }

    IEnumerator initHTP()
    {
        // After 1.5 s, help shows if the stored value is null or "0"; then "1" is saved so later
        // visits skip it.
        yield return new WaitForSeconds(1.5f);
        string value = AppData.AppUserData.getStringByKey(mSceneDataKey);
        bool bFirstShow = value == null || value == "0";
        if (bFirstShow)
        {
            showHTP();
        }
        else
        {
            hideHTP();
        }
        AppData.AppUserData.setStringByKey(mSceneDataKey, "1");
    }

    /// <summary>
    /// Clears earlier navigation listeners, adds a BtnInfos entry if missing, and attaches
    /// navigation only for names in SceneButtonDic; other buttons get an entry but no listener.
    /// </summary>
    public void BtnAddListener(Button btn)
    {
        BtnRemoveListener(btn);

        bool bHaveBtn = false;
        foreach (ButtonInfo bi in BtnInfos)
        {
            if (bi.btn == btn)
            {
                bHaveBtn = true;
            }
        }
        if (!bHaveBtn)
        {
            ButtonInfo bi;
            bi.btn = btn;
            bi.clickBack = null;
            BtnInfos.Add(bi);
        }


        string btnName = btn.name;
        if (SceneButtonDic.ContainsKey(btnName))
        {
            string SceneName = SceneButtonDic[btnName];
            btn.onClick.AddListener(() =>
            {
                // The callback runs first; then Back pops the stack and any other target pushes
                // the current scene before the new one loads.
                if (!bCanTurnPage)
                {
                    return;
                }
                for (int index = 0; index < BtnInfos.Count; index++)
                {
                    if (BtnInfos[index].btn == btn)
                    {
                        if (BtnInfos[index].clickBack != null)
                        {
                            BtnInfos[index].clickBack(btnName);
                        }
                        break;
                    }
                }
                string nextScene = SceneName;
                if (string.Compare(nextScene, "LastScene") == 0)
                {
                    nextScene = RuntimeInfos.GetInstance().BackToLastScene();
                }
                else
                {
                    RuntimeInfos.GetInstance().NextScene();
                }

                SceneManager.LoadScene(nextScene);
            });
        }
    }

    void BtnSceneLoad(string SceneName)
    {
        if (string.Compare(SceneName, "LastScene") == 0)
        {
            SceneName = RuntimeInfos.GetInstance().BackToLastScene();
        }
        else
        {
            RuntimeInfos.GetInstance().NextScene();
        }
        SceneManager.LoadScene(SceneName);
    }

    public void BtnAddListener(GameObject btn)
    {
        // GetComponentsInChildren without arguments skips inactive children, so only active
        // buttons are registered.
        Button[] subBtn = btn.GetComponentsInChildren<Button>();
        foreach (Button b in subBtn)
        {
            BtnAddListener(b);
        }
    }
    public void BtnRemoveListener()
    {
        Button[] btn = GetComponentsInChildren<Button>();
        foreach (Button b in btn)
        {
            BtnRemoveListener(b);
        }
    }

    /// <summary>
    /// Only buttons named in SceneButtonDic are cleared; RemoveAllListeners drops every listener
    /// added in code, including ones added elsewhere.
    /// </summary>
    public void BtnRemoveListener(Button btn)
    {
        string key = btn.name;
        if (SceneButtonDic.ContainsKey(key))
        {
            btn.onClick.RemoveAllListeners();
        }
    }

    public void BtnResumeListener()
    {
        Button[] btn = GetComponentsInChildren<Button>();
        foreach (Button b in btn)
        {
            BtnAddListener(b);
        }
    }

    public GameObject ScrollViewController(Transform Content, Vector2 ContentChange, UnityEngine.Object prefab, Vector3 NewObjectPos)
    {
        GameObject newRecord = ScrollViewControllerEX(Content, prefab, NewObjectPos);

        // Content grows by ContentChange, for example (0, 100) for each added row.
        Vector2 cSize = Content.GetComponent<RectTransform>().sizeDelta;
        cSize += ContentChange;
        Content.GetComponent<RectTransform>().sizeDelta = cSize;

        return newRecord;
    }

    public GameObject ScrollViewControllerEX(Transform Content, UnityEngine.Object prefab, Vector3 NewObjectPos)
    {
        GameObject newRecord = Instantiate(prefab) as GameObject;
        newRecord.transform.SetParent(Content);
        newRecord.GetComponent<RectTransform>().anchoredPosition3D = NewObjectPos;
        newRecord.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
        // Cuts the "(Clone)" suffix so names match SceneButtonDic keys again: "Btn_Macro(Clone)"
        // becomes "Btn_Macro".
        newRecord.name = newRecord.name.Remove(newRecord.name.IndexOf('('));

        BtnAddListener(newRecord);

        return newRecord;
    }

    /// <summary>
    /// ButtonInfo is a struct, so the changed copy is written back into the list; unregistered
    /// buttons are ignored.
    /// </summary>
    public void setClickBack(Button btn, Action<string> back)
    {
        for (int index = 0; index < BtnInfos.Count; index++)
        {
            ButtonInfo bi = BtnInfos[index];
            if (bi.btn == btn)
            {
                bi.clickBack = back;
                BtnInfos[index] = bi;
                break;
            }
        }
    }


    /// <summary>
    /// True only if every ancestor is activeSelf; the item's own active state is not checked.
    /// </summary>
    bool checkParentActive(Transform obj)
    {
        Transform parent = obj.parent;
        if (parent == null)
        {
            return true;
        }
        if (!parent.gameObject.activeSelf)
        {
            return false;
        }
        else
        {
            return checkParentActive(parent);
        }
    }

    public void showHTP()
    {
        if (!bShow)
        {
            bShow = true;
            mHTPBg.SetActive(true);

            ScrollRect[] scrs = transform.GetComponentsInChildren<ScrollRect>();
            foreach (ScrollRect scr in scrs)
            {
                scr.StopMovement();
            }

            // Searches inactive items too; items whose ancestors are all active are moved onto the
            // background and shown.
            mHTPItems = transform.GetComponentsInChildren<HTP.HTPItem>(true);
            foreach (HTP.HTPItem hi in mHTPItems)
            {
                if (hi != null)
                {
                    bool bIsActive = checkParentActive(hi.transform);
                    if (bIsActive)
                    {
                        hi.transform.SetParent(mHTPBg.transform);
                        hi.showItem(bIsActive);
                    }
                }
            }
        }
    }
    public void hideHTP()
    {
        bShow = false;
        mHTPItems = transform.GetComponentsInChildren<HTP.HTPItem>(true);
        foreach (HTP.HTPItem hi in mHTPItems)
        {
            if (hi != null)
            {
                // Each item goes back under its own mParent before the background is hidden.
                hi.transform.SetParent(hi.mParent);
                hi.showItem(false);
            }
        }
        mHTPBg.SetActive(false);
    }


    void Update()
    {
        // Any new first touch closes the help overlay.
        if (Input.touches.Length > 0 &&
           Input.touches[0].phase == TouchPhase.Began)
        {
            if (bShow)
            {

                hideHTP();
            }
        }
    }

    public struct ButtonInfo
    {
        public Button btn;
        public Action<string> clickBack;
    };


    void OnApplicationFocus()
    {
        // A non-empty shared-file key reloads the Logo scene; otherwise shareFileBack is
        // registered when a BLEScript instance exists.
        String shareFile = AppData.AppUserData.getStringByKey("getShareFileKey");
        Debug.Log("OnApplicationFocus shareFile：" + shareFile);
        if (shareFile != null && shareFile.Length > 0)
        {
            Debug.Log("1 检查到有新的分享文件到来："+ shareFile);
            SceneManager.LoadScene("Logo");
        } else {
            if (BLEScript.getInstance() == null) { //经常性空指针
                Debug.Log("buyinggai");
            } else {
                BLEScript.getInstance().setShareFileBack(shareFileBack);
            }
        }
    }

    public void shareFileBack(String shareFile) {
        Debug.Log("2 检查到有新的分享文件到来：" + shareFile);
        SceneManager.LoadScene("Logo");
    }

    void OnDestroy()
    {

    }
}
