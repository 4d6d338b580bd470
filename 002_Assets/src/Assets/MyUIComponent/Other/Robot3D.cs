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
	private enum MoveDirector
	{
		MoveDirectorX = 0,
		MoveDirectorY = 1,
		MoveDirectorZ = 2
	}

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

	private float mPosRate = 20f;

	public ValueSlider[] mPosGroup = new ValueSlider[3];

	public ValueSlider[] mRotGroup = new ValueSlider[3];

	private float mServoScale = 1f;

	private ServoObjectPool mServoPool;

	private bool bPosSliderSetting;

	private bool bAngleSetting;

	public float mRotateSpeed = 1f;

	private List<Vector3> mStartPoses = new List<Vector3>();

	private Vector3 mRobotStartPoses = default(Vector3);

	private float mStartScale = 1f;

	private GameObject mTouchServoObj;

	private int mTouchNum;

	private TouchModle mTouchMode;

	public Action<int> mSelectServoBack;

	private MoveDirector mMd;

	private bool bRealTime;

	private bool bSliderValue;

	private bool bDoubleClick;

	private static float mPosLimit = 400f;

	private void Awake()
	{
		mServoPool = gameObject.AddComponent<ServoObjectPool>();
	}

	private void Start()
	{
		mPlan = base.transform.Find("ServoNode");
		string name = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
		Camera component = base.transform.parent.GetComponent<Camera>();
		Rect rect = component.rect;
		if (string.Compare(name, "EditMacro") == 0)
		{
			rect.x = -0.27f;
			rect.y = 0.13f;
		}
		else if (string.Compare(name, "EditAction") == 0)
		{
			rect.x = -0.27f;
			rect.y = -0.13f;
		}
		else if (string.Compare(name, "DuojiDisplay") == 0)
		{
			rect.x = -0.25f;
			rect.y = 0f;
		}
		component.rect = rect;
		Rect rect2 = mShotbg.GetComponent<RectTransform>().rect;
		Transform transform = mShotbg.transform.Find("Image");
		Rect rect3 = transform.GetComponent<RectTransform>().rect;
		mShotbg.gameObject.SetActive(false);
		rect3.width *= rect2.height / rect3.height;
		rect3.height = rect2.height;
		transform.GetComponent<RectTransform>().sizeDelta = new Vector2(rect3.width, rect3.height);
		for (int i = 0; i < 3; i++)
		{
			if (mPosGroup[i] != null)
			{
				int j = i;
				if (i == 2)
				{
					mPosGroup[i].setMinMax(0f - mPosLimit, mPosLimit);
				}
				else
				{
					mPosGroup[i].setMinMax(0f - mPosLimit, mPosLimit);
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
				mRotGroup[i].setMinMax(0f, 360f);
				mRotGroup[i].setValueBack(delegate(float value, bool bSlider)
				{
					changeRotation(j, value);
				});
			}
		}
		if (mAngle != null)
		{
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
				showAddServoView(delegate
				{
				});
			});
		}
		if (btnDelete != null)
		{
			btnDelete.onClick.AddListener(delegate
			{
				ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
				List<int> allSelectedServoIDs = mSelectView.getAllSelectedServoIDs();
				for (int k = 0; k < allSelectedServoIDs.Count; k++)
				{
					string servoNameByServoID = ProjectInfo.getServoNameByServoID(allSelectedServoIDs[k]);
					GameObject gameObject = mServoPool.findObjectByName(servoNameByServoID);
					Transform transform2 = gameObject.transform.Find("Axis/ChildNode");
					for (int l = transform2.childCount - 1; l >= 0; l--)
					{
						ServoItem component2 = transform2.GetChild(l).GetComponent<ServoItem>();
						component2.transform.SetParent(mPlan);
						ProjectInfo.ServoInfo servoByServoID = curProjectInfo.getServoByServoID(component2.getServoID());
						Vector3 localPosition = component2.transform.localPosition;
						servoByServoID.posX = localPosition.x;
						servoByServoID.posY = localPosition.y;
						servoByServoID.posZ = localPosition.z;
						Vector3 eulerAngles = component2.transform.localRotation.eulerAngles;
						servoByServoID.rotationX = (int)eulerAngles.x;
						servoByServoID.rotationY = (int)eulerAngles.y;
						servoByServoID.rotationZ = (int)eulerAngles.z;
						servoByServoID.ParentInUnity = string.Empty;
					}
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
			mPosSlider.minValue = 0f - mPosLimit;
			mPosSlider.maxValue = mPosLimit;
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
			if (btnXYZ[0] != null)
			{
				selectXYZ(btnXYZ[0]);
			}
		}
		if (mSelectView != null)
		{
			mSelectView.setSelectBack(delegate(List<int> servoIDs)
			{
				List<GameObject> allServo = mServoPool.getAllServo();
				for (int k = 0; k < allServo.Count; k++)
				{
					ServoItem component2 = allServo[k].GetComponent<ServoItem>();
					if (servoIDs.Contains(component2.getServoID()))
					{
						component2.setBeSelected(true);
					}
					else
					{
						component2.setBeSelected(false);
					}
				}
				initServoInfoByServoIDs();
			});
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
		ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
		base.transform.localPosition = curProjectInfo.robotPosition;
		base.transform.localScale = curProjectInfo.robotScale;
		base.transform.transform.localEulerAngles = curProjectInfo.robotRotation;
	}

	private void showAddServoView(Action<List<GameObject>> back)
	{
		if (!(mAddView == null))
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

	public void setMultiSelect(bool bMulti)
	{
		if (mSelectView != null)
		{
			mSelectView.setMultiSelect(bMulti);
			List<int> list = mSelectView.getAllSelectedServoIDs();
			initCurServoSetting(list);
		}
		if (!(mBtnMultiSelection != null))
		{
			return;
		}
		string text;
		if (bMulti)
		{
			text = CSVManger.GetInstance().GetStringByKey("Multi Selection");
		}
		else
		{
			text = CSVManger.GetInstance().GetStringByKey("Single Selection");
		}
		mBtnMultiSelection.transform.Find("Text").GetComponent<Text>().text = text;
		if (bMulti)
		{
			mBtnMultiSelection.GetComponent<Image>().sprite = mBtnMultiSelection.GetComponent<Button>().spriteState.pressedSprite;
		}
		else
		{
			mBtnMultiSelection.GetComponent<Image>().sprite = mBtnMultiSelection.GetComponent<Button>().spriteState.disabledSprite;
		}
	}

	private void selectServoChange(GameObject servoObj)
	{
		ServoItem component = servoObj.GetComponent<ServoItem>();
		selectServo(component.getServoID(), !component.isSelected());
	}

	public void selectServo(int servoID, bool bSelect)
	{
		mSelectView.selectItem(servoID, bSelect);
	}

	public void cleanAllSelectItem()
	{
		mSelectView.cleanAllSelectItem();
	}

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

	private void initServoFirstPos(GameObject servoObj)
	{
		int num = int.Parse(servoObj.name[1].ToString());
		int num2 = int.Parse(servoObj.name[3].ToString());
		ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
		int num3 = num * 16 + num2;
		ProjectInfo.ServoInfo servoByServoID = curProjectInfo.getServoByServoID(num3);
		Vector3 localPosition = new Vector3(servoByServoID.posX, servoByServoID.posY, servoByServoID.posZ);
		servoObj.transform.localPosition = localPosition;
		Vector3 localEulerAngles = new Vector3(servoByServoID.rotationX, servoByServoID.rotationY, servoByServoID.rotationZ);
		servoObj.transform.localEulerAngles = localEulerAngles;
	}

	private float getLimitValue(float value, float limit)
	{
		float result = value;
		result = Mathf.Min(value, limit);
		result = Mathf.Max(result, 0f - limit);
		return result;
	}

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
			GameObject gameObject = allServo.Find((GameObject obj) => obj.GetComponent<ServoItem>().getServoID() == allSelectedServoIDs[i]);
			Vector3 localPosition;
			ProjectInfo.ServoInfo servoByServoID = BLEHandler.getCurProjectInfo().getServoByServoID(allSelectedServoIDs[i]);
			if (bRelative)
			{
				localPosition = new Vector3(servoByServoID.posX, servoByServoID.posY, servoByServoID.posZ);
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
				Vector3 vector = gameObject.transform.localPosition;
				localPosition = vector;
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
				servoByServoID.posX = localPosition.x;
				servoByServoID.posY = localPosition.y;
				servoByServoID.posZ = localPosition.z;
			}
			gameObject.transform.localPosition = localPosition;
		}
		if (allSelectedServoIDs.Count > 0)
		{
			GameObject gameObject2 = allServo.Find((GameObject obj) => obj.GetComponent<ServoItem>().getServoID() == allSelectedServoIDs[allSelectedServoIDs.Count - 1]);
			Vector3 localPosition2 = gameObject2.transform.localPosition;
			float value2 = 0f;
			if (index == 0)
			{
				value2 = localPosition2.x * mPosRate;
			}
			else if (index == 1)
			{
				value2 = localPosition2.y * mPosRate;
			}
			else if (index == 2)
			{
				value2 = localPosition2.z * mPosRate;
			}
			Debug.Log("servoPos:" + value2);
			mPosGroup[index].setValueShow(value2);
		}
		bPosSliderSetting = false;
	}

	private void saveObjectPosToServoInfo()
	{
		List<int> allSelectedServoIDs = mSelectView.getAllSelectedServoIDs();
		List<GameObject> allServo = mServoPool.getAllServo();
		for (int i = 0; i < allSelectedServoIDs.Count; i++)
		{
			GameObject gameObject = allServo.Find((GameObject obj) => obj.GetComponent<ServoItem>().getServoID() == allSelectedServoIDs[i]);
			ProjectInfo.ServoInfo servoByServoID = BLEHandler.getCurProjectInfo().getServoByServoID(allSelectedServoIDs[i]);
			Vector3 localPosition = gameObject.transform.localPosition;
			servoByServoID.posX = localPosition.x;
			servoByServoID.posY = localPosition.y;
			servoByServoID.posZ = localPosition.z;
		}
	}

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
			GameObject gameObject = allServo.Find((GameObject obj) => obj.GetComponent<ServoItem>().getServoID() == allSelectedServoIDs[i]);
			ServoItem component = gameObject.GetComponent<ServoItem>();
			ProjectInfo.ServoInfo servoByServoID = BLEHandler.getCurProjectInfo().getServoByServoID(allSelectedServoIDs[i]);
			value %= 360f;
			if (value < 0f)
			{
				value = 360f + value;
			}
			if (index == 0)
			{
				servoByServoID.rotationX = (int)value;
			}
			if (index == 1)
			{
				servoByServoID.rotationY = (int)value;
			}
			if (index == 2)
			{
				servoByServoID.rotationZ = (int)value;
			}
			Vector3 localEulerAngles = gameObject.transform.localEulerAngles;
			localEulerAngles.x = mRotGroup[0].getValue();
			localEulerAngles.y = mRotGroup[1].getValue();
			localEulerAngles.z = mRotGroup[2].getValue();
			Debug.Log("舵机角度：" + localEulerAngles.ToString());
			gameObject.transform.localEulerAngles = localEulerAngles;
		}
	}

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
				GameObject gameObject = allServo.Find((GameObject obj) => obj.GetComponent<ServoItem>().getServoID() == allSelectedServoIDs[i]);
				ProjectInfo.ServoInfo servoByServoID = curProjectInfo.getServoByServoID(allSelectedServoIDs[i]);
				int num = (int)value;
				if (!isEditMacroOrAction())
				{
					num = ProjectInfo.getCurrectAngle(servoByServoID, (int)value, servoByServoID.angleCorrection);
				}
				servoByServoID.angle = num;
				gameObject.GetComponent<ServoItem>().setServoAngle(num);
			}
			sendRealTime();
			bAngleSetting = false;
		}
	}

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
		int num = curProjectInfo.getAngleMax(curProjectInfo.IsAngleUnitDegree);
		mAngle.setMinMax(-num, num);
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
			ProjectInfo.ServoInfo servoByServoID = curProjectInfo.getServoByServoID(allSelectedServoIDs[allSelectedServoIDs.Count - 1]);
			int num2 = servoByServoID.angle;
			if (!isEditMacroOrAction())
			{
				num2 += servoByServoID.angleCorrection;
			}
			num2 = (int)Mathf.Min(mAngle.getMax(), num2);
			num2 = (int)Mathf.Max(mAngle.getMin(), num2);
			mAngle.setValueShow(num2);
			if (mAdjustAngle != null)
			{
				mAdjustAngle.setValueShow(servoByServoID.angleCorrection);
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

	private bool checkServosHaveSameValue(List<int> servoIDs, sameCallback back)
	{
		ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
		if (servoIDs.Count == 0)
		{
			return false;
		}
		for (int i = 0; i < servoIDs.Count - 1; i++)
		{
			ProjectInfo.ServoInfo servoByServoID = curProjectInfo.getServoByServoID(servoIDs[i]);
			ProjectInfo.ServoInfo servoByServoID2 = curProjectInfo.getServoByServoID(servoIDs[i + 1]);
			if (!back(servoByServoID, servoByServoID2))
			{
				return false;
			}
		}
		return true;
	}

	private void initServoInfo(List<int> servoIDs)
	{
		if (!isEditMacroOrAction())
		{
			return;
		}
		int num = 0;
		if (servoIDs.Count > 0)
		{
			num = servoIDs[servoIDs.Count - 1];
		}
		ProjectInfo.ServoInfo servoInfo = BLEHandler.getCurProjectInfo().getServoByServoID(num);
		mChuanLie.text = (num / 16).ToString();
		mBianHao.text = ProjectInfo.getServoNameByServoID(num);
		mWenDu.text = ((servoInfo != null) ? servoInfo.temperature.ToString() : "0");
		mDianLiu.text = ((servoInfo != null) ? servoInfo.electric.ToString() : "0");
		mInputName.onValueChanged.RemoveAllListeners();
		if (servoInfo == null)
		{
			mInputName.text = "None";
		}
		else
		{
			mInputName.text = servoInfo.name;
			Color color = mInputName.transform.Find("Text").GetComponent<Text>().color;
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
				mBtnLock.onClick.AddListener(delegate
				{
					int num2 = (servoInfo.beLock == 1) ? 0 : 1;
					for (int k = 0; k < servoIDs.Count; k++)
					{
						servoInfo = BLEHandler.getCurProjectInfo().getServoByServoID(servoIDs[k]);
						servoInfo.beLock = num2;
					}
					if (num2 == 1)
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

	private void resetUnitType(ProjectInfo.UnitType type)
	{
		changeAngleUnityType(type);
		mBtnAngleType.transform.Find("Text").GetComponent<Text>().text = ((type == ProjectInfo.UnitType.UnitTypeADC) ? "ADC" : "Degree");
		initServoInfoByServoIDs();
	}

	private void resetAdjustAngle(List<int> servoIDs, float value)
	{
		ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
		int num = 10;
		if (!curProjectInfo.IsAngleUnitDegree)
		{
			num = 194;
		}
		int num2 = (int)value;
		num2 = Mathf.Max(num2, -num);
		num2 = Mathf.Min(num2, num);
		if (mAdjustAngle != null)
		{
			mAdjustAngle.setValueShow(num2);
		}
		for (int i = 0; i < servoIDs.Count; i++)
		{
			ProjectInfo.ServoInfo servoByServoID = curProjectInfo.getServoByServoID(servoIDs[i]);
			servoByServoID.angleCorrection = num2;
		}
		initServoInfoByServoIDs();
	}

	private void initDropDownList(Dropdown dropdown, List<string> list, string selectName)
	{
		Sprite image = Resources.Load("image/EditJuji/DataText", typeof(Sprite)) as Sprite;
		List<Dropdown.OptionData> list2 = new List<Dropdown.OptionData>();
		int value = 0;
		for (int i = 0; i < list.Count; i++)
		{
			if (selectName == list[i])
			{
				value = i;
			}
			list2.Add(new Dropdown.OptionData(list[i], image));
		}
		dropdown.ClearOptions();
		dropdown.options = list2;
		dropdown.value = value;
	}

	private void initServoParentNodeSetting(List<int> servoIDs)
	{
		if (mServoParentNodeList == null)
		{
			return;
		}
		ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
		string text = "None";
		if (servoIDs.Count > 0)
		{
			ProjectInfo.ServoInfo servoByServoID = curProjectInfo.getServoByServoID(servoIDs[servoIDs.Count - 1]);
			text = servoByServoID.ParentInUnity;
		}
		List<ProjectInfo.ServoInfo> list = new List<ProjectInfo.ServoInfo>(curProjectInfo.servos);
		list.Sort((ProjectInfo.ServoInfo x, ProjectInfo.ServoInfo y) => x.servoID - y.servoID);
		List<string> list2 = new List<string>();
		if (servoIDs.Count == 0)
		{
			list2.Add("None");
		}
		else
		{
			list2.Add("ServoNode");
			List<int> list3 = new List<int>();
			for (int i = 0; i < list.Count; i++)
			{
				if (servoIDs.Count != 1 || servoIDs[0] != list[i].servoID)
				{
					list3.Add(list[i].servoID);
				}
			}
			bool flag;
			do
			{
				flag = false;
				for (int j = 0; j < list3.Count; j++)
				{
					ProjectInfo.ServoInfo servoByServoID2 = curProjectInfo.getServoByServoID(list3[j]);
					if (servoByServoID2.ParentInUnity.Length <= 0 || servoByServoID2.ParentInUnity[0].ToString() != "#")
					{
						continue;
					}
					int servoIDFromName = getServoIDFromName(servoByServoID2.ParentInUnity);
					for (int k = 0; k < servoIDs.Count; k++)
					{
						if (servoIDs[k] == servoIDFromName)
						{
							list3.RemoveAt(j);
							flag = true;
							break;
						}
					}
					if (flag)
					{
						break;
					}
				}
			}
			while (flag);
			for (int l = 0; l < list3.Count; l++)
			{
				list2.Add(ProjectInfo.getServoNameByServoID(list3[l]));
			}
		}
		mServoParentNodeList.onValueChanged.RemoveAllListeners();
		initDropDownList(mServoParentNodeList, list2, text);
		mServoParentNodeList.onValueChanged.AddListener(delegate(int index)
		{
			string text2 = list2[index];
			GameObject gameObject = GameObject.Find(text2);
			if (gameObject.name != "ServoNode")
			{
				gameObject = gameObject.transform.Find("Axis/ChildNode").gameObject;
			}
			for (int m = 0; m < servoIDs.Count; m++)
			{
				string servoNameByServoID = ProjectInfo.getServoNameByServoID(servoIDs[m]);
				GameObject gameObject2 = mServoPool.findObjectByName(servoNameByServoID);
				gameObject2.transform.parent = gameObject.transform;
				ProjectInfo.ServoInfo servoByServoID3 = curProjectInfo.getServoByServoID(servoIDs[m]);
				if (servoNameByServoID == text2)
				{
					if (servoByServoID3.ParentInUnity == text2)
					{
						servoByServoID3.ParentInUnity = "ServoNode";
					}
				}
				else
				{
					servoByServoID3.ParentInUnity = text2;
				}
				Vector3 localPosition = gameObject2.transform.localPosition;
				servoByServoID3.posX = localPosition.x;
				servoByServoID3.posY = localPosition.y;
				servoByServoID3.posZ = localPosition.z;
				Vector3 eulerAngles = gameObject2.transform.localRotation.eulerAngles;
				servoByServoID3.rotationX = (int)eulerAngles.x;
				servoByServoID3.rotationY = (int)eulerAngles.y;
				servoByServoID3.rotationZ = (int)eulerAngles.z;
			}
			updateServo();
			initServoInfoByServoIDs();
		});
		setDropDownColor(mServoParentNodeList);
	}

	private List<int> getParentServoIDs(List<int> servoIDs)
	{
		List<int> list = new List<int>();
		ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
		for (int i = 0; i < servoIDs.Count; i++)
		{
			ProjectInfo.ServoInfo servoByServoID = curProjectInfo.getServoByServoID(servoIDs[i]);
			if (servoByServoID.ParentInUnity.Length > 0 && servoByServoID.ParentInUnity[0].ToString() == "#")
			{
				list.Add(getServoIDFromName(servoByServoID.ParentInUnity));
			}
		}
		return list;
	}

	private void initCurServoSetting(List<int> servoIDs)
	{
		if (mSetCurServoList == null)
		{
			return;
		}
		ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
		string text = "None";
		List<string> list = new List<string>();
		List<int> list2 = new List<int>();
		if (servoIDs.Count > 0)
		{
			text = ProjectInfo.getServoNameByServoID(servoIDs[servoIDs.Count - 1]);
		}
		else
		{
			list.Add("None");
		}
		if (mSelectView.isMultiSelection())
		{
			for (int i = 0; i < servoIDs.Count; i++)
			{
				list2.Add(servoIDs[i]);
			}
		}
		else
		{
			for (int j = 0; j < curProjectInfo.servos.Count; j++)
			{
				list2.Add(curProjectInfo.servos[j].servoID);
			}
		}
		list2.Sort((int x, int y) => x - y);
		for (int k = 0; k < list2.Count; k++)
		{
			list.Add(ProjectInfo.getServoNameByServoID(list2[k]));
		}
		mSetCurServoList.onValueChanged.RemoveAllListeners();
		initDropDownList(mSetCurServoList, list, text);
		mSetCurServoList.onValueChanged.AddListener(delegate(int index)
		{
			string name = list[index];
			int servoIDFromName = getServoIDFromName(name);
			if (mSelectView.isMultiSelection())
			{
				mSelectView.selectItem(servoIDFromName, true);
			}
			else
			{
				mSelectView.selectItem(servoIDFromName, true);
			}
		});
		setDropDownColor(mSetCurServoList);
	}

	private void setServoParentServoName(List<int> servoIDs)
	{
		if (servoIDs.Count > 0)
		{
			int num = servoIDs[servoIDs.Count - 1];
			int num2 = num - 1;
			ProjectInfo.ServoInfo servoByServoID = BLEHandler.getCurProjectInfo().getServoByServoID(num2);
			if (servoByServoID == null && num2 % 16 != 0)
			{
				mServoParentName.text = "None";
			}
			else
			{
				mServoParentName.text = getServoParentName(num);
			}
		}
		else
		{
			mServoParentName.text = "None";
		}
	}

	private void setServoPositions(List<int> servoIDs)
	{
		if (mPosGroup[0] == null)
		{
			return;
		}
		ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
		if (servoIDs.Count == 1)
		{
			ProjectInfo.ServoInfo servoByServoID = curProjectInfo.getServoByServoID(servoIDs[0]);
			mPosGroup[0].setValueShow(servoByServoID.posX * mPosRate);
			mPosGroup[1].setValueShow(servoByServoID.posY * mPosRate);
			mPosGroup[2].setValueShow(servoByServoID.posZ * mPosRate);
		}
		else if (servoIDs.Count == 0)
		{
			mPosGroup[0].setValueShow(0f);
			mPosGroup[1].setValueShow(0f);
			mPosGroup[2].setValueShow(0f);
		}
		else
		{
			ProjectInfo.ServoInfo servoByServoID = curProjectInfo.getServoByServoID(servoIDs[servoIDs.Count - 1]);
			mPosGroup[0].setValueShow(servoByServoID.posX * mPosRate);
			mPosGroup[1].setValueShow(servoByServoID.posY * mPosRate);
			mPosGroup[2].setValueShow(servoByServoID.posZ * mPosRate);
		}
		mPosSlider.setValueShow(0f);
	}

	private void setServoRotations(List<int> servoIDs)
	{
		if (mRotGroup[0] == null)
		{
			return;
		}
		ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
		if (servoIDs.Count == 1)
		{
			ProjectInfo.ServoInfo servoByServoID = curProjectInfo.getServoByServoID(servoIDs[0]);
			mRotGroup[0].setValueShow(servoByServoID.rotationX);
			mRotGroup[1].setValueShow(servoByServoID.rotationY);
			mRotGroup[2].setValueShow(servoByServoID.rotationZ);
		}
		else if (servoIDs.Count == 0)
		{
			mRotGroup[0].setValueShow(0f);
			mRotGroup[1].setValueShow(0f);
			mRotGroup[2].setValueShow(0f);
		}
		else
		{
			ProjectInfo.ServoInfo servoByServoID = curProjectInfo.getServoByServoID(servoIDs[servoIDs.Count - 1]);
			mRotGroup[0].setValueShow(servoByServoID.rotationX);
			mRotGroup[1].setValueShow(servoByServoID.rotationY);
			mRotGroup[2].setValueShow(servoByServoID.rotationZ);
		}
	}

	private string getServoParentName(int servoID)
	{
		int num = servoID - 1;
		if (num % 16 == 0)
		{
			int num2 = servoID / 16;
			return "Line" + num2;
		}
		return ProjectInfo.getServoNameByServoID(num);
	}

	private void setDropDownColor(Dropdown dd)
	{
		if (dd == null)
		{
			return;
		}
		Transform transform = dd.transform.Find("Dropdown List/Viewport/Content");
		if (transform != null)
		{
			for (int i = 0; i < transform.childCount; i++)
			{
				string name = transform.GetChild(i).name;
				if (name[name.Length - 4] == '#')
				{
					int num = int.Parse(name[name.Length - 3].ToString());
					transform.GetChild(i).Find("Item Label").GetComponent<Text>().color = ProjectInfo.gLineColors[num - 1];
				}
				else if (name[name.Length - 2] == '_')
				{
					int num2 = int.Parse(name[name.Length - 1].ToString());
					transform.GetChild(i).Find("Item Label").GetComponent<Text>().color = ProjectInfo.gLineColors[num2 - 1];
				}
			}
		}
	}

	private void Update()
	{
		setDropDownColor(mServoParentNodeList);
		setDropDownColor(mSetCurServoList);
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
		if (touchModle != TouchModle.SelectModle)
		{
			return;
		}
		List<Vector3> touchesPos = getTouchesPos();
		Vector3 b = Vector3.zero;
		if (touchesPos.Count == 1 && mStartPoses.Count == 1)
		{
			b = touchesPos[0] - mStartPoses[0];
			mStartPoses[0] = touchesPos[0];
		}
		if (mTouchServoObj == null)
		{
			Vector3 vector = new Vector3(b.y, 0f - b.x, 0f) * mRotateSpeed;
			base.transform.Rotate(vector);
		}
	}

	private void resetPosAndRangeAndScale()
	{
		Vector3 localPosition = base.transform.localPosition;
		Vector3 localScale = base.transform.localScale;
		localPosition.x = 0f;
		localPosition.y = 0f;
		localPosition.z = 30f;
		localScale.x = 1f;
		localScale.y = 1f;
		localScale.z = 1f;
		base.transform.localPosition = localPosition;
		base.transform.localScale = localScale;
		Vector3 localEulerAngles = new Vector3(250f, 0f, 45f);
		base.transform.transform.localEulerAngles = localEulerAngles;
	}

	private void scalePlan()
	{
		List<Vector3> touchesPos = getTouchesPos();
		float num = Vector3.Distance(mStartPoses[0], mStartPoses[1]);
		float num2 = Vector3.Distance(touchesPos[0], touchesPos[1]);
		float num3 = 600f;
		float num4 = (num2 - num) / num3;
		num4 = mStartScale + num4;
		num4 = Mathf.Max(0.2f, num4);
		base.transform.localScale = new Vector3(num4, num4, num4);
	}

	private void movePlan()
	{
		List<Vector3> touchesPos = getTouchesPos();
		Vector3 vector = (mStartPoses[0] + mStartPoses[1]) / 2f;
		Vector3 vector2 = (touchesPos[0] + touchesPos[1]) / 2f;
		Vector3 localPosition = mRobotStartPoses + (vector2 - vector) * 0.05f;
		base.transform.localPosition = localPosition;
	}

	private int getTouchNum()
	{
		return Input.touches.Length;
	}

	private bool isTouchBegan(int num)
	{
		return Input.touches[num - 1].phase == TouchPhase.Began;
	}

	private List<Vector3> getTouchesPos()
	{
		List<Vector3> list = new List<Vector3>();
		int touchNum = getTouchNum();
		for (int i = 0; i < touchNum; i++)
		{
			Vector3 item = Input.touches[i].position;
			list.Add(item);
		}
		return list;
	}

	private void doubleClick()
	{
		bDoubleClick = false;
	}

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
				mRobotStartPoses = base.transform.localPosition;
				Vector3 localScale = base.transform.localScale;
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

	private bool checkPosIsInRect(Vector3 pos)
	{
		float width = Screen.width;
		float num = width / 1280f;
		if (mAddView != null && mAddView.gameObject.activeSelf)
		{
			return false;
		}
		if (pos.x > 890f * num)
		{
			return false;
		}
		if (pos.y > (float)Screen.height - 120f * num)
		{
			return false;
		}
		if (pos.x < 230f * num && pos.y > (float)Screen.height - 180f * num)
		{
			return false;
		}
		if (isEditMacroOrAction())
		{
			if (pos.y < 160f * num)
			{
				return false;
			}
		}
		else if (pos.y < 100f * num)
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

	private GameObject getTouchServoObject(Vector3 pos)
	{
		Ray ray = GetComponentInParent<Camera>().ScreenPointToRay(pos);
		RaycastHit[] array = Physics.RaycastAll(ray.origin, ray.direction);
		Debug.DrawRay(ray.origin, ray.direction);
		GameObject gameObject = null;
		for (int i = 0; i < array.Length; i++)
		{
			GameObject gameObject2 = array[i].collider.gameObject;
			if (gameObject2.CompareTag("MaterialEmpty") || gameObject2.CompareTag("MaterialColorful"))
			{
				gameObject = gameObject2;
				break;
			}
		}
		if (gameObject != null)
		{
			if (gameObject.name == "out")
			{
				gameObject = gameObject.transform.parent.parent.gameObject;
			}
			else
			{
				gameObject = gameObject.transform.parent.gameObject;
			}
			return gameObject;
		}
		return null;
	}

	public static GameObject FindHideChildGameObject(GameObject parent, string childName)
	{
		if (parent.transform.childCount < 1)
		{
			return null;
		}
		GameObject result = null;
		for (int i = 0; i < parent.transform.childCount; i++)
		{
			GameObject gameObject = parent.transform.GetChild(i).gameObject;
			if (gameObject.name == childName)
			{
				return gameObject;
			}
			result = FindHideChildGameObject(gameObject, childName);
			if (result != null)
			{
				break;
			}
		}
		return result;
	}

	public void updateServoAngle(int line, int index, float angle)
	{
		string servoNameByServoID = ProjectInfo.getServoNameByServoID(line * 16 + index);
		GameObject gameObject = GameObject.Find(servoNameByServoID);
		gameObject.GetComponent<ServoItem>().setServoAngle(angle);
	}

	private bool isEditServo()
	{
		return btnAdd != null;
	}

	public void updateServo()
	{
		if (mPlan == null)
		{
			mPlan = base.transform.Find("ServoNode");
		}
		ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
		List<GameObject> list = new List<GameObject>();
		List<int> list2 = null;
		list2 = ((!isEditServo()) ? curProjectInfo.getAllServoIDs() : curProjectInfo.displayServoIDs);
		List<int> allServoIDs = mServoPool.getAllServoIDs();
		for (int i = 0; i < list2.Count; i++)
		{
			ProjectInfo.ServoInfo servoByServoID = curProjectInfo.getServoByServoID(list2[i]);
			int servoID = servoByServoID.servoID;
			bool flag = allServoIDs.Contains(servoID);
			if (flag)
			{
				string servoNameByServoID = ProjectInfo.getServoNameByServoID(servoID);
				GameObject gameObject = mServoPool.findObjectByName(servoNameByServoID);
				if (gameObject != null)
				{
					list.Add(gameObject);
				}
			}
			else
			{
				GameObject item = mServoPool.AddServo(servoID);
				if (item != null)
				{
					list.Add(item);
				}
			}
		}
		for (int j = 0; j < list2.Count; j++)
		{
			ProjectInfo.ServoInfo servoByServoID2 = curProjectInfo.getServoByServoID(list2[j]);
			GameObject gameObject2 = list[j];
			if (servoByServoID2.ParentInUnity.Length <= 0)
			{
				continue;
			}
			GameObject gameObject3 = GameObject.Find(servoByServoID2.ParentInUnity);
			if (gameObject3 == null)
			{
				Debug.Log("!!!!!!!!!!!Robot3D本地读写信息出错，找不到父级节点");
				continue;
			}
			if (gameObject3.name == "ServoNode")
			{
				gameObject2.transform.SetParent(gameObject3.transform);
				continue;
			}
			GameObject gameObject4 = gameObject3.transform.Find("Axis/ChildNode").gameObject;
			gameObject2.transform.SetParent(gameObject4.transform);
		}
		for (int k = 0; k < list2.Count; k++)
		{
			ProjectInfo.ServoInfo servoByServoID3 = curProjectInfo.getServoByServoID(list2[k]);
			GameObject gameObject5 = list[k];
			ServoItem component = gameObject5.GetComponent<ServoItem>();
			bool onLine = BLEHandler.getCurProjectInfo().isServoOnLine(servoByServoID3.servoID);
			component.setOnLine(onLine);
			int angle = servoByServoID3.angle;
			component.setServoAngle(angle);
			Vector3 localPosition = new Vector3(servoByServoID3.posX, servoByServoID3.posY, servoByServoID3.posZ);
			gameObject5.transform.localPosition = localPosition;
			gameObject5.transform.localScale = new Vector3(mServoScale, mServoScale, mServoScale);
			Vector3 localEulerAngles = new Vector3(servoByServoID3.rotationX, servoByServoID3.rotationY, servoByServoID3.rotationZ);
			gameObject5.transform.localEulerAngles = localEulerAngles;
		}
	}

	public void sendRealTime()
	{
		if (!bRealTime)
		{
			return;
		}
		ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
		ArrayList arrayList = new ArrayList();
		int num = 100;
		if (!bSliderValue)
		{
			num = curProjectInfo.getServoSpeed();
		}
		for (int i = 0; i < BLEHandler.getCurProjectInfo().servos.Count; i++)
		{
			ProjectInfo.ServoInfo servoInfo = BLEHandler.getCurProjectInfo().servos[i];
			ProjectInfo.ServoMove servoMove = new ProjectInfo.ServoMove();
			servoMove.servoID = servoInfo.servoID;
			int num2 = servoInfo.angle;
			if (isEditMacroOrAction())
			{
				num2 = ProjectInfo.getCurrectAngle(servoInfo, servoInfo.angle, servoInfo.angleCorrection);
			}
			servoMove.angle = ProjectInfo.getSendDataAngle(servoInfo.unitType, num2);
			servoMove.useTime = num;
			arrayList.Add(servoMove);
		}
		if (arrayList.Count > 0)
		{
			BLESender.getInstance().ExecuteActionRequest(arrayList);
		}
	}

	public void setAllActionSelected()
	{
		mSelectView.setAllActionSelected();
		mSelectView.updateViewActionSelected();
	}

	public void resetSelectView()
	{
		List<int> allSelectedServoIDs = mSelectView.getAllSelectedServoIDs();
		mSelectView.resetData();
		for (int i = 0; i < allSelectedServoIDs.Count; i++)
		{
			mSelectView.selectItem(allSelectedServoIDs[i], true);
		}
	}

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

	public void setRealTime(bool realtime)
	{
		bRealTime = realtime;
		if (base.gameObject.GetComponent<ServoAction.RunMacroAction>() != null)
		{
			base.gameObject.GetComponent<ServoAction.RunMacroAction>().bRealTime = realtime;
		}
		if (bRealTime)
		{
			bSliderValue = false;
		}
	}

	public void selectServoByOther(int[] ops)
	{
		int num = ops[0];
		int num2 = ops[1];
		int servoID = num * 16 + num2;
		selectServo(servoID, true);
	}

	public void saveData()
	{
		ProjectInfo curProjectInfo = BLEHandler.getCurProjectInfo();
		Debug.Log("此处保存信息到本地");
		curProjectInfo.checkServoInAllActions();
		UserData.getInstance().saveProjectInfo(curProjectInfo);
	}

	private bool isEditMacroOrAction()
	{
		return mEditMacro != null;
	}

	public void updateSelectActionServos(List<int> servoIDs)
	{
		List<GameObject> allServo = mServoPool.getAllServo();
		for (int i = 0; i < allServo.Count; i++)
		{
			ServoItem component = allServo[i].GetComponent<ServoItem>();
			if (servoIDs.Contains(component.getServoID()))
			{
				component.setBeInAction(true);
			}
			else
			{
				component.setBeInAction(false);
			}
		}
	}
}
