/*
 * Sets the Text component on the same GameObject to the string stored under mLanguageKey in the
 * "Language/Language" CSV table. This happens once in Awake and again each time setLanguageKey
 * changes the key.
 */
using UnityEngine;
using CSV;

public class TextManager : MonoBehaviour {

    public string mLanguageKey = string.Empty;
	// Use this for initialization
	void Awake () 
    {
        updateLanguage();
	}
    public void setLanguageKey(string key)
    {
        mLanguageKey = key;
        updateLanguage();
    }
    public void updateLanguage()
    {
        // The table is loaded on every call, before the lookup, so the lookup never runs against
        // an unloaded file.
        CSVManger.GetInstance().LoadFile("Language/Language");
        string lanStr = CSVManger.GetInstance().GetStringByKey(mLanguageKey);
        gameObject.GetComponent<UnityEngine.UI.Text>().text = lanStr;
    }
}
