/*
 * Bridges UI actions to the servo hardware over BLE: it queries servos, switches their lock state
 * and angle unit, and sends stored actions as one ExecuteActionRequest. The lock methods send
 * requests through BLESender, then register a handler with BLEHandler. That handler waits for one
 * ReceiveType, builds servo moves from the current ProjectInfo and clears itself. When no BLE item
 * is connected, setAllServosLock and initZhuanAn call their completion callback directly instead
 * of waiting. Each method that uses mPi reloads it from BLEHandler first.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using BLE.Manager;
using BLE.Receiver;
using BLE.Sender;
using ServoAction;
using Project;
using UnityEngine.UI;

public class PublicNode : MonoBehaviour
{
	/// <summary>
	/// Completion callback saved by setAllServosLock; it is called with 0 when the lock or unlock
	/// finishes, either from the reply handler or at once when offline.
	/// </summary>
	private Action<int> mSetLockBack;
	/// <summary>
	/// Re-entry guard for setAllServosLock; it is cleared before that method returns.
	/// </summary>
	private bool mBlocking = false;
	private ProjectInfo mPi;
	public Button mBtnBack = null;

	void Start()
	{
		mBtnBack = GameObject.FindGameObjectWithTag("btnBack").GetComponent<Button>();
	}

	/// <summary>
	/// Queries the servo list and pushes the project's angle unit to the device, then unlocks all
	/// servos once a ServosInfo reply arrives; with no connected BLE item the unlock runs at once,
	/// so back is still called.
	/// </summary>
	public void initZhuanAn(Action<int> back)
	{
		BLESender.getInstance().QueryServoListRequest();

		if (BLEHandler.getCurProjectInfo().IsAngleUnitDegree)
		{
			changeAngleUnityType(ProjectInfo.UnitType.UnitTypeDegree);
		}
		else
		{
			changeAngleUnityType(ProjectInfo.UnitType.UnitTypeADC);
		}

		Action<int> connectBack = delegate (int commond) 
		{
			if (commond == (int)ReceiveData.ReceiveType.ServosInfo)
			{
				setAllServosLock(false, back, true);
			}
		};
		if(  BLEScript.getInstance().getConnectedBLEItem() == null) 
		{
			connectBack((int)ReceiveData.ReceiveType.ServosInfo);
		}
		else 
		{
			BLEHandler.getInstance().setReceiveDataBackFunction(connectBack);
		}
	}

	/// <summary>
	/// Locking queries the servos and, on the AllServoInfo reply, moves every online servo to its
	/// stored angle in send units with useTime 0. Unlocking sends SetServoParameterRequest(0xFF, 0,
	/// 0) and waits for SetServoParaAck. The project's lock state is set before the request and
	/// again when the reply arrives.
	/// </summary>
	public void setAllServosLock(bool bLock, Action<int> back, bool setAngle = true)
	{
		if(mBlocking)
		{
			return;
		}
		mBlocking = true;
		mPi = BLEHandler.getCurProjectInfo();

		mSetLockBack = back;
		
		mPi.setAllServosLock(bLock);
	
		if(bLock)
		{
			BLESender.getInstance().QueryServoListRequest();
			BLESender.getInstance().QueryServoRequest(0xFF);
			
			BLEHandler.getInstance().setReceiveDataBackFunction(delegate (int obj) 
																{
				if(obj == (int)ReceiveData.ReceiveType.AllServoInfo)
				{
					ArrayList moves = new ArrayList();
					for(int i = 0;i < mPi.onLineServoIDs.Count;i++)
					{
						ProjectInfo.ServoMove move = new ProjectInfo.ServoMove();
						move.servoID = mPi.onLineServoIDs[i];
						ProjectInfo.ServoInfo servo = mPi.getServoByServoID(move.servoID);
						int angle = servo.angle;
						move.angle = ProjectInfo.getSendDataAngle(servo.unitType, angle);
						move.useTime = 0;
						moves.Add(move);
					}
					// With setAngle false, the lock state is still updated and the callback still
					// fires; only the move command is skipped.
					if(setAngle)
					{
						BLESender.getInstance().ExecuteActionRequest(moves);
					}
					BLEHandler.getInstance().setReceiveDataBackFunction(null);
					mPi.setAllServosLock(bLock);
					if (mSetLockBack != null)
					{
						mSetLockBack(0);
					}
				}
			});
		}
		else
		{
			mPi.setAllServosLock(bLock);
			BLEHandler.getInstance().setReceiveDataBackFunction(delegate (int obj) 
			{
				if(obj == (int)ReceiveData.ReceiveType.SetServoParaAck)
				{
					BLEHandler.getInstance().setReceiveDataBackFunction(null);
					mPi.setAllServosLock(bLock);
					if (mSetLockBack != null)
					{
						mSetLockBack(0);
					}
				}	
			});
			// Offline there is no ack to wait for, so the callback fires here instead.
			if(BLEScript.getInstance().getConnectedBLEItem() == null) 
			{
				if (mSetLockBack != null)
				{
					mSetLockBack(0);
				}
			}
			else
			{
				BLESender.getInstance().SetServoParameterRequest(0xFF, 0, 0);
			}
		}
		
		// A lock with no connection calls back immediately, without waiting for the AllServoInfo
		// reply. mBlocking is cleared on both branches, so the guard only rejects calls made while
		// this method is still running.
		if(bLock && BLEScript.getInstance().getConnectedBLEItem() == null) 
		{
			if (mSetLockBack != null) 
			{
				mSetLockBack (0);
			}
			mBlocking = false;
		}
		else
		{
			mBlocking = false;
		}
	}

	/// <summary>
	/// Works like setAllServosLock, but only for the listed IDs and with no completion callback.
	/// beLock is set up front so the list view shows the new state at once; when locking, it is set
	/// again after the moves are sent.
	/// </summary>
	public void setSameServosLock(List<int> servoIDs, bool bLock)
	{
		mPi = BLEHandler.getCurProjectInfo();
		
		// Every request from here until the flag is cleared is sent in one-by-one mode;
		// sendOneByOneList is called only after the flag is cleared.
		BLEScript.bOneByOne = true;

		BLESender.getInstance().QueryServoListRequest();
		BLESender.getInstance().QueryServoRequest(0xFF);

		for (int i = 0; i < servoIDs.Count; i++) 
		{
			ProjectInfo.ServoInfo servo = mPi.getServoByServoID(servoIDs[i]);
			//refersh servo state list view "lock"
			servo.beLock = bLock ? 1 : 0;
		}

		if (bLock) 
		{
			BLEHandler.getInstance().setReceiveDataBackFunction(delegate (int obj) 
			{
				if (obj == (int)ReceiveData.ReceiveType.AllServoInfo)
				{
					ArrayList moves = new ArrayList ();
					for (int i = 0; i < servoIDs.Count; i++) 
					{
						ProjectInfo.ServoInfo servo = mPi.getServoByServoID(servoIDs[i]);
						ProjectInfo.ServoMove move = new ProjectInfo.ServoMove ();
						move.servoID = servoIDs[i];
						int degree = servo.angle;
						move.angle = ProjectInfo.getSendDataAngle (servo.unitType, degree);
						move.useTime = 0;
						moves.Add (move);
					}
					BLESender.getInstance ().ExecuteActionRequest (moves);
					
					BLEHandler.getInstance().setReceiveDataBackFunction(null);
					for (int i = 0; i < servoIDs.Count; i++) 
					{
						ProjectInfo.ServoInfo servo = mPi.getServoByServoID(servoIDs[i]);
						//refersh servo state list view "lock"
						servo.beLock = bLock ? 1 : 0;
					}
				}
			});
		}
		else
		{
			// Unlocking waits for no reply: any pending handler is cleared and a zero-parameter
			// request is sent for each ID.
			BLEHandler.getInstance().setReceiveDataBackFunction(null);
			for (int i = 0; i < servoIDs.Count; i++) 
			{
				BLESender.getInstance().SetServoParameterRequest(servoIDs[i], 0, 0);
			}
		}

		BLEScript.bOneByOne = false;
		BLEScript.getInstance().sendOneByOneList ();
	}

	/// <summary>
	/// Updates the local project first, then sends SetAngleUnitRequest with ID 0xFF and the enum's
	/// integer value.
	/// </summary>
	public void changeAngleUnityType(ProjectInfo.UnitType type)
	{
		mPi = BLEHandler.getCurProjectInfo();
		mPi.changeAngleUnityType(type);
		BLESender.getInstance().SetAngleUnitRequest(0xFF, (int)type);
	}

	/// <summary>
	/// Reads single digits at positions 1 and 3, e.g. "x2y5" gives 2 * 16 + 5 = 37. A shorter name
	/// or a non-digit there throws.
	/// </summary>
	public int getServoIDFromName(string name)
	{
		int line = int.Parse(name[1].ToString());
		int index = int.Parse(name[3].ToString());
		return line * 16 + index;
	}

	/// <summary>
	/// Sends every move of the action in one request and marks each of its servos as locked.
	/// </summary>
	public void syncActionToDevice(int actionID)
	{	
		ProjectInfo pi = BLEHandler.getCurProjectInfo(); 
		ProjectInfo.ActionInfo action = pi.findActionByActionID(actionID);
		ArrayList moves = new ArrayList();
	
		for(int i = 0;i < action.moves.Count;i++)
		{
			ProjectInfo.ServoMove move = action.moves[i];
			ProjectInfo.ServoInfo servo = pi.getServoByServoID(move.servoID);
			ProjectInfo.ServoMove move1 = new ProjectInfo.ServoMove();
			move1.servoID = move.servoID;
			servo.beLock = 1;
			
			// The stored angle is first adjusted by the servo's angleCorrection, then converted to
			// the unit the device expects.
			int degree = ProjectInfo.getCurrectAngle(servo, move.angle, servo.angleCorrection);
			move1.angle = ProjectInfo.getSendDataAngle(servo.unitType, degree);
			move1.useTime = move.useTime;
			moves.Add(move1);
		}
		if(moves.Count > 0)
		{
			BLESender.getInstance().ExecuteActionRequest(moves);
		}
		
		// Flags any RunMacroAction on this object as running in real time after the send.
		if(this.gameObject.GetComponent<RunMacroAction>() != null)
		{
			this.gameObject.GetComponent<RunMacroAction>().bRealTime = true;
		}
	}
}
