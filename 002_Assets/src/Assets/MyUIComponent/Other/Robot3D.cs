/*
 * Shows an editable 3D model of a servo robot whose scene objects mirror the servo records of the
 * project returned by BLEHandler.getCurProjectInfo(). Widgets wired in Start write edits to
 * position, rotation, angle, name, lock, unit and timing into the ServoInfo records of the servos
 * selected in mSelectView. initServoInfoByServoIDs then refreshes the panel, and updateServo
 * rebuilds the objects held in the ServoObjectPool. Update reads touches: one finger selects a
 * servo or turns the robot, two fingers scale it and three fingers move it. With real-time mode
 * on, angle changes are sent to the device through BLESender.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BLE.Receiver;
using BLE.Sender;
using CSV;
using Data.UserData;
using Project;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Robot3D : PublicNode
{
	/// <summary>
	/// Axis picked with btnXYZ; its integer value is the button index and is used as the mPosGroup
	/// index when mPosSlider nudges the selected servos.
	/// </summary>
	private enum MoveDirector
	{
		MoveDirectorX = 0,
		MoveDirectorY = 1,
		MoveDirectorZ = 2
	}

	/// <summary>
	/// Touch state machine kept by getTouchModle. A "Begin" value is set on the frame the finger
	/// count changes; the next frame with the same count promotes it to the matching active value.
	/// </summary>
	private enum TouchModle
	{
		None = 0,
		SelectModleBegin = 1,
		SelectModle = 2,
		ScaleModleBegin = 3,
		ScaleModle = 4,
		MoveModleBegin = 5,
		MoveModle = 6,
		ResetModleBegin = 7,
		ResetModle = 8
	}

	/// <summary>
	/// Predicate that checkServosHaveSameValue applies to each pair of neighbouring servo records.
	/// </summary>
	public delegate bool sameCallback(ProjectInfo.ServoInfo s1, ProjectInfo.ServoInfo s2);

	public Button mBtnMultiSelection;

	public ValueSlider mAngle;

	public Text mServoParentName;

	public Button btnAdd;

	public ServoAddList mAddView;

	public Button btnDelete;

	public Transform mPlan;

	public GameObject mShotbg;

	public ServoSelectScrolView mSelectView;

	public Button[] btnXYZ;

	public MySlider mPosSlider;

	public Dropdown mServoParentNodeList;

	public Dropdown mSetCurServoList;

	public Text mChuanLie;

	public Text mBianHao;

	public Text mWenDu;

	public Text mDianLiu;

	public InputField mInputName;

	public Button mBtnLock;

	public Button mBtnAngleType;

	public ValueSlider mUseTime;

	public ValueSlider mAdjustAngle;

	public EditMacro mEditMacro;

	/// <summary>
	/// Slider units per local scene unit. A slider value of 100 places a servo at 100 / 20 = 5
	/// local units, and local values are multiplied by 20 again for display.
	/// </summary>
	private float mPosRate = 20f;

	public ValueSlider[] mPosGroup = new ValueSlider[3];

	public ValueSlider[] mRotGroup = new ValueSlider[3];

	private float mServoScale = 1f;

	private ServoObjectPool mServoPool;

	/// <summary>
	/// Set while changePostion runs; a nested call made during that time returns at once without
	/// moving anything.
	/// </summary>
	private bool bPosSliderSetting;

	/// <summary>
	/// Set while changeAngle runs. It blocks nested calls, and the mAngle callback reads it to skip
	/// forcing the lock during such a call.
	/// </summary>
	private bool bAngleSetting;

	public float mRotateSpeed = 1f;

	/// <summary>
	/// Screen positions of the touches captured when the finger count last changed; scalePlan and
	/// movePlan measure from them, and a one-finger drag overwrites entry 0 each frame to get
	/// per-frame deltas.
	/// </summary>
	private List<Vector3> mStartPoses = new List<Vector3>();

	/// <summary>
	/// Robot local position captured at the same moment as mStartPoses, used as the base for
	/// three-finger moves.
	/// </summary>
	private Vector3 mRobotStartPoses = default(Vector3);

	/// <summary>
	/// Robot x scale captured with mStartPoses; scalePlan adds the pinch change to it.
	/// </summary>
	private float mStartScale = 1f;

	/// <summary>
	/// Servo hit by the tap that started the current one-finger touch. While it is set, dragging
	/// does not rotate the robot, and it is cleared whenever the touch mode is None.
	/// </summary>
	private GameObject mTouchServoObj;

	/// <summary>
	/// Finger count seen on the previous frame, compared in getTouchModle to detect fingers going
	/// down or up.
	/// </summary>
	private int mTouchNum;

	private TouchModle mTouchMode;

	/// <summary>
	/// Called with the servo ID after a tap toggles a servo's selection in the 3D view.
	/// </summary>
	public Action<int> mSelectServoBack;

	private MoveDirector mMd;

	/// <summary>
	/// Set through setRealTime. It gates sendRealTime and the automatic locking done in the mAngle
	/// callback.
	/// </summary>
	private bool bRealTime;

	/// <summary>
	/// Records whether the last mAngle change came from dragging the slider. In that case
	/// sendRealTime uses a fixed 100 for the move time; otherwise it uses the project servo speed.
	/// </summary>
	private bool bSliderValue;

	/// <summary>
	/// Set by the first three-finger touch and cleared 0.3 s later by doubleClick through Invoke. A
	/// second three-finger touch while it is still set resets the view.
	/// </summary>
	private bool bDoubleClick;

	/// <summary>
	/// Position sliders span ±400, which after division by mPosRate limits every servo coordinate
	/// to ±20 local units.
	/// </summary>
	private static float mPosLimit = 400f;

	private void Awake()
	{
		// Created in Awake so the pool exists before Start, and before any updateServo call, needs
		// it.
		mServoPool = gameObject.AddComponent<ServoObjectPool>();
	}

	private void Start()
	{
		// Root for servos that have no servo parent; it replaces whatever was assigned to the
		// field.
		mPlan = transform.Find("ServoNode");
		string sceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
		// The viewport of the parent Camera is shifted according to the active scene name; scenes
		// not named here keep their rect. The parent must carry a Camera component.
		Camera parentCamera = transform.parent.GetComponent<Camera>();
		Rect rect = parentCamera.rect;
		if (string.Compare(sceneName, "EditMacro") == 0)
		{
			rect.x = -0.27f;
			rect.y = 0.13f;
		}
		else if (string.Compare(sceneName, "EditAction") == 0)
		{
			rect.x = -0.27f;
			rect.y = -0.13f;
		}
		else if (string.Compare(sceneName, "DuojiDisplay") == 0)
		{
			rect.x = -0.25f;
			rect.y = 0f;
		}
		parentCamera.rect = rect;
		// Both rects are read before mShotbg is hidden. The inner image is then fitted to the
		// background height while keeping its aspect ratio: a 300-high background and a 200×100
		// image give 600×300.
		Rect shotbgRect = mShotbg.GetComponent<RectTransform>().rect;
		Transform shotImage = mShotbg.transform.Find("Image");
		Rect imageRect = shotImage.GetComponent<RectTransform>().rect;
		mShotbg.gameObject.SetActive(false);
		imageRect.width *= shotbgRect.height / imageRect.height;
		imageRect.height = shotbgRect.height;
		shotImage.GetComponent<RectTransform>().sizeDelta = new Vector2(imageRect.width, imageRect.height);
		// Each axis slider sets an absolute coordinate on the selected servos and highlights the
		// matching axis button. j is copied so each closure keeps its own axis; the shared loop
		// variable would end at 3 for all of them.
		for (int i = 0; i < 3; i++)
		{
			if (mPosGroup[i] != null)
			{
				int j = i;
				if (i == 2)
				{
					mPosGroup[i].setMinMax(-mPosLimit, mPosLimit);
				}
				else
				{
					mPosGroup[i].setMinMax(-mPosLimit, mPosLimit);
				}
				mPosGroup[i].setValueBack(delegate(float value, bool bSlider)
				{
					selectXYZ(btnXYZ[j]);
					changePostion(j, value);
				});
			}
			if (mRotGroup[i] != null)
			{
				int j = i;
				// Rotation sliders work in degrees from 0 to 360, one per Euler axis.
				mRotGroup[i].setMinMax(0f, 360f);
				mRotGroup[i].setValueBack(delegate(float value, bool bSlider)
				{
					changeRotation(j, value);
				});
			}
		}
		if (mAngle != null)
		{
			// In real-time mode, a user change to the angle locks every selected servo (beLock =
			// 1) and shows "ON" on the lock button before the angle is applied and sent.
			mAngle.setValueBack(delegate(float value, bool bSlider)
			{
				bSliderValue = bSlider;
				if (!bAngleSetting && bRealTime)
				{
					List<int> allSelectedServoIDs = mSelectView.getAllSelectedServoIDs();
					ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
					for (int k = 0; k < curProjectInfo.servos.Count; k++)
					{
						if (allSelectedServoIDs.Contains(curProjectInfo.servos[k].servoID))
						{
							curProjectInfo.servos[k].beLock = 1;
						}
					}
					if (mBtnLock != null)
					{
						mBtnLock.transform.Find("Text").GetComponent<Text>().text = "ON";
					}
				}
				changeAngle(value);
			});
		}
		if (btnAdd != null)
		{
			btnAdd.onClick.AddListener(delegate
			{
				// The add button opens ServoAddList; its callback does all the work, so the
				// callback passed here is empty.
				showAddServoView(delegate
				{
				});
			});
		}
		if (btnDelete != null)
		{
			btnDelete.onClick.AddListener(delegate
			{
				// Before a selected servo is removed, its children under Axis/ChildNode are moved
				// back to mPlan. SetParent keeps the world pose by default, so the saved local
				// values are now relative to mPlan and ParentInUnity is cleared.
				ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
				List<int> allSelectedServoIDs = mSelectView.getAllSelectedServoIDs();
				for (int k = 0; k < allSelectedServoIDs.Count; k++)
				{
					string servoName = ProjectInfo.getServoNameByServoID(allSelectedServoIDs[k]);
					GameObject servoObj = mServoPool.findObjectByName(servoName);
					Transform childNode = servoObj.transform.Find("Axis/ChildNode");
					// Runs backwards because each SetParent removes a child from childNode and
					// shifts the indices of the children after it.
					for (int l = childNode.childCount - 1; l >= 0; l--)
					{
						ServoItem childServo = childNode.GetChild(l).GetComponent<ServoItem>();
						childServo.transform.SetParent(mPlan);
						ProjectInfo.ServoInfo childInfo = curProjectInfo.getServoByServoID(childServo.getServoID());
						Vector3 localPosition = childServo.transform.localPosition;
						childInfo.posX = localPosition.x;
						childInfo.posY = localPosition.y;
						childInfo.posZ = localPosition.z;
						Vector3 eulerAngles = childServo.transform.localRotation.eulerAngles;
						childInfo.rotationX = (int)eulerAngles.x;
						childInfo.rotationY = (int)eulerAngles.y;
						childInfo.rotationZ = (int)eulerAngles.z;
						childInfo.ParentInUnity = string.Empty;
					}
					// Removes the servo from the pool, the list view and the project record, then
					// rebuilds the scene and the panel.
					mServoPool.deleteServo(allSelectedServoIDs[k]);
					mSelectView.deleteServo(allSelectedServoIDs[k]);
					BLEHandler.getCurProjectInfo().removeServo(allSelectedServoIDs[k]);
				}
				updateServo();
				initServoInfoByServoIDs();
			});
		}
		if (mPosSlider != null)
		{
			mPosSlider.minValue = -mPosLimit;
			mPosSlider.maxValue = mPosLimit;
			// Relative nudge slider. While it is dragged, changePostion offsets the selected
			// servos from their stored record positions along the current axis. On touch type 2
			// the moved object positions are written back to the records and the slider is centred
			// at 0, so the next drag starts from the new spot.
			mPosSlider.setTouchEventBack(delegate(float value, int type)
			{
				changePostion((int)mMd, value, true);
				if (type == 0)
				{
					Debug.Log("滑动开始");
				}
				if (type == 2)
				{
					Debug.Log("滑动结束");
					saveObjectPosToServoInfo();
					mPosSlider.setValueShow(0f);
				}
			});
		}
		if (btnXYZ != null && btnXYZ.Length > 0)
		{
			for (int i = 0; i < btnXYZ.Length; i++)
			{
				if (btnXYZ[i] != null)
				{
					int index = i;
					btnXYZ[i].onClick.AddListener(delegate
					{
						selectXYZ(btnXYZ[index]);
					});
				}
			}
			// Starts with the X axis active, which also sets mMd to 0.
			if (btnXYZ[0] != null)
			{
				selectXYZ(btnXYZ[0]);
			}
		}
		if (mSelectView != null)
		{
			// Marks each pooled ServoItem as selected exactly when its ID is in the new selection,
			// then refreshes the panel for that selection.
			mSelectView.setSelectBack(delegate(List<int> servoIDs)
			{
				List<GameObject> allServo = mServoPool.getAllServo();
				for (int k = 0; k < allServo.Count; k++)
				{
					ServoItem servoItem = allServo[k].GetComponent<ServoItem>();
					if (servoIDs.Contains(servoItem.getServoID()))
					{
						servoItem.setBeSelected(true);
					}
					else
					{
						servoItem.setBeSelected(false);
					}
				}
				initServoInfoByServoIDs();
			});
			// Keeps the "in action" highlight on the 3D servos in step with the list view's action
			// selection.
			mSelectView.setActionSelectBack(delegate(List<int> servoIDs)
			{
				updateSelectActionServos(servoIDs);
			});
		}
		if (mBtnMultiSelection != null)
		{
			mBtnMultiSelection.onClick.AddListener(delegate
			{
				setMultiSelect(!mSelectView.isMultiSelection());
			});
		}
		// Applies the single-selection mode and rebuilds the current-servo dropdown, fills the
		// panel, then restores the saved robot transform.
		setMultiSelect(false);
		initServoInfoByServoIDs();
		initPosAndRotationAndScale();
		if (mAddView != null)
		{
			mAddView.gameObject.SetActive(false);
		}
	}

	private void initPosAndRotationAndScale()
	{
		// Restores the robot pose saved in the project: position, scale and Euler rotation.
		ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
		transform.localPosition = curProjectInfo.robotPosition;
		transform.localScale = curProjectInfo.robotScale;
		transform.localEulerAngles = curProjectInfo.robotRotation;
	}

	/// <summary>
	/// Removed IDs are dropped from the pool and the list view. Added IDs get a new project record
	/// and list entry, and updateServo creates scene objects for any record that has none yet.
	/// </summary>
	private void showAddServoView(Action<List<GameObject>> back)
	{
		if (mAddView != null)
		{
			mAddView.gameObject.SetActive(true);
			mAddView.initLines();
			mAddView.setAddBAck(delegate(List<int> removeIDs, List<int> addIDs)
			{
				ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
				for (int i = 0; i < removeIDs.Count; i++)
				{
					mServoPool.deleteServo(removeIDs[i]);
					mSelectView.deleteServo(removeIDs[i]);
				}
				for (int j = 0; j < addIDs.Count; j++)
				{
					curProjectInfo.createNewServo(addIDs[j]);
					mSelectView.addServo(addIDs[j]);
				}
				updateServo();
				initServoInfoByServoIDs();
			});
		}
	}

	/// <summary>
	/// The current-servo dropdown is rebuilt because its entries depend on the mode. The button
	/// label comes from the CSV string table, and its pressed and disabled sprites are used as the
	/// on and off looks.
	/// </summary>
	public void setMultiSelect(bool bMulti)
	{
		if (mSelectView != null)
		{
			mSelectView.setMultiSelect(bMulti);
			List<int> selectedIDs = mSelectView.getAllSelectedServoIDs();
			initCurServoSetting(selectedIDs);
		}
		if (mBtnMultiSelection == null)
		{
			return;
		}
		string selectText;
		if (bMulti)
		{
			selectText = CSVManger.GetInstance().GetStringByKey("Multi Selection");
		}
		else
		{
			selectText = CSVManger.GetInstance().GetStringByKey("Single Selection");
		}
		mBtnMultiSelection.transform.Find("Text").GetComponent<Text>().text = selectText;
		if (bMulti)
		{
			mBtnMultiSelection.GetComponent<Image>().sprite = mBtnMultiSelection.GetComponent<Button>().spriteState.pressedSprite;
		}
		else
		{
			mBtnMultiSelection.GetComponent<Image>().sprite = mBtnMultiSelection.GetComponent<Button>().spriteState.disabledSprite;
		}
	}

	/// <summary>
	/// Flips the selection state of the tapped servo through the list view, which in turn fires the
	/// select callback set in Start.
	/// </summary>
	private void selectServoChange(GameObject servoObj)
	{
		ServoItem servoItem = servoObj.GetComponent<ServoItem>();
		selectServo(servoItem.getServoID(), !servoItem.isSelected());
	}

	public void selectServo(int servoID, bool bSelect)
	{
		mSelectView.selectItem(servoID, bSelect);
	}

	public void cleanAllSelectItem()
	{
		mSelectView.cleanAllSelectItem();
	}

	/// <summary>
	/// Shows the pressed sprite on the chosen button and the disabled sprite on the others, and
	/// stores the chosen index in mMd.
	/// </summary>
	private void selectXYZ(Button btn)
	{
		for (int i = 0; i < btnXYZ.Length; i++)
		{
			if (btnXYZ[i] != null)
			{
				Image image = btnXYZ[i].image;
				SpriteState spriteState = btnXYZ[i].spriteState;
				if (btnXYZ[i] == btn)
				{
					image.sprite = spriteState.pressedSprite;
					mMd = (MoveDirector)i;
				}
				else
				{
					image.sprite = spriteState.disabledSprite;
				}
				btnXYZ[i].image = image;
			}
		}
	}

	/// <summary>
	/// Reads the characters at positions 1 and 3 of the object name as single digits for line and
	/// index. The ID is line*16+index, so digits 2 and 5 give 37; that record's position and
	/// rotation are then applied locally.
	/// </summary>
	private void initServoFirstPos(GameObject servoObj)
	{
		int line = int.Parse(servoObj.name[1].ToString());
		int index = int.Parse(servoObj.name[3].ToString());
		ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
		int servoID = line * 16 + index;
		ProjectInfo.ServoInfo servoInfo = curProjectInfo.getServoByServoID(servoID);
		Vector3 localPosition = new Vector3(servoInfo.posX, servoInfo.posY, servoInfo.posZ);
		servoObj.transform.localPosition = localPosition;
		Vector3 localEulerAngles = new Vector3(servoInfo.rotationX, servoInfo.rotationY, servoInfo.rotationZ);
		servoObj.transform.localEulerAngles = localEulerAngles;
	}

	/// <summary>
	/// Clamps value into [-limit, limit]; for example 25 with a limit of 20 gives 20, and -25 gives
	/// -20.
	/// </summary>
	private float getLimitValue(float value, float limit)
	{
		float result = Mathf.Min(value, limit);
		result = Mathf.Max(result, -limit);
		return result;
	}

	/// <summary>
	/// With bRelative false, value is clamped to the axis slider's range, divided by mPosRate and
	/// written to both the object and the record: 100 on Y gives y = 5. With bRelative true, the
	/// offset is added to the record position and only the object moves: record x 3 plus 60 gives
	/// 6. All three coordinates end clamped to ±20.
	/// </summary>
	private void changePostion(int index, float value, bool bRelative = false)
	{
		if (bPosSliderSetting)
		{
			return;
		}
		bPosSliderSetting = true;
		List<int> allSelectedServoIDs = mSelectView.getAllSelectedServoIDs();
		float min = mPosGroup[index].getMin();
		float max = mPosGroup[index].getMax();
		value = Mathf.Min(max, value);
		value = Mathf.Max(min, value);
		List<GameObject> allServo = mServoPool.getAllServo();
		for (int i = 0; i < allSelectedServoIDs.Count; i++)
		{
			GameObject servoObj = allServo.Find((GameObject obj) => obj.GetComponent<ServoItem>().getServoID() == allSelectedServoIDs[i]);
			Vector3 localPosition;
			ProjectInfo.ServoInfo servoInfo = BLEHandler.getCurProjectInfo().getServoByServoID(allSelectedServoIDs[i]);
			if (bRelative)
			{
				localPosition = new Vector3(servoInfo.posX, servoInfo.posY, servoInfo.posZ);
				if (index == 0)
				{
					localPosition.x += value / mPosRate;
				}
				else if (index == 1)
				{
					localPosition.y += value / mPosRate;
				}
				else if (index == 2)
				{
					localPosition.z += value / mPosRate;
				}
				localPosition.x = getLimitValue(localPosition.x, mPosLimit / mPosRate);
				localPosition.y = getLimitValue(localPosition.y, mPosLimit / mPosRate);
				localPosition.z = getLimitValue(localPosition.z, mPosLimit / mPosRate);
			}
			else
			{
				localPosition = servoObj.transform.localPosition;
				if (index == 0)
				{
					localPosition.x = value / mPosRate;
				}
				else if (index == 1)
				{
					localPosition.y = value / mPosRate;
				}
				else if (index == 2)
				{
					localPosition.z = value / mPosRate;
				}
				localPosition.x = getLimitValue(localPosition.x, mPosLimit / mPosRate);
				localPosition.y = getLimitValue(localPosition.y, mPosLimit / mPosRate);
				localPosition.z = getLimitValue(localPosition.z, mPosLimit / mPosRate);
				servoInfo.posX = localPosition.x;
				servoInfo.posY = localPosition.y;
				servoInfo.posZ = localPosition.z;
			}
			servoObj.transform.localPosition = localPosition;
		}
		// The axis slider shows the last selected servo's coordinate times mPosRate, so y = 5
		// shows 100.
		if (allSelectedServoIDs.Count > 0)
		{
			GameObject lastServoObj = allServo.Find((GameObject obj) => obj.GetComponent<ServoItem>().getServoID() == allSelectedServoIDs[allSelectedServoIDs.Count - 1]);
			Vector3 lastPosition = lastServoObj.transform.localPosition;
			float showValue = 0f;
			if (index == 0)
			{
				showValue = lastPosition.x * mPosRate;
			}
			else if (index == 1)
			{
				showValue = lastPosition.y * mPosRate;
			}
			else if (index == 2)
			{
				showValue = lastPosition.z * mPosRate;
			}
			Debug.Log("servoPos:" + showValue);
			mPosGroup[index].setValueShow(showValue);
		}
		bPosSliderSetting = false;
	}

	/// <summary>
	/// Copies the current local position of each selected object into its record, making the result
	/// of a relative drag permanent.
	/// </summary>
	private void saveObjectPosToServoInfo()
	{
		List<int> allSelectedServoIDs = mSelectView.getAllSelectedServoIDs();
		List<GameObject> allServo = mServoPool.getAllServo();
		for (int i = 0; i < allSelectedServoIDs.Count; i++)
		{
			GameObject servoObj = allServo.Find((GameObject obj) => obj.GetComponent<ServoItem>().getServoID() == allSelectedServoIDs[i]);
			ProjectInfo.ServoInfo servoInfo = BLEHandler.getCurProjectInfo().getServoByServoID(allSelectedServoIDs[i]);
			Vector3 localPosition = servoObj.transform.localPosition;
			servoInfo.posX = localPosition.x;
			servoInfo.posY = localPosition.y;
			servoInfo.posZ = localPosition.z;
		}
	}

	/// <summary>
	/// The value is clamped to 0..360 and shown, then wrapped with % 360 and truncated for the
	/// record, so 360 is stored as 0. Each object's rotation is set from all three rotation sliders
	/// together.
	/// </summary>
	private void changeRotation(int index, float value)
	{
		float min = mRotGroup[index].getMin();
		float max = mRotGroup[index].getMax();
		value = Mathf.Min(max, value);
		value = Mathf.Max(min, value);
		mRotGroup[index].setValueShow(value);
		List<int> allSelectedServoIDs = mSelectView.getAllSelectedServoIDs();
		if (allSelectedServoIDs.Count == 0)
		{
			Debug.Log("未设定舵机");
			return;
		}
		List<GameObject> allServo = mServoPool.getAllServo();
		for (int i = 0; i < allSelectedServoIDs.Count; i++)
		{
			GameObject servoObj = allServo.Find((GameObject obj) => obj.GetComponent<ServoItem>().getServoID() == allSelectedServoIDs[i]);
			ProjectInfo.ServoInfo servoInfo = BLEHandler.getCurProjectInfo().getServoByServoID(allSelectedServoIDs[i]);
			value %= 360f;
			if (value < 0f)
			{
				value = 360f + value;
			}
			if (index == 0)
			{
				servoInfo.rotationX = (int)value;
			}
			if (index == 1)
			{
				servoInfo.rotationY = (int)value;
			}
			if (index == 2)
			{
				servoInfo.rotationZ = (int)value;
			}
			Vector3 localEulerAngles = servoObj.transform.localEulerAngles;
			localEulerAngles.x = mRotGroup[0].getValue();
			localEulerAngles.y = mRotGroup[1].getValue();
			localEulerAngles.z = mRotGroup[2].getValue();
			Debug.Log("舵机角度：" + localEulerAngles.ToString());
			servoObj.transform.localEulerAngles = localEulerAngles;
		}
	}

	/// <summary>
	/// The value is clamped to the mAngle range. Outside the macro and action editors the stored
	/// angle goes through ProjectInfo.getCurrectAngle with the servo's correction; inside them it
	/// is stored as is. Each selected servo's record and model get the angle before the whole set
	/// is sent.
	/// </summary>
	private void changeAngle(float value)
	{
		if (!bAngleSetting)
		{
			bAngleSetting = true;
			ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
			float min = mAngle.getMin();
			float max = mAngle.getMax();
			value = Mathf.Min(max, value);
			value = Mathf.Max(min, value);
			mAngle.setValueShow(value);
			List<int> allSelectedServoIDs = mSelectView.getAllSelectedServoIDs();
			List<GameObject> allServo = mServoPool.getAllServo();
			for (int i = 0; i < allSelectedServoIDs.Count; i++)
			{
				GameObject servoObj = allServo.Find((GameObject obj) => obj.GetComponent<ServoItem>().getServoID() == allSelectedServoIDs[i]);
				ProjectInfo.ServoInfo servoInfo = curProjectInfo.getServoByServoID(allSelectedServoIDs[i]);
				int angle = (int)value;
				if (!isEditMacroOrAction())
				{
					angle = ProjectInfo.getCurrectAngle(servoInfo, (int)value, servoInfo.angleCorrection);
				}
				servoInfo.angle = angle;
				servoObj.GetComponent<ServoItem>().setServoAngle(angle);
			}
			sendRealTime();
			bAngleSetting = false;
		}
	}

	/// <summary>
	/// Rebuilds the whole panel from the current selection; the last selected servo supplies the
	/// values shown. The angle range is reset from the project's unit, and the angle shown adds the
	/// correction outside the editors before clamping to that range.
	/// </summary>
	public void initServoInfoByServoIDs()
	{
		if (mSelectView == null)
		{
			return;
		}
		ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
		List<int> allSelectedServoIDs = mSelectView.getAllSelectedServoIDs();
		initCurServoSetting(allSelectedServoIDs);
		initServoParentNodeSetting(allSelectedServoIDs);
		setServoParentServoName(allSelectedServoIDs);
		int angleMax = curProjectInfo.getAngleMax(curProjectInfo.IsAngleUnitDegree);
		mAngle.setMinMax(-angleMax, angleMax);
		// An empty selection shows the multi-select placeholder and removes the correction
		// callback so stray edits change nothing.
		if (allSelectedServoIDs.Count == 0)
		{
			mAngle.showValueOfMultiselect();
			if (mAdjustAngle != null)
			{
				mAdjustAngle.showValueOfMultiselect();
				mAdjustAngle.setValueBack(null);
			}
		}
		else
		{
			ProjectInfo.ServoInfo servoInfo = curProjectInfo.getServoByServoID(allSelectedServoIDs[allSelectedServoIDs.Count - 1]);
			int angle = servoInfo.angle;
			if (!isEditMacroOrAction())
			{
				angle += servoInfo.angleCorrection;
			}
			angle = (int)Mathf.Min(mAngle.getMax(), angle);
			angle = (int)Mathf.Max(mAngle.getMin(), angle);
			mAngle.setValueShow(angle);
			if (mAdjustAngle != null)
			{
				mAdjustAngle.setValueShow(servoInfo.angleCorrection);
				// The correction callback keeps the selection list captured by this refresh. In
				// real-time mode inside an editor it also syncs the current action to the device.
				mAdjustAngle.setValueBack(delegate(float value, bool bSlider)
				{
					resetAdjustAngle(allSelectedServoIDs, value);
					if (bRealTime && isEditMacroOrAction())
					{
						mEditMacro.syncActionToDevice();
					}
				});
			}
		}
		setServoPositions(allSelectedServoIDs);
		setServoRotations(allSelectedServoIDs);
		initServoInfo(allSelectedServoIDs);
	}

	/// <summary>
	/// Compares each neighbouring pair with back. It returns false for an empty list or on the
	/// first pair that fails, and true otherwise, including a single servo.
	/// </summary>
	private bool checkServosHaveSameValue(List<int> servoIDs, sameCallback back)
	{
		ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
		if (servoIDs.Count == 0)
		{
			return false;
		}
		for (int i = 0; i < servoIDs.Count - 1; i++)
		{
			ProjectInfo.ServoInfo servoInfo = curProjectInfo.getServoByServoID(servoIDs[i]);
			ProjectInfo.ServoInfo nextServoInfo = curProjectInfo.getServoByServoID(servoIDs[i + 1]);
			if (!back(servoInfo, nextServoInfo))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Runs only in the macro and action editors. With an empty selection servo ID 0 is used, and a
	/// missing record shows the "None", "0", "OFF" and "Degree" defaults with no handlers attached.
	/// The line field shows ID / 16, so 37 shows 2.
	/// </summary>
	private void initServoInfo(List<int> servoIDs)
	{
		if (!isEditMacroOrAction())
		{
			return;
		}
		int servoID = 0;
		if (servoIDs.Count > 0)
		{
			servoID = servoIDs[servoIDs.Count - 1];
		}
		ProjectInfo.ServoInfo servoInfo = BLEHandler.getCurProjectInfo().getServoByServoID(servoID);
		mChuanLie.text = (servoID / 16).ToString();
		mBianHao.text = ProjectInfo.getServoNameByServoID(servoID);
		mWenDu.text = ((servoInfo != null) ? servoInfo.temperature.ToString() : "0");
		mDianLiu.text = ((servoInfo != null) ? servoInfo.electric.ToString() : "0");
		// Listeners are removed before the text is set, so filling the field does not run the
		// handlers from an earlier refresh.
		mInputName.onValueChanged.RemoveAllListeners();
		if (servoInfo == null)
		{
			mInputName.text = "None";
		}
		else
		{
			mInputName.text = servoInfo.name;
			Color color = mInputName.transform.Find("Text").GetComponent<Text>().color;
			// While the user types, the text turns black. On end of edit the name is written to
			// every selected servo, the panel is rebuilt and the colour captured above is
			// restored.
			mInputName.onValueChanged.AddListener(delegate
			{
				mInputName.transform.Find("Text").GetComponent<Text>().color = new Color(0f, 0f, 0f);
			});
			mInputName.onEndEdit.RemoveAllListeners();
			mInputName.onEndEdit.AddListener(delegate(string name)
			{
				List<int> allSelectedServoIDs = mSelectView.getAllSelectedServoIDs();
				for (int k = 0; k < allSelectedServoIDs.Count; k++)
				{
					servoInfo = BLEHandler.getCurProjectInfo().getServoByServoID(allSelectedServoIDs[k]);
					servoInfo.name = name;
				}
				initServoInfoByServoIDs();
				mInputName.transform.Find("Text").GetComponent<Text>().color = color;
			});
		}
		if (mBtnLock != null)
		{
			mBtnLock.onClick.RemoveAllListeners();
			if (servoInfo == null)
			{
				mBtnLock.transform.Find("Text").GetComponent<Text>().text = "OFF";
			}
			else
			{
				mBtnLock.transform.Find("Text").GetComponent<Text>().text = ((servoInfo.beLock == 1) ? "ON" : "OFF");
				// The new lock state is the opposite of the last selected servo's and is applied
				// to every ID in servoIDs. The closure shares servoInfo with this method, so after
				// the loop it refers to the last record written.
				mBtnLock.onClick.AddListener(delegate
				{
					int newLock = (servoInfo.beLock == 1) ? 0 : 1;
					for (int k = 0; k < servoIDs.Count; k++)
					{
						servoInfo = BLEHandler.getCurProjectInfo().getServoByServoID(servoIDs[k]);
						servoInfo.beLock = newLock;
					}
					if (newLock == 1)
					{
						mBtnLock.transform.Find("Text").GetComponent<Text>().text = "ON";
					}
					else
					{
						mBtnLock.transform.Find("Text").GetComponent<Text>().text = "OFF";
					}
					setSameServosLock(servoIDs, servoInfo.beLock == 1);
				});
			}
		}
		mBtnAngleType.onClick.RemoveAllListeners();
		if (servoInfo == null)
		{
			mBtnAngleType.transform.Find("Text").GetComponent<Text>().text = "Degree";
		}
		else
		{
			mBtnAngleType.transform.Find("Text").GetComponent<Text>().text = ((servoInfo.unitType == ProjectInfo.UnitType.UnitTypeADC) ? "ADC" : "Degree");
			// Toggles between ADC and degree, choosing the opposite of the unit stored on the
			// captured record.
			mBtnAngleType.onClick.AddListener(delegate
			{
				ProjectInfo.UnitType unitType = ((servoInfo.unitType != ProjectInfo.UnitType.UnitTypeADC) ? ProjectInfo.UnitType.UnitTypeADC : ProjectInfo.UnitType.UnitTypeDegree);
				resetUnitType(unitType);
			});
		}
		if (servoInfo == null)
		{
			mUseTime.setValueShow(0f);
			mUseTime.setValueBack(null);
		}
		else
		{
			mUseTime.setValueShow(servoInfo.useTime);
			// The move time is clamped to 0..100000, shown, truncated and written to every ID in
			// servoIDs.
			mUseTime.setValueBack(delegate(float value, bool bSlider)
			{
				value = Mathf.Min(100000f, value);
				value = Mathf.Max(0f, value);
				mUseTime.setValueShow(value);
				for (int k = 0; k < servoIDs.Count; k++)
				{
					servoInfo = BLEHandler.getCurProjectInfo().getServoByServoID(servoIDs[k]);
					servoInfo.useTime = (int)value;
				}
			});
		}
	}

	/// <summary>
	/// Updates the button label at once and then rebuilds the panel so the ranges and values follow
	/// the new unit.
	/// </summary>
	private void resetUnitType(ProjectInfo.UnitType type)
	{
		changeAngleUnityType(type);
		mBtnAngleType.transform.Find("Text").GetComponent<Text>().text = ((type == ProjectInfo.UnitType.UnitTypeADC) ? "ADC" : "Degree");
		initServoInfoByServoIDs();
	}

	/// <summary>
	/// Correction is limited to ±10 in degree mode and ±194 otherwise; for example 12.7 becomes 12
	/// and then 10. It is applied to every ID given, and the panel is rebuilt.
	/// </summary>
	private void resetAdjustAngle(List<int> servoIDs, float value)
	{
		ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
		int maxCorrection = 10;
		if (!curProjectInfo.IsAngleUnitDegree)
		{
			maxCorrection = 194;
		}
		int correction = (int)value;
		correction = Mathf.Max(correction, -maxCorrection);
		correction = Mathf.Min(correction, maxCorrection);
		if (mAdjustAngle != null)
		{
			mAdjustAngle.setValueShow(correction);
		}
		for (int i = 0; i < servoIDs.Count; i++)
		{
			ProjectInfo.ServoInfo servoInfo = curProjectInfo.getServoByServoID(servoIDs[i]);
			servoInfo.angleCorrection = correction;
		}
		initServoInfoByServoIDs();
	}

	/// <summary>
	/// Replaces all options, each with the same sprite loaded from Resources on every call. The
	/// entry matching selectName becomes the value; with no match entry 0 is chosen, and with
	/// duplicates the last match wins.
	/// </summary>
	private void initDropDownList(Dropdown dropdown, List<string> list, string selectName)
	{
		Sprite image = Resources.Load("image/EditJuji/DataText", typeof(Sprite)) as Sprite;
		List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
		int value = 0;
		for (int i = 0; i < list.Count; i++)
		{
			if (selectName == list[i])
			{
				value = i;
			}
			options.Add(new Dropdown.OptionData(list[i], image));
		}
		dropdown.ClearOptions();
		dropdown.options = options;
		dropdown.value = value;
	}

	/// <summary>
	/// Candidate parents are "ServoNode" followed by the project servos in ascending ID order. When
	/// exactly one servo is selected it is left out, and any servo whose "#"-prefixed ParentInUnity
	/// names a selected servo is also removed, so a selected servo cannot be attached under its own
	/// direct child.
	/// </summary>
	private void initServoParentNodeSetting(List<int> servoIDs)
	{
		if (mServoParentNodeList == null)
		{
			return;
		}
		ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
		string selectName = "None";
		if (servoIDs.Count > 0)
		{
			ProjectInfo.ServoInfo lastServoInfo = curProjectInfo.getServoByServoID(servoIDs[servoIDs.Count - 1]);
			selectName = lastServoInfo.ParentInUnity;
		}
		List<ProjectInfo.ServoInfo> servos = new List<ProjectInfo.ServoInfo>(curProjectInfo.servos);
		servos.Sort((ProjectInfo.ServoInfo x, ProjectInfo.ServoInfo y) => x.servoID - y.servoID);
		List<string> names = new List<string>();
		if (servoIDs.Count == 0)
		{
			names.Add("None");
		}
		else
		{
			names.Add("ServoNode");
			List<int> candidateIDs = new List<int>();
			for (int i = 0; i < servos.Count; i++)
			{
				if (servoIDs.Count != 1 || servoIDs[0] != servos[i].servoID)
				{
					candidateIDs.Add(servos[i].servoID);
				}
			}
			bool bRemoved;
			// After each removal the scan restarts, because RemoveAt shifts the later entries and
			// would otherwise skip one.
			do
			{
				bRemoved = false;
				for (int j = 0; j < candidateIDs.Count; j++)
				{
					ProjectInfo.ServoInfo candidateInfo = curProjectInfo.getServoByServoID(candidateIDs[j]);
					if (candidateInfo.ParentInUnity.Length <= 0 || candidateInfo.ParentInUnity[0].ToString() != "#")
					{
						continue;
					}
					int parentServoID = getServoIDFromName(candidateInfo.ParentInUnity);
					for (int k = 0; k < servoIDs.Count; k++)
					{
						if (servoIDs[k] == parentServoID)
						{
							candidateIDs.RemoveAt(j);
							bRemoved = true;
							break;
						}
					}
					if (bRemoved)
					{
						break;
					}
				}
			}
			while (bRemoved);
			for (int l = 0; l < candidateIDs.Count; l++)
			{
				names.Add(ProjectInfo.getServoNameByServoID(candidateIDs[l]));
			}
		}
		mServoParentNodeList.onValueChanged.RemoveAllListeners();
		initDropDownList(mServoParentNodeList, names, selectName);
		// The chosen name is looked up with GameObject.Find; servos attach under that servo's
		// Axis/ChildNode, or directly under ServoNode. Assigning transform.parent keeps the world
		// pose, so the new local pose is saved to each record before the scene and panel are
		// rebuilt.
		mServoParentNodeList.onValueChanged.AddListener(delegate(int index)
		{
			string parentName = names[index];
			GameObject parentObj = GameObject.Find(parentName);
			if (parentObj.name != "ServoNode")
			{
				parentObj = parentObj.transform.Find("Axis/ChildNode").gameObject;
			}
			for (int m = 0; m < servoIDs.Count; m++)
			{
				string servoName = ProjectInfo.getServoNameByServoID(servoIDs[m]);
				GameObject servoObj = mServoPool.findObjectByName(servoName);
				servoObj.transform.parent = parentObj.transform;
				ProjectInfo.ServoInfo servoInfo = curProjectInfo.getServoByServoID(servoIDs[m]);
				// A selected servo that picked itself keeps its current parent value, unless that
				// value already names it, in which case it falls back to "ServoNode".
				if (servoName == parentName)
				{
					if (servoInfo.ParentInUnity == parentName)
					{
						servoInfo.ParentInUnity = "ServoNode";
					}
				}
				else
				{
					servoInfo.ParentInUnity = parentName;
				}
				Vector3 localPosition = servoObj.transform.localPosition;
				servoInfo.posX = localPosition.x;
				servoInfo.posY = localPosition.y;
				servoInfo.posZ = localPosition.z;
				Vector3 eulerAngles = servoObj.transform.localRotation.eulerAngles;
				servoInfo.rotationX = (int)eulerAngles.x;
				servoInfo.rotationY = (int)eulerAngles.y;
				servoInfo.rotationZ = (int)eulerAngles.z;
			}
			updateServo();
			initServoInfoByServoIDs();
		});
		setDropDownColor(mServoParentNodeList);
	}

	/// <summary>
	/// Collects the servo IDs named by any "#"-prefixed ParentInUnity among the given servos; other
	/// parent values add nothing.
	/// </summary>
	private List<int> getParentServoIDs(List<int> servoIDs)
	{
		List<int> parentIDs = new List<int>();
		ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
		for (int i = 0; i < servoIDs.Count; i++)
		{
			ProjectInfo.ServoInfo servoInfo = curProjectInfo.getServoByServoID(servoIDs[i]);
			if (servoInfo.ParentInUnity.Length > 0 && servoInfo.ParentInUnity[0].ToString() == "#")
			{
				parentIDs.Add(getServoIDFromName(servoInfo.ParentInUnity));
			}
		}
		return parentIDs;
	}

	/// <summary>
	/// In multi-select mode the list holds only the selected servos; otherwise it holds every
	/// project servo. Both are sorted by ID, and "None" is put first when nothing is selected.
	/// Picking an entry selects that servo in the list view.
	/// </summary>
	private void initCurServoSetting(List<int> servoIDs)
	{
		if (mSetCurServoList == null)
		{
			return;
		}
		ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
		string selectName = "None";
		List<string> names = new List<string>();
		List<int> servoIDList = new List<int>();
		if (servoIDs.Count > 0)
		{
			selectName = ProjectInfo.getServoNameByServoID(servoIDs[servoIDs.Count - 1]);
		}
		else
		{
			names.Add("None");
		}
		if (mSelectView.isMultiSelection())
		{
			for (int i = 0; i < servoIDs.Count; i++)
			{
				servoIDList.Add(servoIDs[i]);
			}
		}
		else
		{
			for (int j = 0; j < curProjectInfo.servos.Count; j++)
			{
				servoIDList.Add(curProjectInfo.servos[j].servoID);
			}
		}
		servoIDList.Sort((int x, int y) => x - y);
		for (int k = 0; k < servoIDList.Count; k++)
		{
			names.Add(ProjectInfo.getServoNameByServoID(servoIDList[k]));
		}
		mSetCurServoList.onValueChanged.RemoveAllListeners();
		initDropDownList(mSetCurServoList, names, selectName);
		mSetCurServoList.onValueChanged.AddListener(delegate(int index)
		{
			string servoName = names[index];
			int servoID = getServoIDFromName(servoName);
			if (mSelectView.isMultiSelection())
			{
				mSelectView.selectItem(servoID, true);
			}
			else
			{
				mSelectView.selectItem(servoID, true);
			}
		});
		setDropDownColor(mSetCurServoList);
	}

	/// <summary>
	/// Shows the name for the previous ID. For servo 37 it looks at 36; if 36 has no record and 36
	/// % 16 is 4, the label shows "None", otherwise getServoParentName decides.
	/// </summary>
	private void setServoParentServoName(List<int> servoIDs)
	{
		if (servoIDs.Count > 0)
		{
			int servoID = servoIDs[servoIDs.Count - 1];
			int prevServoID = servoID - 1;
			ProjectInfo.ServoInfo prevServoInfo = BLEHandler.getCurProjectInfo().getServoByServoID(prevServoID);
			if (prevServoInfo == null && prevServoID % 16 != 0)
			{
				mServoParentName.text = "None";
			}
			else
			{
				mServoParentName.text = getServoParentName(servoID);
			}
		}
		else
		{
			mServoParentName.text = "None";
		}
	}

	/// <summary>
	/// The last selected servo's coordinates times mPosRate are shown (for one servo that is the
	/// same record), or zeros when nothing is selected. The relative slider is centred, which
	/// assumes mPosSlider is set whenever mPosGroup[0] is.
	/// </summary>
	private void setServoPositions(List<int> servoIDs)
	{
		if (mPosGroup[0] == null)
		{
			return;
		}
		ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
		if (servoIDs.Count == 1)
		{
			ProjectInfo.ServoInfo servoInfo = curProjectInfo.getServoByServoID(servoIDs[0]);
			mPosGroup[0].setValueShow(servoInfo.posX * mPosRate);
			mPosGroup[1].setValueShow(servoInfo.posY * mPosRate);
			mPosGroup[2].setValueShow(servoInfo.posZ * mPosRate);
		}
		else if (servoIDs.Count == 0)
		{
			mPosGroup[0].setValueShow(0f);
			mPosGroup[1].setValueShow(0f);
			mPosGroup[2].setValueShow(0f);
		}
		else
		{
			ProjectInfo.ServoInfo servoInfo = curProjectInfo.getServoByServoID(servoIDs[servoIDs.Count - 1]);
			mPosGroup[0].setValueShow(servoInfo.posX * mPosRate);
			mPosGroup[1].setValueShow(servoInfo.posY * mPosRate);
			mPosGroup[2].setValueShow(servoInfo.posZ * mPosRate);
		}
		mPosSlider.setValueShow(0f);
	}

	/// <summary>
	/// Same choice as setServoPositions, showing the stored integer Euler angles, or zeros for an
	/// empty selection.
	/// </summary>
	private void setServoRotations(List<int> servoIDs)
	{
		if (mRotGroup[0] == null)
		{
			return;
		}
		ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
		if (servoIDs.Count == 1)
		{
			ProjectInfo.ServoInfo servoInfo = curProjectInfo.getServoByServoID(servoIDs[0]);
			mRotGroup[0].setValueShow(servoInfo.rotationX);
			mRotGroup[1].setValueShow(servoInfo.rotationY);
			mRotGroup[2].setValueShow(servoInfo.rotationZ);
		}
		else if (servoIDs.Count == 0)
		{
			mRotGroup[0].setValueShow(0f);
			mRotGroup[1].setValueShow(0f);
			mRotGroup[2].setValueShow(0f);
		}
		else
		{
			ProjectInfo.ServoInfo servoInfo = curProjectInfo.getServoByServoID(servoIDs[servoIDs.Count - 1]);
			mRotGroup[0].setValueShow(servoInfo.rotationX);
			mRotGroup[1].setValueShow(servoInfo.rotationY);
			mRotGroup[2].setValueShow(servoInfo.rotationZ);
		}
	}

	/// <summary>
	/// When the previous ID is a multiple of 16 the result is the line label: 33 has previous 32,
	/// giving "Line2". Otherwise it is the name of ID - 1, so 37 gives the name of 36.
	/// </summary>
	private string getServoParentName(int servoID)
	{
		int prevServoID = servoID - 1;
		if (prevServoID % 16 == 0)
		{
			int line = servoID / 16;
			return "Line" + line;
		}
		return ProjectInfo.getServoNameByServoID(prevServoID);
	}

	/// <summary>
	/// Unity creates the "Dropdown List" child only while a dropdown is open, so this does nothing
	/// when it is closed. An item name whose fourth-to-last character is '#' takes its line digit
	/// from the next character; otherwise a '_' second to last takes the final character. Digit 3
	/// picks gLineColors[2].
	/// </summary>
	private void setDropDownColor(Dropdown dd)
	{
		if (dd == null)
		{
			return;
		}
		Transform content = dd.transform.Find("Dropdown List/Viewport/Content");
		if (content != null)
		{
			for (int i = 0; i < content.childCount; i++)
			{
				string itemName = content.GetChild(i).name;
				if (itemName[itemName.Length - 4] == '#')
				{
					int line = int.Parse(itemName[itemName.Length - 3].ToString());
					content.GetChild(i).Find("Item Label").GetComponent<Text>().color = ProjectInfo.gLineColors[line - 1];
				}
				else if (itemName[itemName.Length - 2] == '_')
				{
					int line = int.Parse(itemName[itemName.Length - 1].ToString());
					content.GetChild(i).Find("Item Label").GetComponent<Text>().color = ProjectInfo.gLineColors[line - 1];
				}
			}
		}
	}

	private void Update()
	{
		// The item colours are reapplied every frame because the list items are recreated each
		// time a dropdown opens.
		setDropDownColor(mServoParentNodeList);
		setDropDownColor(mSetCurServoList);
		// While either dropdown list is open, touch handling stops, so taps on the list do not
		// select or move servos.
		if ((mServoParentNodeList != null && mServoParentNodeList.transform.Find("Dropdown List") != null) || (mSetCurServoList != null && mSetCurServoList.transform.Find("Dropdown List") != null))
		{
			return;
		}
		TouchModle touchModle = getTouchModle();
		Debug.Log(touchModle.ToString());
		if (touchModle == TouchModle.None)
		{
			mTouchServoObj = null;
		}
		if (touchModle == TouchModle.ResetModleBegin)
		{
			resetPosAndRangeAndScale();
		}
		if (touchModle == TouchModle.ScaleModle)
		{
			scalePlan();
		}
		if (touchModle == TouchModle.MoveModle)
		{
			movePlan();
		}
		// On the first frame of a one-finger touch, the servo under the finger, if any, toggles
		// its selection and the callback is told its ID.
		if (touchModle == TouchModle.SelectModleBegin)
		{
			mTouchServoObj = getTouchServoObject(mStartPoses[0]);
			if (mTouchServoObj != null)
			{
				selectServoChange(mTouchServoObj);
				if (mSelectServoBack != null)
				{
					mSelectServoBack(mTouchServoObj.GetComponent<ServoItem>().getServoID());
				}
			}
		}
		// A one-finger drag that did not start on a servo turns the robot. Vertical movement
		// rotates about X and horizontal movement about Y: a delta of (10, -4) gives Rotate(-4,
		// -10, 0) times mRotateSpeed.
		if (touchModle != TouchModle.SelectModle)
		{
			return;
		}
		List<Vector3> touchesPos = getTouchesPos();
		Vector3 delta = Vector3.zero;
		if (touchesPos.Count == 1 && mStartPoses.Count == 1)
		{
			delta = touchesPos[0] - mStartPoses[0];
			mStartPoses[0] = touchesPos[0];
		}
		if (mTouchServoObj == null)
		{
			Vector3 rotation = new Vector3(delta.y, -delta.x, 0f) * mRotateSpeed;
			transform.Rotate(rotation);
		}
	}

	/// <summary>
	/// Sets a fixed default view: position (0, 0, 30), unit scale and Euler angles (250, 0, 45).
	/// </summary>
	private void resetPosAndRangeAndScale()
	{
		Vector3 localPosition = transform.localPosition;
		Vector3 localScale = transform.localScale;
		localPosition.x = 0f;
		localPosition.y = 0f;
		localPosition.z = 30f;
		localScale.x = 1f;
		localScale.y = 1f;
		localScale.z = 1f;
		transform.localPosition = localPosition;
		transform.localScale = localScale;
		Vector3 localEulerAngles = new Vector3(250f, 0f, 45f);
		transform.localEulerAngles = localEulerAngles;
	}

	/// <summary>
	/// Scale follows the change in finger distance divided by 600: a start distance of 200 reaching
	/// 500 from scale 1 gives 1.5. The scale never drops below 0.2.
	/// </summary>
	private void scalePlan()
	{
		List<Vector3> touchesPos = getTouchesPos();
		float startDistance = Vector3.Distance(mStartPoses[0], mStartPoses[1]);
		float distance = Vector3.Distance(touchesPos[0], touchesPos[1]);
		float scaleRate = 600f;
		float scale = (distance - startDistance) / scaleRate;
		scale = mStartScale + scale;
		scale = Mathf.Max(0.2f, scale);
		transform.localScale = new Vector3(scale, scale, scale);
	}

	/// <summary>
	/// Moves the robot by 0.05 of the shift in the two-finger midpoint, measured from the start
	/// snapshot; a 100-pixel shift to the right adds 5 to x.
	/// </summary>
	private void movePlan()
	{
		List<Vector3> touchesPos = getTouchesPos();
		Vector3 startCenter = (mStartPoses[0] + mStartPoses[1]) / 2f;
		Vector3 center = (touchesPos[0] + touchesPos[1]) / 2f;
		Vector3 localPosition = mRobotStartPoses + (center - startCenter) * 0.05f;
		transform.localPosition = localPosition;
	}

	private int getTouchNum()
	{
		return Input.touches.Length;
	}

	/// <summary>
	/// touchNum is 1-based, so 1 checks the first touch.
	/// </summary>
	private bool isTouchBegan(int touchNum)
	{
		return Input.touches[touchNum - 1].phase == TouchPhase.Began;
	}

	private List<Vector3> getTouchesPos()
	{
		List<Vector3> posList = new List<Vector3>();
		int touchNum = getTouchNum();
		for (int i = 0; i < touchNum; i++)
		{
			Vector3 pos = Input.touches[i].position;
			posList.Add(pos);
		}
		return posList;
	}

	/// <summary>
	/// Called by name through Invoke 0.3 s after the first three-finger touch, which ends the
	/// double-tap window.
	/// </summary>
	private void doubleClick()
	{
		bDoubleClick = false;
	}

	/// <summary>
	/// When the finger count changes, fewer than two fingers reset the mode to None and the start
	/// snapshots are retaken. A new mode starts only if the newest touch is in the 3D area: 1
	/// finger from 0 selects, 2 from fewer scales, 3 from fewer moves. Lifting fingers otherwise
	/// keeps the mode. An unchanged count promotes Begin to active, and zero fingers give None.
	/// </summary>
	private TouchModle getTouchModle()
	{
		int touchNum = getTouchNum();
		if (touchNum > 0)
		{
			if (touchNum != mTouchNum)
			{
				if (touchNum < 2)
				{
					mTouchMode = TouchModle.None;
				}
				mStartPoses = getTouchesPos();
				mRobotStartPoses = transform.localPosition;
				Vector3 localScale = transform.localScale;
				mStartScale = localScale.x;
				if (checkPosIsInRect(mStartPoses[mStartPoses.Count - 1]))
				{
					if (touchNum == 1 && mTouchNum == 0)
					{
						mTouchMode = TouchModle.SelectModleBegin;
					}
					else if (touchNum == 2 && mTouchNum < 2)
					{
						mTouchMode = TouchModle.ScaleModleBegin;
					}
					else if (touchNum == 3 && mTouchNum < 3)
					{
						mTouchMode = TouchModle.MoveModleBegin;
						// A second three-finger touch inside the 0.3 s window resets the view and
						// leaves the mode None instead of starting a move.
						if (mTouchNum <= 2)
						{
							if (bDoubleClick)
							{
								mTouchMode = TouchModle.None;
								resetPosAndRangeAndScale();
								bDoubleClick = false;
							}
							else
							{
								bDoubleClick = true;
								Invoke("doubleClick", 0.3f);
							}
						}
					}
				}
			}
			else if (touchNum == 1 && mTouchMode == TouchModle.SelectModleBegin)
			{
				mTouchMode = TouchModle.SelectModle;
			}
			else if (touchNum == 2 && mTouchMode == TouchModle.ScaleModleBegin)
			{
				mTouchMode = TouchModle.ScaleModle;
			}
			else if (touchNum == 3 && mTouchMode == TouchModle.MoveModleBegin)
			{
				mTouchMode = TouchModle.MoveModle;
			}
		}
		else
		{
			mTouchMode = TouchModle.None;
		}
		mTouchNum = touchNum;
		return mTouchMode;
	}

	/// <summary>
	/// Rejects touches over the add view and over panel areas sized for a 1280-wide layout scaled
	/// by screen width. At 1920 wide the rate is 1.5, so x above 1335 is rejected. The bottom band
	/// is 160*rate in the editors and 100*rate elsewhere.
	/// </summary>
	private bool checkPosIsInRect(Vector3 pos)
	{
		float width = Screen.width;
		float rate = width / 1280f;
		if (mAddView != null && mAddView.gameObject.activeSelf)
		{
			return false;
		}
		if (pos.x > 890f * rate)
		{
			return false;
		}
		if (pos.y > Screen.height - 120f * rate)
		{
			return false;
		}
		if (pos.x < 230f * rate && pos.y > Screen.height - 180f * rate)
		{
			return false;
		}
		if (isEditMacroOrAction())
		{
			if (pos.y < 160f * rate)
			{
				return false;
			}
		}
		else if (pos.y < 100f * rate)
		{
			return false;
		}
		return true;
	}

	private bool isTouchUp()
	{
		if (Input.touches.Length == 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Raycasts through the touch point from the parent camera and takes the first hit in the
	/// returned array tagged MaterialEmpty or MaterialColorful. A hit named "out" maps to its
	/// grandparent; any other hit maps to its parent, which is taken as the servo object.
	/// </summary>
	private GameObject getTouchServoObject(Vector3 pos)
	{
		Ray ray = GetComponentInParent<Camera>().ScreenPointToRay(pos);
		RaycastHit[] hits = Physics.RaycastAll(ray.origin, ray.direction);
		Debug.DrawRay(ray.origin, ray.direction);
		GameObject touchObj = null;
		for (int i = 0; i < hits.Length; i++)
		{
			GameObject hitObj = hits[i].collider.gameObject;
			if (hitObj.CompareTag("MaterialEmpty") || hitObj.CompareTag("MaterialColorful"))
			{
				touchObj = hitObj;
				break;
			}
		}
		if (touchObj != null)
		{
			if (touchObj.name == "out")
			{
				touchObj = touchObj.transform.parent.parent.gameObject;
			}
			else
			{
				touchObj = touchObj.transform.parent.gameObject;
			}
			return touchObj;
		}
		return null;
	}

	/// <summary>
	/// Depth-first search: each child's name is checked, then its subtree is searched, before the
	/// next sibling. It walks transforms, so inactive children are found too; it returns null when
	/// nothing matches.
	/// </summary>
	public static GameObject FindHideChildGameObject(GameObject parent, string childName)
	{
		if (parent.transform.childCount < 1)
		{
			return null;
		}
		GameObject result = null;
		for (int i = 0; i < parent.transform.childCount; i++)
		{
			GameObject child = parent.transform.GetChild(i).gameObject;
			if (child.name == childName)
			{
				return child;
			}
			result = FindHideChildGameObject(child, childName);
			if (result != null)
			{
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Builds the ID as line*16+index and finds the object by name with GameObject.Find, which only
	/// sees active objects.
	/// </summary>
	public void updateServoAngle(int line, int index, float angle)
	{
		string servoName = ProjectInfo.getServoNameByServoID(line * 16 + index);
		GameObject servoObj = GameObject.Find(servoName);
		servoObj.GetComponent<ServoItem>().setServoAngle(angle);
	}

	/// <summary>
	/// Only the servo editor assigns btnAdd, so its presence tells the modes apart.
	/// </summary>
	private bool isEditServo()
	{
		return btnAdd != null;
	}

	public void updateServo()
	{
		if (mPlan == null)
		{
			mPlan = transform.Find("ServoNode");
		}
		ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
		List<GameObject> servoObjs = new List<GameObject>();
		// In the servo editor only displayServoIDs are shown; elsewhere every project servo is
		// shown. This first pass reuses or creates one pooled object per ID, so servoObjs lines up
		// with servoIDs by index.
		List<int> servoIDs = !isEditServo() ? curProjectInfo.getAllServoIDs() : curProjectInfo.displayServoIDs;
		List<int> allServoIDs = mServoPool.getAllServoIDs();
		for (int i = 0; i < servoIDs.Count; i++)
		{
			ProjectInfo.ServoInfo servoInfo = curProjectInfo.getServoByServoID(servoIDs[i]);
			int servoID = servoInfo.servoID;
			if (allServoIDs.Contains(servoID))
			{
				string servoName = ProjectInfo.getServoNameByServoID(servoID);
				GameObject servoObj = mServoPool.findObjectByName(servoName);
				if (servoObj != null)
				{
					servoObjs.Add(servoObj);
				}
			}
			else
			{
				GameObject newServoObj = mServoPool.AddServo(servoID);
				if (newServoObj != null)
				{
					servoObjs.Add(newServoObj);
				}
			}
		}
		// Parents are assigned in a second pass, after every object exists, so GameObject.Find can
		// reach any parent servo by name. Child servos hang under the parent's Axis/ChildNode, and
		// names that are not found are logged and skipped.
		for (int j = 0; j < servoIDs.Count; j++)
		{
			ProjectInfo.ServoInfo servoInfo = curProjectInfo.getServoByServoID(servoIDs[j]);
			GameObject servoObj = servoObjs[j];
			if (servoInfo.ParentInUnity.Length <= 0)
			{
				continue;
			}
			GameObject parentObj = GameObject.Find(servoInfo.ParentInUnity);
			if (parentObj == null)
			{
				Debug.Log("!!!!!!!!!!!Robot3D本地读写信息出错，找不到父级节点");
				continue;
			}
			if (parentObj.name == "ServoNode")
			{
				servoObj.transform.SetParent(parentObj.transform);
				continue;
			}
			GameObject childNode = parentObj.transform.Find("Axis/ChildNode").gameObject;
			servoObj.transform.SetParent(childNode.transform);
		}
		// Poses are applied last, after parenting, because the stored values are local to the
		// final parent. Online state, angle, uniform scale and rotation come from each record.
		for (int k = 0; k < servoIDs.Count; k++)
		{
			ProjectInfo.ServoInfo servoInfo = curProjectInfo.getServoByServoID(servoIDs[k]);
			GameObject servoObj = servoObjs[k];
			ServoItem servoItem = servoObj.GetComponent<ServoItem>();
			bool onLine = BLEHandler.getCurProjectInfo().isServoOnLine(servoInfo.servoID);
			servoItem.setOnLine(onLine);
			int angle = servoInfo.angle;
			servoItem.setServoAngle(angle);
			Vector3 localPosition = new Vector3(servoInfo.posX, servoInfo.posY, servoInfo.posZ);
			servoObj.transform.localPosition = localPosition;
			servoObj.transform.localScale = new Vector3(mServoScale, mServoScale, mServoScale);
			Vector3 localEulerAngles = new Vector3(servoInfo.rotationX, servoInfo.rotationY, servoInfo.rotationZ);
			servoObj.transform.localEulerAngles = localEulerAngles;
		}
	}

	/// <summary>
	/// Sends every project servo, not just the selected ones. In the editors the stored angle is
	/// corrected before it is converted for its unit, and all moves share one time: 100 after a
	/// slider drag, otherwise the project speed.
	/// </summary>
	public void sendRealTime()
	{
		if (!bRealTime)
		{
			return;
		}
		ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
		ArrayList moves = new ArrayList();
		int useTime = 100;
		if (!bSliderValue)
		{
			useTime = curProjectInfo.getServoSpeed();
		}
		for (int i = 0; i < BLEHandler.getCurProjectInfo().servos.Count; i++)
		{
			ProjectInfo.ServoInfo servoInfo = BLEHandler.getCurProjectInfo().servos[i];
			ProjectInfo.ServoMove servoMove = new ProjectInfo.ServoMove();
			servoMove.servoID = servoInfo.servoID;
			int angle = servoInfo.angle;
			if (isEditMacroOrAction())
			{
				angle = ProjectInfo.getCurrectAngle(servoInfo, servoInfo.angle, servoInfo.angleCorrection);
			}
			servoMove.angle = ProjectInfo.getSendDataAngle(servoInfo.unitType, angle);
			servoMove.useTime = useTime;
			moves.Add(servoMove);
		}
		if (moves.Count > 0)
		{
			BLESender.getInstance().ExecuteActionRequest(moves);
		}
	}

	/// <summary>
	/// Marks every servo as part of the action and redraws the list view.
	/// </summary>
	public void setAllActionSelected()
	{
		mSelectView.setAllActionSelected();
		mSelectView.updateViewActionSelected();
	}

	/// <summary>
	/// The selection is copied before resetData clears the list view, then reapplied one ID at a
	/// time.
	/// </summary>
	public void resetSelectView()
	{
		List<int> allSelectedServoIDs = mSelectView.getAllSelectedServoIDs();
		mSelectView.resetData();
		for (int i = 0; i < allSelectedServoIDs.Count; i++)
		{
			mSelectView.selectItem(allSelectedServoIDs[i], true);
		}
	}

	/// <summary>
	/// Both the selection and the action selection are copied before the rebuild, then reapplied to
	/// the fresh list view before it updates.
	/// </summary>
	public void pudateAll()
	{
		List<int> allSelectedServoIDs = mSelectView.getAllSelectedServoIDs();
		List<int> allActionSelectServoIDs = mSelectView.getAllActionSelectServoIDs();
		Debug.Log("pudateAll 1 测试 动作中的舵机数：" + allActionSelectServoIDs.Count);
		updateServo();
		initServoInfoByServoIDs();
		mSelectView.resetData();
		for (int i = 0; i < allSelectedServoIDs.Count; i++)
		{
			mSelectView.selectItem(allSelectedServoIDs[i], true);
		}
		Debug.Log("pudateAll 2 测试 动作中的舵机数：" + allActionSelectServoIDs.Count);
		for (int j = 0; j < allActionSelectServoIDs.Count; j++)
		{
			mSelectView.selectActionItem(allActionSelectServoIDs[j], true);
		}
		mSelectView.updateSelection();
	}

	public void saveServoToProject()
	{
		saveData();
	}

	/// <summary>
	/// The flag is mirrored to a RunMacroAction on the same object if one exists. Turning real time
	/// on clears bSliderValue, so the next send uses the project servo speed.
	/// </summary>
	public void setRealTime(bool realtime)
	{
		bRealTime = realtime;
		if (gameObject.GetComponent<ServoAction.RunMacroAction>() != null)
		{
			gameObject.GetComponent<ServoAction.RunMacroAction>().bRealTime = realtime;
		}
		if (bRealTime)
		{
			bSliderValue = false;
		}
	}

	/// <summary>
	/// ops[0] is the line and ops[1] the index; for example {2, 5} selects ID 37.
	/// </summary>
	public void selectServoByOther(int[] ops)
	{
		int line = ops[0];
		int index = ops[1];
		int servoID = line * 16 + index;
		selectServo(servoID, true);
	}

	/// <summary>
	/// The project's servos are checked against all its actions before it is saved through
	/// UserData.
	/// </summary>
	public void saveData()
	{
		ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
		Debug.Log("此处保存信息到本地");
		curProjectInfo.checkServoInAllActions();
		UserData.getInstance().saveProjectInfo(curProjectInfo);
	}

	/// <summary>
	/// Only the macro and action editor scenes assign mEditMacro, so its presence selects the
	/// editor-only behaviour.
	/// </summary>
	private bool isEditMacroOrAction()
	{
		return mEditMacro != null;
	}

	/// <summary>
	/// Flags each pooled servo as in the action exactly when its ID is in the list, and clears the
	/// flag on the rest.
	/// </summary>
	public void updateSelectActionServos(List<int> servoIDs)
	{
		List<GameObject> allServo = mServoPool.getAllServo();
		for (int i = 0; i < allServo.Count; i++)
		{
			ServoItem servoItem = allServo[i].GetComponent<ServoItem>();
			if (servoIDs.Contains(servoItem.getServoID()))
			{
				servoItem.setBeInAction(true);
			}
			else
			{
				servoItem.setBeInAction(false);
			}
		}
	}
}
