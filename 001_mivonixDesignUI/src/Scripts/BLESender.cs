/*
 * Builds command frames for a board reached over BLE and passes them to BLEScript.sendData. Each
 * request method packs its arguments into a payload in a fixed field layout, then sendProtocolData
 * wraps it with getProtocolData and sends it. A frame has a fixed 4-byte header, a 2-byte command
 * ID, a 2-byte payload length, the payload and a 1-byte additive checksum, so it is always 9 bytes
 * longer than its payload. Integer and string fields are written with setDataFromInt and
 * setDataFromString, which come from BLEPublic.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BLE.Manager;
using UnityEngine;
using Project;
using static Project.ProjectInfo;

namespace BLE.Sender
{
    /// <summary>
    /// One shared instance is created on first use; the BLEScript it sends through is captured only
    /// then.
    /// </summary>
    public class BLESender : BLEPublic
	{
		private static BLESender _instance = null;

		/// <summary>
		/// Set once in the constructor, so BLEScript's Awake must have run before the first
		/// getInstance, or this stays null.
		/// </summary>
		private BLEScript ble;

		/// <summary>
		/// Holds the last result passed to settingBackWhetherSuccess, whatever command it belonged
		/// to.
		/// </summary>
		public int mSettingResult;

		private BLESender()
		{
			ble = BLEScript.getInstance ();
		}

		public static BLESender getInstance()
		{
			if (_instance == null) 
			{
				_instance = new BLESender ();
			}
			return _instance;
		}

        public void settingBackWhetherSuccess(int commandID,int res)
		{
			Debug.Log ("BLE 返回结果：" + commandID + "-->" + res);
			mSettingResult = res;
		}

		public void readBLEDataEnd(int commandID)
		{
		}

		/// <summary>
		/// A null payload gives a 9-byte frame with length bytes 0,0. A 1-byte payload gives len
		/// 10: length bytes at 6 and 7 are 1,0, the payload is at index 8 and the checksum at index
		/// 9.
		/// </summary>
		private byte[] getProtocolData(int commandID, byte[] bd)
		{
			int len = 9;

			if (null != bd)
			{
				len += bd.Length;
			}

			byte[] senddata = new byte[len];

			senddata[0] = 0x13;
			senddata[1] = 0x4C;
			senddata[2] = 0x05;
			senddata[3] = 0x1D;

			// Low byte first: 10010 is written as 26 (10010 % 256) then 39 (10010 / 256).
			senddata[4] = (byte)(commandID % 256);
			senddata[5] = (byte)(commandID / 256);

			if (bd == null)
			{
				senddata[6] = 0;
				senddata[7] = 0;
			}
			else
			{
				senddata[6] = (byte)(bd.Length % 256);
				senddata[7] = (byte)(bd.Length / 256);
			}

			if (null != bd)
			{
				for (int i = 0; i < bd.Length; i++)
				{
					senddata[8 + i] = bd[i];
				}
			}

			int sum = 0;

			// Sums every byte except the last slot, which the checksum then fills.
			for(int i=0;i<(len-1);i++)
			{
				sum += senddata[i];
			}

			// Only the low 8 bits of the sum are kept, e.g. a sum of 0x1A3 gives a checksum of
			// 0xA3.
			senddata[len - 1] = (byte)(sum & 0xFF);

			return senddata;
		}

		private void sendProtocolData(int commandID, byte[] bd)
		{
			byte[] senddata = getProtocolData (commandID, bd);
			ble.sendData (senddata);
		}

		public void TransmissionModeSettingRequest(int mode)
		{
			byte[] bd = new byte[1];
			bd [0] = (byte)mode;
			Debug.Log ("==>戶端請求設定傳輸模式 10010");
			sendProtocolData (10010, bd);
		}

        public void ClearAllDataRequest()
        {
            Debug.Log("==>客戶端請求刪除控制板所有資料 10020");
            sendProtocolData(10020, null);
        }

        public void QueryMemorySizeRequest()
		{
			Debug.Log ("==>客戶端請求查詢控制板可用記憶體容量 10030");
			sendProtocolData (10030, null);
		}

		public void QueryRemainPowerRequest()
		{
			Debug.Log ("==>客戶端請求查詢控制板剩餘電电量 10040");
			sendProtocolData (10040, null);
		}

		/// <summary>
		/// The payload is sendNum - 9 zero bytes, so the whole frame is exactly sendNum bytes; for
		/// example, 20 gives an 11-byte payload.
		/// </summary>
		public void SendDummyDataRequest(int sendNum)
		{
			byte[] bd = new byte[sendNum - 9];
			for(int i=0; i< bd.Length; i++)
			{
				bd [i] = 0;
			}
			Debug.Log ("==>客戶端請求傳送贅餘(測試)資料 10050");
			sendProtocolData (10050, bd);
		}

        public void QueryServoListRequest()
		{
			Debug.Log ("==>客戶端請求查詢舵機清單 20010");
			sendProtocolData (20010, null);
		}

		public void QueryServoRequest(int servoID)
		{
			byte[] bd = new byte[1];
			bd [0] = (byte)servoID;
			Debug.Log ("==>客戶端請求查詢舵機內容 20020");
			sendProtocolData (20020, bd);
		}

		public void SetServoParameterRequest(int servoID, int isStart, int isHold)
		{
			byte[] bd = new byte[3];
			bd [0] = (byte)servoID;
			bd [1] = (byte)isStart;
			bd [2] = (byte)isHold;
			Debug.Log ("==>客戶端請求設定舵機參數 20030 -> " + isHold);
			sendProtocolData (20030, bd);
		}

		public void SetAngleUnitRequest(int servoID,int unitType)
		{
			byte[] bd = new byte[2];
			bd [0] = (byte)servoID;
			bd [1] = (byte)unitType;
			Debug.Log ("==>客戶端請求設定舵機角度單位 20040");
			sendProtocolData (20040, bd);
		}

		public void ExecuteActionRequest(ArrayList sms)
		{
			// One count byte plus 5 bytes per move: a 1-byte servo ID, a 2-byte angle and a 2-byte
			// time. Two moves give an 11-byte payload.
			int len = 1 + sms.Count * 5;
			byte[] bd = new byte[len];
			bd [0] = (byte)sms.Count;
			int j = 1;
			for(int i=0; i< sms.Count; i++)
			{
				ServoMove sm = (ServoMove)sms [i];
				bd [j] = (byte)sm.servoID;
				j++;
				setDataFromInt(sm.angle, 2, bd, j);
				j += 2;
				// Time is sent in units of ten, using integer division: 505 is sent as 50.
				setDataFromInt(sm.useTime/10, 2, bd, j);
				j += 2;
			}
			Debug.Log ("==>客戶端請求舵機移動到指定角度 20050");
			sendProtocolData (20050, bd);
		}

		public void QueryActionListRequest()
		{
			Debug.Log ("==>客戶端請求查詢動作清單 30010");
			sendProtocolData (30010, null);
		}

		public void QueryActionRequest(int actionID)
		{
			byte[] bd = new byte[4];
			setDataFromInt (actionID, 4, bd, 0);
			Debug.Log ("==>客戶端請求查詢動作內容 30020");
			sendProtocolData (30020, bd);
		}

		public void AddActionRequest(int actionID, string name, ArrayList sms)
		{
			// 38 header bytes (4-byte ID, 32-byte name field, 2-byte move count) plus 5 bytes per
			// move, laid out as in ExecuteActionRequest.
			int len = 38 + sms.Count * 5;
			byte[] bd = new byte[len];
			int index = 0;

			setDataFromInt (actionID, 4, bd, index);
			index += 4;
			setDataFromString (name, 32, bd, index);
			index += 32;
			setDataFromInt (sms.Count, 2, bd, index);
			index += 2;
			for(int i=0; i< sms.Count; i++)
			{
				ServoMove sm = (ServoMove)sms [i];
				bd [index] = (byte)sm.servoID;
				index++;
				setDataFromInt(sm.angle, 2, bd, index);
				index += 2;
				setDataFromInt(sm.useTime/10, 2, bd, index);
				index += 2;
			}
			Debug.Log ("==>客戶端請求新增動作 30030");
			sendProtocolData (30030, bd);
		}

		public void DeleteActionRequest(int actionID)
		{
			byte[] bd = new byte[4];
			setDataFromInt (actionID, 4, bd, 0);
			Debug.Log ("==>客戶端請求刪除指定動作 30040");
			sendProtocolData (30040, bd);
		}

		public void QueryMacroListRequest()
		{
			Debug.Log ("==>客戶端請求查詢巨集清單 30050");
			sendProtocolData (30050, null);
		}

		public void QueryMacroRequest(int macroID)
		{
			byte[] bd = new byte[4];
			setDataFromInt (macroID, 4, bd, 0);
			Debug.Log ("==>客戶端請求查詢巨集內容 30060");
			sendProtocolData (30060, bd);
		}

        public void AddMacroRequest(int macroID, string name, List<ProjectInfo.MacroItem> mis)
		{
			// The same 38-byte header, then 12 bytes per item: 4-byte code ID, 1-byte type, 1-byte
			// scale, 2-byte count and 4-byte total time.
			int len = 38 + mis.Count * 12;
			byte[] bd = new byte[len];
			int index = 0;

			setDataFromInt (macroID, 4, bd, index);
			index += 4;
			setDataFromString (name, 32, bd, index);
			index += 32;
			setDataFromInt (mis.Count, 2, bd, index);
			index += 2;
			for(int i=0; i< mis.Count; i++)
			{
                ProjectInfo.MacroItem mi = mis [i];
				setDataFromInt(mi.codeID, 4, bd, index);
				index += 4;
				setDataFromInt(mi.type, 1, bd, index);
				index++;
				setDataFromInt(mi.scale, 1, bd, index);
				index++;
				setDataFromInt(mi.count, 2, bd, index);
				index += 2;
				setDataFromInt(mi.allTime, 4, bd, index);
				index += 4;
			}
			Debug.Log ("==>客戶端請求新增巨集 30070");
			sendProtocolData (30070, bd);
		}

		public void DeleteMacroRequest(int macroID)
		{
			byte[] bd = new byte[4];
			setDataFromInt (macroID, 4, bd, 0);
			Debug.Log ("==>客戶端請求刪除指定巨集 30080");
			sendProtocolData (30080, bd);
		}

		public void ExecuteMacroRequest(int macroID)
		{
			byte[] bd = new byte[4];
			setDataFromInt (macroID, 4, bd, 0);
			Debug.Log ("==>客戶端請求執行指定巨集 30090");
			sendProtocolData (30090, bd);
		}

		public void QueryServoParameterRequest()
		{
			Debug.Log ("==>客戶端請求查詢舵機參數 30100");
			sendProtocolData (30100, null);
		}

        public void AddServoParameterRequest(List<ServoInfo> sis)
		{
			// A 2-byte count, then 35 bytes per servo: 1-byte ID, 2-byte angle correction and a
			// 32-byte name field.
			int len = 2 + sis.Count * 35;
			byte[] bd = new byte[len];
			int index = 0;

			setDataFromInt (sis.Count, 2, bd, index);
			index += 2;
			for(int i=0; i< sis.Count; i++)
			{
                ServoInfo si = sis [i];
				setDataFromInt(si.servoID, 1, bd, index);
				index++;
				setDataFromInt(si.angleCorrection, 2, bd, index);
				index += 2;
				setDataFromString(si.name, 32, bd, index);
				index += 32;
			}
			Debug.Log ("==>客戶端請求新增舵機參數 30110");
			sendProtocolData (30110, bd);
		}

		public void WriteProjectIDRequest(int projectID)
		{
			byte[] bd = new byte[4];
			setDataFromInt (projectID, 4, bd, 0);
			Debug.Log ("==>客戶端請求寫入專案識別碼 30120");
			sendProtocolData (30120, bd);
		}

		public void QueryProjectIDRequest()
		{
			Debug.Log ("==>客戶端請求查詢專案識別碼 30130");
			sendProtocolData (30130, null);
		}

		public void QueryJoystickTableListRequest()
		{
			Debug.Log ("==>客戶端請求查詢搖桿定義表清單 40010");
			sendProtocolData (40010, null);
		}

		public void QueryJoystickTableRequest(int joystickID)
		{
			byte[] bd = new byte[4];
			setDataFromInt (joystickID, 4, bd, 0);
			Debug.Log ("==>客戶端請求查詢搖桿定義表內容 40020");
			sendProtocolData (40020, bd);
		}

		public void AddJoystickTableRequest(int joystickID, string name, ArrayList jbs)
		{
			// The same 38-byte header, then 49 bytes per button: 4-byte button ID, 32-byte name,
			// three 4-byte IDs for press down, long press and press up, and a 1-byte
			// Uninterruptible flag.
			int len = 38 + jbs.Count * 49;
			byte[] bd = new byte[len];
			int index = 0;

			setDataFromInt (joystickID, 4, bd, index);
			index += 4;
			setDataFromString (name, 32, bd, index);
			index += 32;
			setDataFromInt (jbs.Count, 2, bd, index);
			index += 2;
			for(int i=0; i< jbs.Count; i++)
			{
				JoystickButton jb = (JoystickButton)jbs [i];
				setDataFromInt(jb.buttonID, 4, bd, index);
				index += 4;
				setDataFromString(jb.name, 32, bd, index);
				index += 32;
				setDataFromInt(jb.pressDownID, 4, bd, index);
				index += 4;
				setDataFromInt(jb.pressLongID, 4, bd, index);
				index += 4;
				setDataFromInt(jb.pressUpID, 4, bd, index);
				index += 4;
				setDataFromInt(jb.Uninterruptible, 1, bd, index);
				index++;
			}
			Debug.Log ("==>客戶端新增搖桿定義表 40030");
			sendProtocolData (40030, bd);
		}

		public void DeleteJoystickTableRequest(int joystickID)
		{
			byte[] bd = new byte[4];
			setDataFromInt (joystickID, 4, bd, 0);
			Debug.Log ("==>客戶端請求刪除指定搖桿定義表 40040");
			sendProtocolData (40040, bd);
		}

		public void SetActiveJoystickTableRequest(int joystickID)
		{
			byte[] bd = new byte[4];
			setDataFromInt (joystickID, 4, bd, 0);
			Debug.Log ("==>客戶端請求設定作用搖桿定義表 40050");
			sendProtocolData (40050, bd);
		}

		public void QueryActiveJoystickTableRequest()
		{
			Debug.Log ("==>客戶端請求查詢作用搖桿定義表 40060");
			sendProtocolData (40060, null);
		}

    }
}
