/*
 * Lets the user switch between the default PS2 controller and a custom rocker layout, and between
 * edit and control modes. In edit mode each button's press, long-press and release can be bound to
 * a macro; in control mode presses play those macros. Start points both controllers' PublicControl
 * callbacks at this class and then builds the macro picker and the rocker list. The handlers share
 * some state: mBtnID and mBtnIndex name the last touched button, mPressType picks which binding
 * the picker edits, and mPressLongID holds a macro waiting for the current one to finish. Project
 * info is saved on back and on the rocker list's OK.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using Project;
using Data.UserData;
using Rocker;
using CSV;
using ScreenShot;

public class ControlUse : PublicNode
{
	public GameObject mPs2;
	public GameObject mCustom;
	public GameObject mMacro;
	public GameObject mRockerList;
	public Button mBtnDefault;
	public Button mBtnCustom;
	/// <summary>
	/// Prefab for rows in the rocker selection list; Start loads it before initRockerList
	/// instantiates it.
	/// </summary>
	private UnityEngine.Object mRockerItemPrefeb;
	private Project.ProjectInfo mPi;
	private GameObject mControler;
	private ServoAction.RunMacroAction mRun;
	/// <summary>
	/// The macro picker entry whose BoardImage_Selected is currently shown; it is hidden again
	/// before another entry is highlighted.
	/// </summary>
	private GameObject selectItem;
	/// <summary>
	/// Set by pointerDown and editClickBack. While mPs2 is active it names a JoystickButton;
	/// otherwise, together with mBtnIndex, it names a RockerEvent.
	/// </summary>
	private int mBtnID;
	private int mBtnIndex;
	private bool mBeEdit = false;
	private bool mBeDefault = false;
	/// <summary>
	/// Lets the first PS2 selection skip the animation jump in selectDefaultOrCustom.
	/// </summary>
	private bool bInit = false;
	/// <summary>
	/// Picker entry k sits at x = mInitOffset + mItemW/2 + k*mItemW: 180 for the empty entry and
	/// 480 for the first macro.
	/// </summary>
	private int mItemW = 300;
	private int mInitOffset = 30; 
	/// <summary>
	/// pointerLong and pointerUp set it when they cannot start at once; macroPlayBack plays it and
	/// resets it when the running macro reports -1.
	/// </summary>
	private int mPressLongID = 0;//松开时播放的宏id，若大于0时播放松开时的按键，否则不播放
	/// <summary>
	/// Chosen by selectMacroButton; it decides which of the three bound IDs selectMacroID
	/// overwrites.
	/// </summary>
	private MyCtrl.PublicControl.PressType mPressType;
	// Use this for initialization
	void Start () 
	{
		// Every playback goes through mRun, so a RunMacroAction must sit on this same GameObject.
		mPi = BLE.Receiver.BLEHandler.getCurProjectInfo();
		mRun = this.gameObject.GetComponent<ServoAction.RunMacroAction> ();

		string prefabName = "Prefabs/RocketItem";
		mRockerItemPrefeb = Resources.Load( prefabName);

		//默认键和自定义键控制按键
		this.mBtnDefault.GetComponent<Button> ().onClick.AddListener (delegate() {
			this.selectDefaultOrCustom(true);
		});
		this.mBtnCustom.GetComponent<Button> ().onClick.AddListener (delegate() {
			this.selectDefaultOrCustom(false);
		});

		//设置的几个按钮
		Button btnAdd = this.transform.Find("top/Btn_Add").GetComponent<Button>();
		Button btnEdit = this.transform.Find("top/Btn_Edit").GetComponent<Button>();
		Button btnSync = this.transform.Find("top/Btn_Sync").GetComponent<Button>();
		btnAdd.onClick.AddListener (delegate() {
			this.mRockerList.SetActive(true);
		});
		btnEdit.onClick.AddListener (delegate() {
			this.setEditOrControl(true);
		});
		btnSync.onClick.AddListener (delegate() {
			this.setEditOrControl(false);
		});


		//设置ps2遥控器和自定义遥控器按键方法
		this.mPs2.GetComponent<MyCtrl.PublicControl> ().mPointerDown = pointerDown;
		this.mPs2.GetComponent<MyCtrl.PublicControl> ().mPointerLong = pointerLong;
		this.mPs2.GetComponent<MyCtrl.PublicControl> ().mPointerUp = pointerUp;
		this.mPs2.GetComponent<MyCtrl.PublicControl> ().mEditClickBack = editClickBack;
		this.mCustom.GetComponent<MyCtrl.PublicControl> ().mPointerDown = pointerDown;
		this.mCustom.GetComponent<MyCtrl.PublicControl> ().mPointerLong = pointerLong;
		this.mCustom.GetComponent<MyCtrl.PublicControl> ().mPointerUp = pointerUp;
		this.mCustom.GetComponent<MyCtrl.PublicControl> ().mEditClickBack = editClickBack;

		// Startup state is the default controller in edit mode; both calls refresh Btn_Add, whose
		// visibility depends on both flags.
		this.selectDefaultOrCustom (true);
		this.setEditOrControl (true);

		initMacroSelect ();
		initRockerList ();

		this.initZhuanAn (null);
		// Saving on back keeps binding and interruptible changes made on this screen.
		this.mBtnBack.onClick.AddListener(() => {
			UserData.getInstance().saveProjectInfo(this.mPi);
		});
	}

	/// <summary>
	/// Inits the rocker list.
	/// </summary>
	private void initRockerList()
	{
		//1.列出所有摇杆数据的列表
		List< Rocker.RockerInfo> rockInfos = RockerInfo.getAllRockerInfos ();
		GameObject btnContainer = this.mRockerList.transform.Find ("board/Scroll View/Viewport/Content").gameObject;
		for (int i = 0; i < btnContainer.transform.childCount; i++) {
			UnityEngine.Object.Destroy(btnContainer.transform.GetChild(i).gameObject);
		}
		// Old rows are detached as well as destroyed so the new rows are the only children of the
		// content.
		btnContainer.transform.DetachChildren ();
		
		int heightItem = 100;
		int containerHeight = heightItem * rockInfos.Count;

		//1.设置摇杆选择列表的数据


		for (int i = 0; i < rockInfos.Count; i++) {
			int index = i;
			Rocker.RockerInfo ri = rockInfos [i];
			GameObject item = UnityEngine.Object.Instantiate (this.mRockerItemPrefeb)as GameObject;
			item.transform.SetParent (btnContainer.transform);
			// Rows are stacked around the content's centre; with 3 infos, containerHeight is 300
			// and rows land at y 100, 0 and -100.
			item.GetComponent<RectTransform> ().anchoredPosition3D = new Vector3 (0, containerHeight / 2 - heightItem / 2 - i * heightItem, 0);
			item.GetComponent<RectTransform> ().localScale = new Vector3 (0.9f, 0.9f, 1);
			item.transform.Find ("Selected").gameObject.SetActive(false);
			item.transform.Find ("Text").GetComponent<Text> ().text = ri.mRockerName;

			// A row click only highlights it and sets mPi.rocker; the layout is rebuilt and saved
			// only when OK is pressed.
			item.GetComponent<Button> ().onClick.AddListener (delegate() {
				this.selectRockerItem(index);
				this.mPi.rocker = ri;
			});
		}

		//ok类型按钮——最右侧的对号
		Button btnOk = this.mRockerList.transform.Find("btn_OK").GetComponent<Button>();
		btnOk.onClick.AddListener(() =>{
			// The custom layout is rebuilt from the newly chosen rocker before the list is hidden
			// and the project saved.
			this.mCustom.GetComponent<MyCtrl.Custom> ().initUI ();
			this.mRockerList.SetActive (false);
			UserData.getInstance().saveProjectInfo(this.mPi);
		});

	    this.mRockerList.SetActive (false);
	}

	private void selectRockerItem(int index)
	{
		GameObject btnContainer = this.mRockerList.transform.Find ("board/Scroll View/Viewport/Content").gameObject;
		for (int i = 0; i < btnContainer.transform.childCount; i++) {
			// Only the row at index shows Selected; index matches child order because rows were
			// added in list order.
			btnContainer.transform.GetChild(i).Find("Selected").gameObject.SetActive(i == index);
		}
	}

	/// <summary>
	/// Playback callback for pressed and queued macros; only count -1 is handled. The queued ID is
	/// cleared before playing and macroPlayBack is passed again, so the chain continues only if a
	/// new macro gets queued meanwhile.
	/// </summary>
	private void macroPlayBack(int count)
	{
		if (count == -1) {
			//仅播放完按键按下的宏后，播放按键松开时的宏
			if (this.mPressLongID > 0) {
				Project.ProjectInfo.MacroInfo pressLongMacro = this.mPi.findMacroByMacroID (this.mPressLongID);
				this.mPressLongID = 0;

				this.mRun.runMacroForBackInDevice (pressLongMacro, macroPlayBack);
			}
		}
	}

	/// <summary>
	/// 按键按下时回调
	/// </summary>
	/// <param name="macroID">Macro I.</param>
	/// <param name="id">Identifier.</param>
	/// <param name="index">Index.</param>
	public void pointerDown (int macroID, int id, int index)
	{
		string formatZhcn = "yyyy-MM-dd HH:mm:ss:fff";  //年月日时分秒
		Debug.Log("pointerDown" + " => :macroID=" + macroID + ";id=" + id + ";index=" + index+ ";  " + System.DateTime.Now.ToString(formatZhcn));
		// Remembers which button was pressed so that later long-press and release calls and
		// macroPlayBack can look up its settings.
		this.mBtnID = id;
		this.mBtnIndex = index;

		// Replaced by the active controller's stored Uninterruptible value for this button.
		int uninterruptible = 1;
		if (mPs2.activeSelf) {
			Project.ProjectInfo.JoystickButton jb = this.mPi.getJoystickButtonByButtonID (this.mBtnID);
			uninterruptible = jb.Uninterruptible;
		} else {
			Rocker.RockerInfo.RockerEvent re = this.mPi.rocker.getRockerEventByIDAndIndex(this.mBtnID, mBtnIndex);
			uninterruptible = re.Uninterruptible;
		}

		// A new press drops any long-press or release macro still queued.
		this.mPressLongID = 0;
		Project.ProjectInfo.MacroInfo mi = this.mPi.findMacroByMacroID(macroID);
		if(mi != null){
			// The flag is set before interruptibleRunning is called, so that call sees this
			// button's setting: interruptible when Uninterruptible is 0.
			this.mRun.bInterruptible = uninterruptible == 0;
			this.mRun.interruptibleRunning ();

			// mLongPressMark is static; press and release clear it and long press sets it.
			ServoAction.RunMacroAction.mLongPressMark = false;
			this.mRun.runMacroForBackInDevice(mi, macroPlayBack);
		}else{
			Debug.Log("按下执行巨集id：" + macroID + "; 不存在");
		}
	}

	/// <summary>
	/// Long-press handler; it relies on mBtnID and mBtnIndex left by the preceding pointerDown.
	/// </summary>
	public void pointerLong (int macroID)
	{
		string formatZhcn = "yyyy-MM-dd HH:mm:ss:fff";  //年月日时分秒
		Debug.Log("pointerLong" + " => :macroID=" + macroID+ ";  " + System.DateTime.Now.ToString(formatZhcn));
		Project.ProjectInfo.MacroInfo mi = this.mPi.findMacroByMacroID(macroID);
		int uninterruptible = 1;
		if (mPs2.activeSelf) {
			Project.ProjectInfo.JoystickButton jb = this.mPi.getJoystickButtonByButtonID (this.mBtnID);
			uninterruptible = jb.Uninterruptible;
		} else {
			Rocker.RockerInfo.RockerEvent re = this.mPi.rocker.getRockerEventByIDAndIndex(this.mBtnID, mBtnIndex);
			uninterruptible = re.Uninterruptible;
		}

		if(mi != null){
			ServoAction.RunMacroAction.mLongPressMark = true;
			// Plays at once if nothing is running or the button is interruptible; otherwise it is
			// queued for macroPlayBack to start after the running macro reports -1.
			if ( !this.mRun.isRunning () || uninterruptible == 0) {
				this.mRun.runMacroForBackInDevice(mi, macroPlayBack);
			} else {
				this.mPressLongID = macroID;
			}
		}
	}

	public void pointerUp (int macroID)
	{
		string formatZhcn = "yyyy-MM-dd HH:mm:ss:fff";  //年月日时分秒
		Debug.Log("pointerUp" + " => :macroID=" + macroID+ ";  " + System.DateTime.Now.ToString(formatZhcn));
		Project.ProjectInfo.MacroInfo mi = this.mPi.findMacroByMacroID(macroID);
		ServoAction.RunMacroAction.mLongPressMark = false;

		int uninterruptible = 1;
		if (mPs2.activeSelf) {
			Project.ProjectInfo.JoystickButton jb = this.mPi.getJoystickButtonByButtonID (this.mBtnID);
			uninterruptible = jb.Uninterruptible;
		} else {
			Rocker.RockerInfo.RockerEvent re = this.mPi.rocker.getRockerEventByIDAndIndex(this.mBtnID, mBtnIndex);
			uninterruptible = re.Uninterruptible;
		}
		Debug.Log ("mi = " + (mi != null) + "  Uninterruptible=" + uninterruptible);
		if (mi != null ) {
			// A release macro that starts at once gets an empty callback, so finishing it does not
			// start a queued macro. When queued, it overwrites any long-press macro waiting in
			// mPressLongID.
			if ( uninterruptible == 0 || !this.mRun.isRunning()) {
				this.mRun.runMacroForBackInDevice(mi, 
				(count) => {});
			} else {
				//否则获取播放后记录下来，待其余巨集播完后进行播放
				this.mPressLongID = macroID;
			}
		}
	}

	private void gotoSelectItem()
	{
		// Runs through Invoke from editClickBack. It highlights the press-down binding for the
		// chosen button and scrolls the picker to it.
		int index = this.selectMacroButton (MyCtrl.PublicControl.PressType.PressTypeDown);
		
		moveToSelect (index);
	}

	//编辑状态点击的回调
	public void editClickBack (int id, int index)
	{
		// Edit-mode click: records the button, opens the macro panel and defers selecting its
		// press-down binding by 0.1 seconds.
		this.mBtnID = id;
		this.mBtnIndex = index;
		this.mMacro.SetActive (true);

		Invoke ("gotoSelectItem", 0.1f);

		//更新宏数据
		int uninterruptible = 0;
		if (mPs2.activeSelf) {
			Project.ProjectInfo.JoystickButton jb = this.mPi.getJoystickButtonByButtonID (this.mBtnID);
			uninterruptible = jb.Uninterruptible;
		} else {
			Rocker.RockerInfo.RockerEvent re = this.mPi.rocker.getRockerEventByIDAndIndex(this.mBtnID, mBtnIndex);
			uninterruptible = re.Uninterruptible;
		}

		// Writing back the value it just read mostly refreshes the toggle's label and highlight
		// for the chosen button.
		this.setJoystickButtonUninterruptible (uninterruptible);
	}

	public void setJoystickButtonUninterruptible (int bUninterruptible)
	{
		Button btnInterruptible = this.mMacro.transform.Find ("Board/Btn_Interruptible").GetComponent<Button> ();
		// The value is stored in the active controller's data before the toggle label is
		// refreshed.
		if (mPs2.activeSelf) {
			Project.ProjectInfo.JoystickButton jb = this.mPi.getJoystickButtonByButtonID (this.mBtnID);
			jb.Uninterruptible = bUninterruptible;
		} else {
			Rocker.RockerInfo.RockerEvent re = this.mPi.rocker.getRockerEventByIDAndIndex(this.mBtnID, mBtnIndex);
			re.Uninterruptible = bUninterruptible;
		}
		
		string text = string.Empty;
		// 1 shows the "Uninterrupted" text; the button is highlighted only when the value is 0.
		if (bUninterruptible == 1) {
			text = CSVManger.GetInstance().GetStringByKey("Uninterrupted"); //不可打断
		} else {
			text = CSVManger.GetInstance().GetStringByKey("Interrupt"); //可被打断
		}
		btnInterruptible.transform.Find ("Text").GetComponent<Text> ().text = text;
		this.setButtonHighLight (btnInterruptible, bUninterruptible == 0);
	}

	/// <summary>
	/// DefaultOr或自定义遥控器的选择回调
	/// </summary>
	/// <param name="bDefault">If set to <c>true</c> b default.</param>
	private void selectDefaultOrCustom(bool bDefault)
	{
		// mControler records the chosen controller; selectMacroID compares it with mPs2 to decide
		// where to write bindings.
		this.mBeDefault = bDefault;
		if (bDefault) {
			this.mControler = this.mPs2;
		} else {
			this.mControler = this.mCustom;
		}
		this.setButtonHighLight(this.mBtnDefault, bDefault);
		this.setButtonHighLight(this.mBtnCustom, !bDefault);
		this.mPs2.SetActive (bDefault);
		this.mCustom.SetActive (!bDefault);

		Transform t = this.transform.Find("top/Btn_Add");
		// Btn_Add is shown only for the custom controller in edit mode.
		t.gameObject.SetActive (!this.mBeDefault && this.mBeEdit);

		if (bDefault) {	
			this.mPs2.GetComponent<MyCtrl.PS2>().initUI(); 
			// The first call skips the animation. Later switches back to the PS2 controller play
			// state "PS2" on layer 0 from normalized time 0.6122449.
			if(bInit == false){
				bInit = true;
			}else{
				this.mPs2.GetComponent<Animator>().Play("PS2",0,0.6122449f);
			}
		} else {
			this.mCustom.GetComponent<MyCtrl.Custom>().initUI();
		}
		
	}

	/// <summary>
	/// 编辑模式与操作模式的选择回调
	/// </summary>
	/// <param name="bEdit">If set to <c>true</c> b edit.</param>
	private void setEditOrControl (bool bEdit)
	{
		// mBeEdit is stored before Btn_Add is refreshed, because its visibility reads this flag.
		this.mBeEdit = bEdit;
		Button btnEdit = this.transform.Find ("top/Btn_Edit").GetComponent<Button> ();
		Button btnSync = this.transform.Find ("top/Btn_Sync").GetComponent<Button> ();
		this.setButtonHighLight (btnEdit, bEdit);
		this.setButtonHighLight (btnSync, !bEdit);

		Transform t = this.transform.Find("top/Btn_Add");
		t.gameObject.SetActive (!this.mBeDefault && this.mBeEdit);

		if (bEdit) {
			this.mPs2.GetComponent<MyCtrl.PublicControl> ().mControlType = MyCtrl.PublicControl.HandleType.HandleTypeEdit;
			this.mCustom.GetComponent<MyCtrl.PublicControl> ().mControlType = MyCtrl.PublicControl.HandleType.HandleTypeEdit;
		} else {
			this.mPs2.GetComponent<MyCtrl.PublicControl> ().mControlType = MyCtrl.PublicControl.HandleType.HandleTypeControl;
			this.mCustom.GetComponent<MyCtrl.PublicControl> ().mControlType = MyCtrl.PublicControl.HandleType.HandleTypeControl;
		}

		// Every ControlItem under either controller gets mIsMove set to true in edit mode and
		// false in control mode.
		ControlItem[] pcs = this.mCustom.GetComponentsInChildren<ControlItem>();
		for (int i = 0; i < pcs.Length; i++) {
				pcs[i].mIsMove = bEdit;
		}

		ControlItem[] pcs2 = this.mPs2.GetComponentsInChildren<ControlItem>();
		for (int i = 0; i < pcs2.Length; i++) {
				pcs2[i].mIsMove = bEdit;
		}
	}


	/// <summary>
	/// 设置按钮的是否高亮
	/// </summary>
	/// <param name="btn">Button.</param>
	/// <param name="bHighLight">If set to <c>true</c> b high light.</param>
	private void setButtonHighLight (Button btn, bool bHighLight)
	{
		// Highlight is shown by swapping in the button's pressed sprite from its SpriteState, and
		// removed by using its disabled sprite.
		if (bHighLight) {
			btn.image.sprite = btn.spriteState.pressedSprite;
		} else {
			btn.image.sprite = btn.spriteState.disabledSprite;
		}
	}

	/// <summary>
	/// 初始化巨集按键数据
	/// </summary>
	private void initMacroSelect()
	{
		// Builds the macro picker. Child 0 of the content is the empty entry and child k (k ≥ 1)
		// is macroList[k-1]; selectMacroButton and moveToSelect index children by this order.
		Button btnPress = this.mMacro.transform.Find ("Board/Btn_press").GetComponent<Button> ();
		Button btnLongPres = this.mMacro.transform.Find ("Board/Btn_LongPress").GetComponent<Button> ();
		Button btnRelease = this.mMacro.transform.Find ("Board/Btn_Release").GetComponent<Button> ();
		Button btnInterruptible = this.mMacro.transform.Find ("Board/Btn_Interruptible").GetComponent<Button> ();
		Button btnOk = this.mMacro.transform.Find ("btn_OK").GetComponent<Button> ();
		// Each of the three buttons switches which binding is edited, highlights that binding's
		// current macro and scrolls to it.
		btnPress.onClick.AddListener(() => {
			int index =	this.selectMacroButton(MyCtrl.PublicControl.PressType.PressTypeDown);

			moveToSelect(index);
		});
		btnLongPres.onClick.AddListener(() => {
			int index =	this.selectMacroButton(MyCtrl.PublicControl.PressType.PressTypeLong);
		
			moveToSelect(index);
		});
		btnRelease.onClick.AddListener(() => {
			int index =	this.selectMacroButton(MyCtrl.PublicControl.PressType.PressTypeUp);
			
			moveToSelect(index);
		});
		btnInterruptible.onClick.AddListener(() => {
			if (mPs2.activeSelf) {
				Project.ProjectInfo.JoystickButton jb = this.mPi.getJoystickButtonByButtonID (this.mBtnID);
				// Toggles the stored value between 1 and 0.
				this.setJoystickButtonUninterruptible(jb.Uninterruptible == 1 ? 0 : 1); 
			} else {
				Rocker.RockerInfo.RockerEvent re = this.mPi.rocker.getRockerEventByIDAndIndex(this.mBtnID, mBtnIndex);
				this.setJoystickButtonUninterruptible(re.Uninterruptible == 1 ? 0 : 1); 
			}
		});
		btnOk.onClick.AddListener(() => {
			this.mMacro.SetActive(false);
		});

		// At startup mBtnID is still 0, so this only highlights the press button and does not
		// index into the list that is built below.
		this.selectMacroButton (MyCtrl.PublicControl.PressType.PressTypeDown);

		GameObject btnContainer = this.mMacro.transform.Find ("Board/Scroll View/Viewport/Content").gameObject;
		for (int i = 0; i < btnContainer.transform.childCount; i++) {
			UnityEngine.Object.Destroy(btnContainer.transform.GetChild(i).gameObject);
		}
		btnContainer.transform.DetachChildren ();
		//追加空白"无”
		{
			//A.添加一个无巨集显示
			string prefabName = "Prefabs/Project/EmptyMacro";
			UnityEngine.Object obj = Resources.Load( prefabName);
			GameObject emptyitem = UnityEngine.Object.Instantiate (obj)as GameObject;
			// Empty entry x = 300/2 + 30 = 180.
			Vector3 to = new Vector3 (mItemW / 2 + mInitOffset, 0, 0);
			emptyitem.GetComponent<RectTransform> ().anchoredPosition3D = to;
			emptyitem.transform.SetParent (btnContainer.transform);
			emptyitem.GetComponent<RectTransform> ().localScale = new Vector3 (1, 1, 1);
			
			to = emptyitem.GetComponent<RectTransform> ().anchoredPosition3D;
			emptyitem.GetComponent<RectTransform> ().anchoredPosition3D = new Vector3 (to.x, to.y, 0);
			emptyitem.transform.Find ("btn").GetComponent<Button>().onClick.AddListener (()=>{
				// Choosing the empty entry binds macro ID 0 to the current press type.
				this.selectMacroID(0);
				if(this.selectItem != null){
					this.selectItem.transform.Find("BoardImage_Selected").gameObject.SetActive(false);	
				}
				
				this.selectItem = emptyitem;
				this.selectItem.transform.Find("BoardImage_Selected").gameObject.SetActive(true);
			});
		}


		string macroPrefabName = "Prefabs/Project/jujiSelect";
		UnityEngine.Object macroPrefab = Resources.Load (macroPrefabName);
		for (int i = 0; i < this.mPi.macroList.Count; i++) {
			Project.ProjectInfo.MacroInfo mi = this.mPi.macroList[i];


			GameObject item = UnityEngine.Object.Instantiate (macroPrefab)as GameObject;
			item.transform.Find("Btn_Macro/Name/Text").GetComponent<Text>().text = mi.name;

			// For example, i = 0 gives 30 + 150 + 300 = 480 and i = 1 gives 780.
			int x = mInitOffset + mItemW / 2 + (i + 1) * mItemW;
			item.GetComponent<RectTransform> ().anchoredPosition3D = new Vector3(x, 0, 0);
			//添加一个macroID
			int macroID = mi.macroID;
			
            item.transform.Find ("Btn_Board").gameObject.SetActive (true);
            item.transform.Find ("Btn_Preview").gameObject.SetActive (false);
			// BoardImage and item are captured so that each listener highlights its own entry.
			GameObject BoardImage = item.transform.Find("BoardImage_Selected").gameObject;
			item.transform.Find ("Btn_Board").GetComponent<Button>().onClick.AddListener (()=>{
				this.selectMacroID(macroID);
				if(this.selectItem != null){
					this.selectItem.transform.Find("BoardImage_Selected").gameObject.SetActive(false);				
				}
				
				BoardImage.SetActive(true);
				this.selectItem = item;
			});
			
			
			// SetParent keeps the world position by default, so the scale and z are reset
			// afterwards.
			item.transform.SetParent (btnContainer.transform);
			//设置
			item.GetComponent<RectTransform> ().localScale = new Vector3(1, 1, 1);
			
			Vector3 v = item.GetComponent<RectTransform> ().anchoredPosition3D;
			item.GetComponent<RectTransform> ().anchoredPosition3D = new Vector3(v.x, v.y, 0);

			Image imageExample = item.transform.Find ("Btn_Example").GetComponent<Image> ();
			string savePath = MyCaptureScreenshot.getMacroImagePath (this.mPi.projectID, mi.macroID);
			// When a saved screenshot for this macro can be shown, the placeholder Image child is
			// hidden.
			if (MyCaptureScreenshot.showImageToImageObject(imageExample, savePath)) {
				item.transform.Find ("Btn_Example/Image").gameObject.SetActive (false);
			}
		}

		this.mMacro.SetActive (false);
	}


	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// 设置按键
	/// </summary>
	/// <param name="macroID">Macro ID.</param>
	private void selectMacroID(int macroID)
	{
		// On the PS2 controller the binding goes into the JoystickButton. Otherwise it goes into
		// the rocker item's event at mBtnIndex. mPressType picks which of the three IDs is
		// changed.
		if (this.mControler == this.mPs2) {
			Project.ProjectInfo.JoystickButton jb = this.mPi.getJoystickButtonByButtonID (this.mBtnID);
			if (this.mPressType == MyCtrl.PublicControl.PressType.PressTypeDown) {
				jb.pressDownID = macroID;
			} else if (this.mPressType == MyCtrl.PublicControl.PressType.PressTypeLong) {
				jb.pressLongID = macroID;
			} else if (this.mPressType == MyCtrl.PublicControl.PressType.PressTypeUp) {
				jb.pressUpID = macroID;
			}
		} else {
			Rocker.RockerInfo.RockerItem ri = this.mPi.rocker.getRockerItemById (this.mBtnID);
			if (this.mPressType == MyCtrl.PublicControl.PressType.PressTypeDown) {
				ri.events [this.mBtnIndex].pressDownID = macroID;
			} else if (this.mPressType == MyCtrl.PublicControl.PressType.PressTypeLong) {
				ri.events [this.mBtnIndex].pressLongID = macroID;
			} else if (this.mPressType == MyCtrl.PublicControl.PressType.PressTypeUp) {
				ri.events [this.mBtnIndex].pressUpID = macroID;
			}
		}
	}

	/// <summary>
	/// Selects the macro button.
	/// </summary>
	/// <returns>The macro button.</returns>
	/// <param name="type">Type.</param>
	private int selectMacroButton(MyCtrl.PublicControl.PressType type)
	{
		// Returns the picker child index of the current macro for this press type, or 0 when no
		// button has been chosen.
		this.mPressType = type;
		Button btnPress = this.mMacro.transform.Find ("Board/Btn_press").GetComponent<Button> ();
		Button btnLongPres = this.mMacro.transform.Find ("Board/Btn_LongPress").GetComponent<Button> ();
		Button btnRelease = this.mMacro.transform.Find ("Board/Btn_Release").GetComponent<Button> ();

		this.setButtonHighLight (btnPress, type == MyCtrl.PublicControl.PressType.PressTypeDown);
		this.setButtonHighLight (btnLongPres, type == MyCtrl.PublicControl.PressType.PressTypeLong);
		this.setButtonHighLight (btnRelease, type == MyCtrl.PublicControl.PressType.PressTypeUp);

		// mBtnID 0 means no button has been touched yet; the picker highlight is left as it is.
		if (this.mBtnID != 0) {
			int pressDownID = 0; int pressLongID = 0; int pressUpID = 0;
			if (mPs2.activeSelf) {
				Project.ProjectInfo.JoystickButton jb = this.mPi.getJoystickButtonByButtonID (this.mBtnID);
				if (jb == null) {
					Debug.Log("出错了...");
				}
				pressDownID = jb.pressDownID;
				pressLongID = jb.pressLongID;
				pressUpID = jb.pressUpID;
			} else {
				Rocker.RockerInfo.RockerEvent re = this.mPi.rocker.getRockerEventByIDAndIndex(this.mBtnID, mBtnIndex);
				pressDownID = re.pressDownID;
				pressLongID = re.pressLongID;
				pressUpID = re.pressUpID;
			}
		

			
			int macroID = 0;
			if (type == MyCtrl.PublicControl.PressType.PressTypeDown) {
				macroID = pressDownID;
			} else if (type == MyCtrl.PublicControl.PressType.PressTypeLong) {
				macroID = pressLongID;
			} else if (type == MyCtrl.PublicControl.PressType.PressTypeUp) {
				macroID = pressUpID;
			}   

			// A macro ID that is not found, including 0, maps to the empty entry at index 0. A
			// macro at macroList[2] maps to child 3.
			int index = 0;
			for (int i = 0; i < this.mPi.macroList.Count; i++) {
				if (this.mPi.macroList [i].macroID == macroID) {
					index = i + 1;
					break;
				}
			}

			GameObject btnContainer = this.mMacro.transform.Find ("Board/Scroll View/Viewport/Content").gameObject;
			GameObject item =  btnContainer.transform.GetChild(index).gameObject;
			if(this.selectItem != null){
				this.selectItem.transform.Find("BoardImage_Selected").gameObject.SetActive(false);
			}
			this.selectItem = item;
			this.selectItem.transform.Find("BoardImage_Selected").gameObject.SetActive(true);
			return index;
		}
		return 0;
	}

	/// <summary>
	/// Scrolls the picker content horizontally so the item at index is centred, clamped to the
	/// content's edges.
	/// </summary>
	private void moveToSelect(int index)
	{
		GameObject scr = this.mMacro.transform.Find ("Board/Scroll View").gameObject;
		GameObject content = this.mMacro.transform.Find ("Board/Scroll View/Viewport/Content").gameObject;
		GameObject item = content.transform.GetChild(index).gameObject;
		Vector2 itemVV = item.GetComponent<RectTransform> ().anchoredPosition;
		Vector2 scrV = scr.GetComponent<RectTransform> ().sizeDelta;
		// Example: viewport 1000 wide and item x 780 give x = -280. With content 2000 wide, minx
		// is -1000, so x stays -280. An item at 180 gives 320, which is clamped to 0.
		float x = scrV.x / 2 -itemVV.x;
		float contentW = content.GetComponent<RectTransform> ().sizeDelta.x;
		float minx = scrV.x - contentW;
		
		x = Mathf.Min (x, 0);
		x = Mathf.Max (x, minx);
		itemVV.x = x;
		itemVV.y = 0;
		content.GetComponent<RectTransform> ().anchoredPosition3D = itemVV;
	}
}
