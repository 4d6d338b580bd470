/*
 * Runs the settings screen, whose four buttons are kept in mBtns in a fixed order. Clicking any
 * button shows only that button's "Selected" child. The FAQ and web-link buttons also open an
 * external page with Application.OpenURL. Start fills the language button's "Value" text with the
 * current language name from the CSV string table.
 */
using UnityEngine;
using UnityEngine.UI;
using CSV;
using UnityEngine.SceneManagement;

public class SettingScene : MonoBehaviour 
{
    public Button mSetLanguage;
    public Button mSetFAQ;
    public Button mSetWebLink;
    public Button mSetHTP;           // 帮助说明
    Button[] mBtns = new Button[4];

    // Use this for initialization
    void Start () {
        mBtns[0] = mSetLanguage;
        mBtns[1] = mSetFAQ;
        mBtns[2] = mSetWebLink;
        mBtns[3] = mSetHTP;
        mSetLanguage.transform.Find("Value").GetComponent<Text>().text = CSVManger.GetInstance().GetStringByKey("LanguageName");
        initBtns();
    }
    void initBtns()
    {
        for(int i = 0; i < mBtns.Length; i++)
        {
            // A per-iteration copy, because a for loop shares one variable. Capturing i would give
            // every listener the final value, 4.
            int index = i;
            mBtns[i].onClick.AddListener(()=>
            {
                selectBtn(mBtns[index]);
                // Cases 0 and 3 only change which button is highlighted.
                switch(index)
                {
                    case 0:
                        break;
                    case 1:
                        Application.OpenURL("https://servo-maker.example/apps/robo-servo-controller/faq/");
                        break;
                    case 2:
                        Application.OpenURL("https://servo-maker.example/apps/robo-servo-controller");
                        break;
                    case 3:
                        break;
                }
            });
        }
    }
    void selectBtn(Button btn)
    {
        for(int i = 0; i < mBtns.Length; i++)
        {
            // Every button needs a child named "Selected", or Find returns null here.
            GameObject obj = mBtns[i].transform.Find("Selected").gameObject;
            if(mBtns[i] == btn)
            {
                obj.SetActive(true);
            }
            else
            {
                obj.SetActive(false);
            }
        }
    }

    void Update () {
	
	}
}
