/*
 * Builds the language menu from the header row of the CSV table "Language/Language" and marks the
 * saved language as selected. A click stores the choice, sets the CSV column index and refreshes
 * every active TextManager child. Language numbers are 1-based CSV columns, because column 0 is
 * skipped, so child i stands for column i + 1. mBtns holds the buttons in child order, and
 * selectBtn walks them to switch each "Selected" marker.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LanguageSelect : MonoBehaviour
{
    public GameObject mContent;
    private UnityEngine.Object mItemPrefab;
    private List<Button> mBtns = new List<Button>();
    private int mH = 100;
    // Start is called before the first frame update
    private void Start()
    {
        mItemPrefab = Resources.Load("Prefabs/Language");
        initLanguage();
    }

    private void initLanguage()
    {
        CSV.CSVManger.GetInstance().LoadFile("Language/Language");
        int iCol = CSV.CSVManger.GetInstance().getColNum();
        // One button per language column: with 4 columns, children 0 to 2 take their names from
        // row 1, columns 1 to 3. mContent must already have that many children.
        for (int i = 0; i < iCol - 1; ++i)
        {
            String sName = CSV.CSVManger.GetInstance().GetString(1, i + 1);
            setLanguageItem(mContent.transform.GetChild(i).gameObject, i, sName);
        }

        //获取当前语言
        String languageKey = AppData.AppUserData.getStringByKey(CSV.CSVManger.LanguageKey);
        // If no language has been saved, "1" (the first language column) is stored as the default.
        if (languageKey == null)
        {
            languageKey = "1";
            AppData.AppUserData.setStringByKey(CSV.CSVManger.LanguageKey, languageKey);
        }

        //打上标记
        int cLan = Int32.Parse(languageKey);
        // A saved key of "2" selects child 1. Int32.Parse throws if the stored value is not an
        // integer.
        selectBtn(mContent.transform.GetChild(cLan - 1).GetComponent<Button>());
    }

    private void setLanguageItem(GameObject obj, int index, string name)
    {
        obj.transform.Find("Text").GetComponent<Text>().text = name;
        Button btn = obj.GetComponent<Button>();
        mBtns.Add(btn);
        // index is captured separately for each call, so each listener stores its own language
        // number.
        btn.onClick.AddListener(delegate()
        {
            AppData.AppUserData.setStringByKey(CSV.CSVManger.LanguageKey, (index + 1).ToString());
            CSV.CSVManger.GetInstance().mColIndex = index + 1;
            selectBtn(btn);
        }
            );
    }

    private void addLanguage(string name)
    {
        int t = mContent.transform.childCount;
        // Instantiates the prefab loaded in Start and places it below the existing items. With 2
        // children and mH 100, y = -(2 + 0.5) * 100 = -250. This button is not added to mBtns.
        GameObject NewObj = Instantiate(mItemPrefab) as GameObject; //创建预制体实例
        NewObj.transform.parent = mContent.transform; //指定预制体实例的父对象
        NewObj.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0, -(t + 0.5f) * mH); //设置preUI坐标
        NewObj.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
        NewObj.transform.Find("Text").GetComponent<Text>().text = name;

        int languageIndex = t + 1;
        NewObj.GetComponent<Button>().onClick.AddListener(delegate()
        {
            AppData.AppUserData.setStringByKey(CSV.CSVManger.LanguageKey, languageIndex.ToString());
            CSV.CSVManger.GetInstance().mColIndex = languageIndex;
            selectBtn(NewObj.GetComponent<Button>());
        }
        );
    }

    private void selectBtn(Button btn)
    {
        for (int i = 0; i < mBtns.Count; i++)
        {
            GameObject selectIcon = mBtns[i].transform.Find("Selected").gameObject;
            if (mBtns[i] == btn)
            {
                selectIcon.SetActive(true);
            }
            else
            {
                selectIcon.SetActive(false);
            }
        }

        // Without the includeInactive flag, only active TextManager children re-read their text.
        TextManager[] objs = GetComponentsInChildren<TextManager>();
        foreach (TextManager obj in objs)
        {
            obj.updateLanguage();
        }
    }

    // Update is called once per frame
    private void Update()
    {
    }
}
