/*
 * Builds the custom controller's on-screen elements from the current project's rocker data and
 * routes their touches to the callbacks it inherits. Awake loads the project info and then runs
 * initUI. initUI clears the old children and adds one prefab instance per rocker item. Each
 * instance turns press, long-press and release into that item's event macro IDs in control mode,
 * and reports clicks in edit mode.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MyCtrl
{
	public class Custom : PublicControl
	{
		private Project.ProjectInfo mPi;

		void Awake () {

			Debug.Log ("Custom:Start");
			// mPi must be set before initUI, because initUI reads mPi.rocker.
			this.mPi = BLE.Receiver.BLEHandler.getCurProjectInfo();
			
			initUI ();
			
		}
		
		public void initUI()
		{
			Debug.Log ("Custom:initUI");
			for (int i = 0; i < this.transform.childCount; i++) {
				UnityEngine.Object.Destroy(this.transform.GetChild(i).gameObject);
			}
			// Destroy only takes effect at the end of the frame, so the old children are detached
			// now to leave only the new items under this transform.
			this.transform.DetachChildren ();
			for (int i = 0; i < this.mPi.rocker.mItems.Count; i++) {
				Rocker.RockerInfo.RockerItem ri = this.mPi.rocker.mItems [i];

				this.addNewItem (ri);
			}
		}

		private GameObject addNewItem(Rocker.RockerInfo.RockerItem ri)
		{
			// The prefab is picked by the integer value of ri.type; a type value of 2 loads
			// "Prefabs/Control/yuansu2".
			string prefabName = "Prefabs/Control/yuansu" + ((int)ri.type).ToString();
			UnityEngine.Object obj = Resources.Load( prefabName);
			GameObject rockerItem = UnityEngine.Object.Instantiate (obj)as GameObject;
			rockerItem.transform.SetParent (this.transform);
			
			ControlItem ci = rockerItem.GetComponent<ControlItem>();  
			ci.mRi = ri;
			ci.mIsMove = false;
			rockerItem.GetComponent<RectTransform> ().anchoredPosition3D = new Vector3 (ri.x, ri.y, 0);
			rockerItem.GetComponent<RectTransform> ().localScale = Vector3.one;
			ci.mPointerDown = (int index) => {
					//编辑模式下没有处理
					Debug.Log ("custom mControlType = " + mControlType + ";  HandleType.HandleTypeControl=" + HandleType.HandleTypeControl);
					Debug.Log("mPointerDown = " + (mPointerDown != null));
					if (this.mControlType == HandleType.HandleTypeControl && this.mPointerDown != null) {
						// A sub-index with no matching event sends macro ID 0; with events.Count 2
						// and index 3, the call is mPointerDown(0, ri.ID, 3).
						if (ri.events.Count > index) {
							this.mPointerDown (ri.events [index].pressDownID, ri.ID, index);
						} else {
							this.mPointerDown (0, ri.ID, index);
						}
					}
            };
            ci.mPointerLong = (int index) => {
				if (this.mControlType == HandleType.HandleTypeControl && this.mPointerLong != null) {
						if (ri.events.Count > index) {
							this.mPointerLong (ri.events [index].pressLongID);
						} else {
							this.mPointerLong (0);
						}
				}
            };
            ci.mPointerUp = (int index) => {
				if (this.mControlType == HandleType.HandleTypeControl && this.mPointerUp != null) {
						if (ri.events.Count > index) {
							this.mPointerUp (ri.events [index].pressUpID);
						} else {
							this.mPointerUp (0);
						}
				}
			};

			Button[] btns = rockerItem.GetComponentsInChildren<Button> ();
			for (int i = 0; i < btns.Length; i++) {
				// The loop variable is copied so that each listener keeps its own button index
				// rather than sharing i.
				int index = i;
				btns [i].onClick.AddListener (()=>{
						if (this.mControlType == HandleType.HandleTypeEdit && this.mEditClickBack != null) {
							this.mEditClickBack (ri.ID, index);
						}
					});
			}
			return rockerItem;
		}
	}
}
