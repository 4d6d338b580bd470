/*
 * Shows one warning panel at a time, built from a prefab loaded from Resources by path. Loaded
 * prefabs are cached in a static list shared by all instances. Buttons named Btn0, Btn1 and so on
 * report their index to one shared callback. Text setters work only while a panel is shown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class Warnning : MonoBehaviour {

	void Start () {
		if(mPrefabs == null)
		{
			mPrefabs = new List<PrefabInfo>();
		}
	}

	public void showWarning(string file)
	{
		// The old panel is always destroyed first, so mWarnning is null below and every call
		// builds a new one.
		hideWarnning();

		if (mWarnning == null) {
			UnityEngine.Object prefab = getPrefabObject(file);
			mWarnning = Instantiate(prefab) as GameObject;
			mWarnning.transform.SetParent(transform);
			mWarnning.transform.GetComponent<RectTransform> ().anchoredPosition3D = new Vector3 (0, 0, 0);
			mWarnning.transform.GetComponent<RectTransform> ().localScale = new Vector3 (1, 1, 1);

			//设置按钮点击回调
			int i = 0;
			// Numbers buttons from Btn0 upward and stops at the first missing name, so a gap
			// leaves later buttons without handlers.
			while (true) {
				string btnName = "Btn" + i.ToString();
				Transform btnTransform = mWarnning.transform.Find ("GameObject").transform.Find (btnName);
				if (btnTransform == null) {
					break;
				}
				// Copies i so each handler keeps its own index and not the loop's final value.
				int index = i;
				btnTransform.GetComponent<Button> ().onClick.AddListener (() => {
					// The callback is read at click time, so setBtnClickBack may be called before
					// or after the panel is shown.
					if (mBtnBack != null) {
						mBtnBack (index);
					}
				});
				i++;
			}
		}
	}

	public void setWarnningText(string txt)
	{
		mWarnning.transform.Find("GameObject/Image/Text").GetComponent<Text>().text = txt;
	}

	//设置按钮文字
	public void setBtnText(string txtID, int index)
	{
		string btnName = "Btn" + index.ToString ();
		Transform btnTransform = mWarnning.transform.Find("GameObject").transform.Find (btnName);
		if (btnTransform != null) {
			btnTransform.Find ("Text").GetComponent<TextManager> ().setLanguageKey (txtID);
		}
	}

	//设置按钮回调
	public void setBtnClickBack(System.Action<int> back)
	{
		mBtnBack = back;
	}

	public void hideWarnning()
	{
		if (mWarnning != null) {
			// Detaches at once, because Destroy only removes the object at the end of the frame.
			mWarnning.transform.SetParent (null);
			Destroy (mWarnning);
			mWarnning = null;
		}

	}

	/// <summary>
	/// Looks up the cache by path first and loads only on a miss; a failed load is also cached.
	/// </summary>
	private UnityEngine.Object getPrefabObject(string file)
	{
		for (int i = 0; i < mPrefabs.Count; i++) {
			if (mPrefabs [i].file == file) {
				return mPrefabs [i].prefab;
			}
		}

		PrefabInfo info = new PrefabInfo ();
		info.file = file;
		info.prefab = UnityEngine.Resources.Load(file);
		mPrefabs.Add (info);
		return info.prefab;
	}

	private class PrefabInfo
	{
		public string file = string.Empty;
		public UnityEngine.Object prefab = null;
	}

	private GameObject mWarnning = null;
	private System.Action<int> mBtnBack;
	private static List<PrefabInfo> mPrefabs = null;
}
