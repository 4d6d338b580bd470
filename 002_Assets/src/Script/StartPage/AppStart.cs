/*
 * Sets the display language and wires a hidden test button. Awake reads the saved language code,
 * or derives 1, 2 or 3 from the system language and saves it, then gives it to CSV.CSVManger as
 * its column index. Start reuses that saved code to choose the button font.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class AppStart : MonoBehaviour
{
    private int mTestCount = 0;
    void Awake()
    {
        string lang = AppData.AppUserData.getStringByKey(CSV.CSVManger.LanguageKey);
        if (lang == null)
        {
            lang = "1";
            string sysLang = Application.systemLanguage.ToString();
            Debug.Log("语言：" + sysLang);
            // Simplified or generic Chinese maps to 1, Traditional Chinese to 2, and every other
            // language to 3.
            if (sysLang.CompareTo("ChineseSimplified") == 0)
            {
                lang = "1";
            }
            else if (sysLang.CompareTo("Chinese") == 0)
            {
                lang = "1";
            }
            else if (sysLang.CompareTo("ChineseTraditional") == 0)
            {
                lang = "2";
            }
            else
            {
                lang = "3";
            }
            AppData.AppUserData.setStringByKey(CSV.CSVManger.LanguageKey, lang);
        }
        CSV.CSVManger.GetInstance().mColIndex = int.Parse(lang);

    }

    // Use this for initialization
    void Start()
    {
        // Without a btnTest child, none of the setup below runs, including the font change.
        if (transform.Find("btnTest") == null)
        {
            return;
        }
        string shareFile = AppData.AppUserData.getStringByKey("getShareFileKey");
        Debug.Log("主界面：shareFile" + shareFile);
        // A non-empty stored share file sends the app straight to the ZhuanAnDang scene.
        if (shareFile != null && shareFile.Length > 0)
        {
            RuntimeInfos.GetInstance().NextScene();
            SceneManager.LoadScene("ZhuanAnDang");
        }

        transform.Find("btnTest").GetComponent<Button>().onClick.AddListener(() =>
        {
            this.mTestCount++;
            if (this.mTestCount >= 3)
            {
                this.mTestCount = 0;
                RuntimeInfos.GetInstance().NextScene();
                SceneManager.LoadScene("BLETest");
            }
            // Each tap cancels and reschedules the reset, so three taps, each within two seconds
            // of the last, open BLETest.
            this.CancelInvoke("setCountZero");
            this.Invoke("setCountZero", 2f);
        });

        string lang = AppData.AppUserData.getStringByKey(CSV.CSVManger.LanguageKey);
        // Language codes 1 to 3 select languageFont entries 0 to 2.
        var tempFont = languageFont[int.Parse(lang) - 1];
        for (int i = 0; i < mBtns.Length; i++)
        {
            mBtns[i].transform.Find("Text").GetComponent<Text>().font = tempFont;
        }
    }
    void setCountZero()
    {
        this.mTestCount = 0;
    }

    // Update is called once per frame
    void Update()
    {

    }



    public Button[] mBtns;
    public Font[] languageFont;

}
