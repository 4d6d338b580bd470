/*
 * Rebuilds framed packets that arrive as BLE chunks and applies each complete frame with a valid
 * checksum to the shared current ProjectInfo. receiveData buffers chunks in mGetData until the
 * frame reaches the length its header declares. handleData then dispatches on the command type and
 * parses the content into servos, actions, macros, joysticks or status fields. A frame is a
 * four-byte signature, a 2-byte command type, a 2-byte content length, the content and a 1-byte
 * checksum, with multi-byte fields little-endian. Separately, sendResultBackFun runs a binary
 * search for the largest write length the link accepts, and connectBackToHandle restarts that
 * search on every connect.
 */
using UnityEngine;
using System;
using BLE.Sender;
using BLE.Manager;
using Project;

namespace BLE.Receiver {
	public class BLEHandler : BLEPublic {

        /// <summary>
        /// Sender that handleData notifies of ack results and of each finished command.
        /// </summary>
        private BLESender bs;
        /// <summary>
        /// Upper bound of the send-length search, and the length set on each new connection.
        /// </summary>
        private static int SendMaxLen = 20;
        public static bool bReplace = true;

        /// <summary>
        /// Frame being assembled across chunks; null while no frame is in progress.
        /// </summary>
        private CommandInfo mGetData;
        private System.Action<float> electricQuantityBack;
        private System.Action<string, string, bool> connectBackFunction;
        private System.Action<int> receiveDataBack;
        public System.Action<byte[]> testReceiveDataBack;
        /// <summary>
        /// Upper and lower bounds of the send-length binary search; a connect resets them to 20 and
        /// 0.
        /// </summary>
        private int sendNumUp = BLEHandler.SendMaxLen, sendNumDown = 0;
        private bool bGetMaxSendNum = false;
        /// <summary>
        /// Static, so every caller shares the project that incoming frames update.
        /// </summary>
        private static ProjectInfo curProjectInfo = null;

        /// <summary>
        /// When false, lock bytes in servo frames are skipped and existing beLock values are left
        /// as they are.
        /// </summary>
        public bool bWillSetLock = false;
		private static BLEHandler _instance;
		/// <summary>
		/// Private constructor; getInstance creates the single instance on first use, and the
		/// constructor also fetches the BLESender instance.
		/// </summary>
		private BLEHandler() {
            _instance = this;
            bs = BLESender.getInstance();
		}
		public static BLEHandler getInstance() {
			if (_instance == null) {
				Debug.Log ("BLEHandler::getInstance() _instance == null");
				_instance = new BLEHandler ();
				Debug.Log ("BLEHandler::getInstance() _instance == " + _instance.ToString());
			}
			return _instance;
		}
        /// <summary>
        /// Setting a project while no device is connected empties its online servo list; a null
        /// project is only stored.
        /// </summary>
        public static void setCurProjectInfo(ProjectInfo pi) {
            curProjectInfo = pi;
            if (BLEScript.getInstance().getConnectedBLEItem() == null) {
                Debug.Log("setCurProjectInfo 蓝牙没有链接，清空所有在线舵机");
                if (curProjectInfo != null) {
                    curProjectInfo.onLineServoIDs.Clear();
                }
            }
        }
        public static ProjectInfo getCurProjectInfo() {
            return curProjectInfo;
        }
        /// <summary>
        /// Drops any partly received frame, so the next chunk must start with a header.
        /// </summary>
        public void setNewConnect() {
            mGetData = null;
        }
        public void setElectricQuantityBackFun(System.Action<float> func) {
            electricQuantityBack = func;
        }
        public void setConnectBackFunction(System.Action<string, string, bool> func) {
            connectBackFunction = func;
        }
        public void setReceiveDataBackFunction(System.Action<int> func) {
            receiveDataBack = func;
        }
        /// <summary>
        /// On disconnect, the project's online servos are cleared before the callback runs. On
        /// connect, the send-length search is reset. The callback then reports the uuid, name and
        /// state of BLEScript's connected item instead of the passed arguments, and is skipped if
        /// no item is connected.
        /// </summary>
        public void connectBackToHandle(string uuid, string name, bool bConnected) {
            if (!bConnected) {
                if (curProjectInfo != null) {
                    curProjectInfo.onLineServoIDs.Clear();
                }
                if (connectBackFunction != null) {
                    connectBackFunction(uuid, name, bConnected);
                }
            } else {
                bGetMaxSendNum = false;
                sendNumUp = BLEHandler.SendMaxLen;
                sendNumDown = 0;
                BLEScript.getInstance().SetSendDataLength(BLEHandler.SendMaxLen);
                if (connectBackFunction != null) {
                    BLEScript.BLEItem bleItem = BLEScript.getInstance().getConnectedBLEItem();
                    if (bleItem != null) {
                        connectBackFunction(bleItem.uuid, bleItem.name, (bleItem.bleState == BLEScript.BLEState.BLEStateConnected));
                    }
                }
            }
        }
        /// <summary>
        /// Steps the binary search for the largest accepted write length; res 1 means the last
        /// dummy write succeeded. Success at the upper bound, or when both bounds are equal, ends
        /// the search and reports the connection. Otherwise success raises the lower bound, failure
        /// lowers the upper bound, and the next dummy request is sent.
        /// </summary>
        public void sendResultBackFun(int res) { 
            if (res == 1) {
                if (sendNumUp == sendNumDown || sendNumUp == BLEHandler.SendMaxLen) {
                    bGetMaxSendNum = true;
                    BLEScript.getInstance().SetSendDataLengthEnd(sendNumUp);
                    if (connectBackFunction != null) {
                        BLEScript.BLEItem bleItem = BLEScript.getInstance().getConnectedBLEItem();
                        if (bleItem != null) {
                            connectBackFunction(bleItem.uuid, bleItem.name, (bleItem.bleState == BLEScript.BLEState.BLEStateConnected));
                        }
                    }
                } else if (sendNumUp == sendNumDown+1) {
                    sendNumDown = sendNumUp;
                    BLEScript.getInstance().SetSendDataLength(sendNumDown);
                    BLESender.getInstance().SendDummyDataRequest(sendNumDown);
                } else {
                    // Example from up 20, down 0: a failure gives up 10 and probes 10. A success
                    // then sets down to 5 and probes 5. Further successes probe 7, 8 and 9, then
                    // 10 through the up == down+1 step. A final success at 10, with up == down,
                    // ends the search.
                    sendNumDown = (sendNumDown + sendNumUp) / 2;
                    BLEScript.getInstance().SetSendDataLength(sendNumDown);
                    BLESender.getInstance().SendDummyDataRequest(sendNumDown);
                }
            } else {
                // If both bounds are equal, the failed length is dropped and both fall below it:
                // 10 and 10 become 9 and 9.
                if (sendNumDown == sendNumUp) {
                    sendNumUp = (sendNumDown + sendNumUp-1) / 2;
                    sendNumDown = sendNumUp;
                } else {
                    // Otherwise the upper bound halves toward the lower one: 0 and 20 give 10.
                    sendNumUp = (sendNumDown + sendNumUp) / 2;
                }
                BLEScript.getInstance().SetSendDataLength(sendNumUp);
                BLESender.getInstance().SendDummyDataRequest(sendNumUp);
            }   
        }

        /// <summary>
        /// Partial frame: the source device uuid, the bytes received so far, and a buffer sized to
        /// the full frame from its header.
        /// </summary>
        private class CommandInfo{
            public string uuid;
            public int getLen;
            public byte[] data;
        }
        /// <summary>
        /// A header chunk must be at least 9 bytes long and start with the fixed four-byte
        /// signature.
        /// </summary>
        private bool isHead(byte[] data) {
            if (data.Length < 9) {
                return false;
            }
            if (data [0] == 0x13
                    && data [1] == 0x4c
                    && data [2] == 0x05
                    && data [3] == 0x1d) {
                return true;
            }

            return false;
        }
        /// <summary>
        /// The last byte must equal the sum of all earlier bytes modulo 256; bytes 0xF0 and 0x20
        /// sum to 272, so the checksum byte must be 16.
        /// </summary>
        private bool Checksum(byte[] data) {
            int sum = 0;
            for (int i = 0; i < data.Length-1; i++) {
                sum += BLEPublic.getIntFromByte (data [i]);
            }
            sum %= 256;
            if (sum == BLEPublic.getIntFromByte(data[data.Length-1])) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Bytes 6 and 7, little-endian, give the length of the content that follows the 8-byte
        /// header.
        /// </summary>
        private int getContentLen(byte[] data) {
            return this.getIntFromData (data, 6, 2);
        }
        /// <summary>
        /// Bytes 4 and 5, little-endian.
        /// </summary>
        private int getCommandType(byte[] data) {
            return this.getIntFromData (data, 4, 2);
        }
        /// <summary>
        /// Guards each content read: true only when the range [index, index+len) lies inside data.
        /// </summary>
        private bool hasBytes(byte[] data, int index, int len) {
            return index >= 0 && len >= 0 && index + len <= data.Length;
        }
        /// <summary>
        /// Chunks are appended in arrival order, and a frame completes when exactly contentLen + 9
        /// bytes have arrived. For example, contentLen 3 gives a 12-byte buffer: a 9-byte header
        /// chunk followed by a 3-byte chunk completes it and triggers the checksum.
        /// testReceiveDataBack sees every raw chunk before any check runs.
        /// </summary>
        public void receiveData(string uuid, byte[] data) {
			bool bIsHead = isHead (data);
            if (testReceiveDataBack != null) {
                testReceiveDataBack(data);
            }
            // A new header while a frame is pending discards the pending frame, so the newest
            // header always wins.
            if (bIsHead && mGetData != null) {
                Debug.Log("数据错误：上个数据还没有接收完全！！！");
				mGetData = null;
			}
			if (bIsHead && mGetData == null) {
				int contentLen = getContentLen (data);
                // A header chunk longer than its whole declared frame is rejected without starting
                // a frame.
                if (data.Length > contentLen + 9) {
                    Debug.Log ("数据超出范围，出错了，不做任何处理！!");
                    return;
                }
                mGetData = new CommandInfo();
                mGetData.uuid = uuid;
				mGetData.data = new byte[contentLen + 9];
				for (int i = 0; i < data.Length; i++) {
					mGetData.data [i] = data [i];
				}
				mGetData.getLen = data.Length;
			} else {
                // A chunk with no header and no pending frame is dropped.
                if (mGetData == null) {
                    Debug.Log("数据错误：没有包头的数据！！！");
                    return;
                }
                // Overflow, or a chunk from another device, discards the whole pending frame.
                if (mGetData.getLen + data.Length > mGetData.data.Length) {
					Debug.Log ("数据超出范围，出错了，不做任何处理！!");
					mGetData = null;
					return;
				}
                if (mGetData.uuid != uuid) {
                    Debug.Log("数据错误：不是同一个设备发送的数据：记录：" + mGetData.uuid + ", 当前接收:" + uuid);
                    mGetData = null;
                    return;
                }
                if (mGetData.uuid == uuid) {//不是同一个设备发送的数据不处理
                    for (int i = 0; i < data.Length; i++) {
                        mGetData.data[mGetData.getLen] = data[i];
                        mGetData.getLen++;
                    }
                }
			}
            if (mGetData.getLen > mGetData.data.Length) {
                Debug.Log("数据错误：数据接收长度超出范围！！！");
                mGetData = null;
            } else if (mGetData.getLen == mGetData.data.Length) {
				if (Checksum (mGetData.data)) {
					handleData (uuid, mGetData.data);
				} else {
					Debug.Log ("数据错误：校验错误！！！");
				}
                mGetData = null;
			}

		}

		/// <summary>
		/// Dispatches a complete frame on its command type; the content starts at byte 8. The
		/// battery reply is applied before the project check. For any frame, a missing project
		/// returns early, so none of the notifications at the end run.
		/// </summary>
		private void handleData(string uuid, byte[] data) {
			int commandType = this.getCommandType (data);
            ProjectInfo projectInfo = curProjectInfo;
            if (commandType == 10041 && hasBytes(data, 8, 2)) {
                // 获取电量
                int yadc = getIntFromData(data, 8, 2);
                Debug.Log("电量：" + yadc);
                if (BLEScript.getInstance().getConnectedBLEItem() != null) {
                    BLEScript.getInstance().getConnectedBLEItem().ElectricQuantity = yadc;
                    if (electricQuantityBack != null) {
                        electricQuantityBack(yadc);
                    }
                }
            }
            if (curProjectInfo == null) {
                Debug.Log("收到数据，但没有指定接收专案");
                return;
            }
            Debug.Log("handleData 收到数据[" + data.Length +  "]:  command:" + commandType +", "+ BLEScript.byteToHexStr(data) );
            switch (commandType) {
            case 10011:
                Debug.Log("<==伺服端回傳傳輸模式設定結果");
				// Every assembled frame has at least 9 bytes, so index 8 always exists; with empty
				// content it is the checksum byte.
				projectInfo.transmissionMode = getIntFromByte(data [8]);
                break;
            case 10021:
                Debug.Log("<==伺服端回傳刪除控制板所有資料結果");
                break;
            case 10031:
                Debug.Log("<==伺服端回傳查詢控制板可用記憶體容量結果");
                if (!hasBytes(data, 8, 8)) {
                    break;
                }
                projectInfo.canUseMemerySize = getIntFromData(data,8, 4);
                projectInfo.allMemerySize = getIntFromData(data, 12, 4);
                break;
            case (int)ReceiveData.ReceiveType.ServosInfo:
                Debug.Log("<==伺服端回傳查詢舵機清單");
                // Rebuilds the online list from a count byte followed by one servo ID per byte,
                // stopping early if the frame is shorter than the count claims.
                int servoIDCount = getIntFromByte(data[8]);
                projectInfo.onLineServoIDs.Clear();
                for (int i = 0; i < servoIDCount && hasBytes(data, 9 + i, 1); i++) {
                    projectInfo.onLineServoIDs.Add(getIntFromByte(data [9 + i]));
                }
                break;
            case (int)ReceiveData.ReceiveType.AllServoInfo:
                Debug.Log("<==伺服端回傳查詢舵機內容");
				int onlineServerCount = getIntFromByte(data[8]);
                // More than 36 servos discards the reply and leaves the existing servos unchanged.
                if (onlineServerCount > 36) {
					Debug.Log("舵机数量超出范围，请检蓝牙设备...");
				} else {
					int di = 9;
                    Debug.Log("记录的角度单位：" + (projectInfo.IsAngleUnitDegree ? "Degree" : "ADC"));
					for (int i = 0; i < onlineServerCount; i++) {
						// Each servo record is 11 bytes: ID, angle (2), electric (2), temperature
						// (2), type (2), usable flag and lock flag.
						if (!hasBytes(data, di, 11)) {
							break;
						}
						int servoID = BLEPublic.getIntFromByte(data[di]);
						di++;
						int line = servoID / 16;
						int index = servoID % 16;
						// An out-of-range line or index stops parsing all remaining records, not
						// just this one.
						if (line < 1 || line > projectInfo.lineMax) {
							Debug.Log("舵机所在串列为："+line+"; 超出范围...");
							i = onlineServerCount;
							break;
						}
						if (index < 1 || index > projectInfo.indexMax) {
							Debug.Log("舵机在串列中位置："+index+"; 超出范围...");
							i = onlineServerCount;
							break;
						}
                        // When createNewServo returns null, a ServoInfo is built here, given the
                        // project's default position and added.
                        ProjectInfo.ServoInfo newServo = projectInfo.createNewServo(servoID);
                        if (newServo == null) {
                            newServo = new ProjectInfo.ServoInfo();
                            newServo.servoID = servoID;
                            projectInfo.setServoDefaultPos(newServo); // 默认位置赋值
                            projectInfo.addNewServo(newServo);
                        }
                        newServo.angle = getShortFromData(data, di);
                        di += 2;
                        Debug.Log("舵机角度为："+newServo.angle);

                        // A raw value below 200 is taken as degrees, and anything else as ADC
                        // counts. When the servo's unit disagrees, the project unit is switched
                        // first, and the raw value is saved and restored around the switch so the
                        // switch cannot alter it.
                        if (newServo.angle < 200)
                        {
                            if (newServo.unitType == ProjectInfo.UnitType.UnitTypeADC)
                            {
                                // 写入原始 value 值 到 newServo.angle
                                int val = newServo.angle;
                                projectInfo.changeAngleUnityType(ProjectInfo.UnitType.UnitTypeDegree);
                                newServo.angle = val;
                            }
                        } else
                        {
                            if (newServo.unitType == ProjectInfo.UnitType.UnitTypeDegree) // 如果该舵机的定义类型是Degree 
                            {
                                // 写入原始 value 值 到 newServo.angle
                                int val = newServo.angle;
                                projectInfo.changeAngleUnityType(ProjectInfo.UnitType.UnitTypeADC);
                                newServo.angle = val;
                            }
                            // ADC readings are offset by 2048, so a raw 2148 is stored as 100.
                            newServo.angle = newServo.angle - 2048;
                        }

                        // Only logs a mismatch between the servo's unit and the project's; nothing
                        // is corrected.
                        if (newServo.unitType == ProjectInfo.UnitType.UnitTypeADC && projectInfo.IsAngleUnitDegree ||
                            newServo.unitType == ProjectInfo.UnitType.UnitTypeDegree && !projectInfo.IsAngleUnitDegree) {
                            Debug.Log("设置角度单位出错！!设置的和获取的不一致！!");
                        }
                        newServo.electric = getShortFromData(data, di);
                        di += 2;
                        newServo.temperature = getShortFromData(data, di);
                        di += 2;
                        newServo.servoType = getShortFromData(data, di);
                        di += 2;
                        newServo.canUse = getIntFromByte(data [di]);
                        di++;
                        // The lock byte is always consumed so the offset stays aligned, but it is
                        // stored only when bWillSetLock is set.
                        if (bWillSetLock) {
                            newServo.beLock = getIntFromByte(data [di]);
                        }
                        di++;
                        // Only unnamed servos get the default line-index name; existing names are
                        // kept.
                        if (newServo.name.Length == 0) {
                            newServo.name = "#" + line.ToString () + "-" + index.ToString ();
                        }
					}
				}
                break;
            case (int)ReceiveData.ReceiveType.SetServoParaAck:
                Debug.Log("<==伺服端回傳設定舵機參數結果");
				if (!hasBytes(data, 8, 3)) {
					break;
				}
				int servoid = getIntFromByte(data[8]);
				int resuseCan = getIntFromByte(data[9]);
				int resuseLock = getIntFromByte(data[10]);
				for (int i = 0; i < projectInfo.servos.Count; i++) {
					ProjectInfo.ServoInfo si = projectInfo.servos [i];
					// Servo ID 255 applies the reply to every servo in the project.
					if (servoid == 255 || servoid == si.servoID) {
						si.canUse = resuseCan;
						if (bWillSetLock) {
							si.beLock = resuseLock;
						}
					}
				}
                break;
            case 20041:
                Debug.Log("<==伺服端回傳設定舵機角度單位結果");
				if (!hasBytes(data, 8, 2)) {
					break;
				}
				// Same rule for ID 255; the unit byte is cast directly to UnitType.
				int servoid2 = getIntFromByte(data[8]);
				int unitType = getIntFromByte(data[9]);
				for (int i = 0; i < projectInfo.servos.Count; i++) {
					ProjectInfo.ServoInfo si = projectInfo.servos [i];
					if (servoid2 == 255 || servoid2 == si.servoID) {
						si.unitType = (ProjectInfo.UnitType)unitType;
					}
				}
                break;
            case 30011:
                Debug.Log("<==伺服端回傳查詢動作清單");
                if (!hasBytes(data, 8, 2)) {
                    break;
                }
                // Action list: a 2-byte count, then 36-byte records made of a 4-byte ID and a
                // 32-byte UTF-16 name.
                int actionCount = getIntFromData(data,8, 2);
                int bi = 10;
				for (int i = 0; i < actionCount && hasBytes(data, bi, 36); i++) {
					int id = getIntFromData (data, bi, 4);
					bi += 4;
					// Only unknown IDs are added; a known action keeps its name and moves, but the
					// offset still skips the name.
					ProjectInfo.ActionInfo ai = projectInfo.findActionByActionID (id);
					if (ai == null) {
						ai = new ProjectInfo.ActionInfo ();
						ai.actionID = id;
						ai.moves = new System.Collections.Generic.List<ProjectInfo.ServoMove> ();
						ai.name = getStringFromData (data, bi, 32);
                        ai.name = BLEPublic.cleanStringLastData(ai.name);
						projectInfo.actionsList.Add (ai);
					}
                    bi += 32;
				}
				break;
            case 30021:
                Debug.Log("<==伺服端回傳查詢動作內容");
                if (!hasBytes(data, 8, 4)) {
                    break;
                }
                int actionID = getIntFromData(data, 8, 4);
                // ID 0 marks a failed query.
                if (actionID == 0) {
                    Debug.Log("伺服端回傳查詢動作內容 失败！！！");
                    break;
                }
                // The 32-byte name and the 2-byte move count must be present. Each move after them
                // is 5 bytes: servo ID, signed angle and a 2-byte time multiplied by 10, so a
                // stored 50 becomes 500.
                if (!hasBytes(data, 12, 34)) {
                    break;
                }
                int ci = 12;
                string actionName = getStringFromData(data, ci, 32);
                actionName = BLEPublic.cleanStringLastData(actionName);
                ci += 32;
                int servoCount = getIntFromData(data, ci, 2);
                ci += 2;
                bool bhaveAction = false;
				for (int ii = 0; ii < projectInfo.actionsList.Count; ii++) {
					ProjectInfo.ActionInfo ai = projectInfo.actionsList [ii];
					if (ai.actionID == actionID) {
						ai.name = actionName;
						bool bClear = false;
                        // Moves are filled only when the known action has none. Otherwise they are
                        // parsed only to advance the offset and then discarded, while the name is
                        // still updated.
                        if (ai.moves == null || ai.moves.Count == 0) {
                            ai.moves = new System.Collections.Generic.List<ProjectInfo.ServoMove>();
                            bClear = true;
                        }
						for (int jj = 0; jj < servoCount && hasBytes(data, ci, 5); jj++) {
							ProjectInfo.ServoMove sm = new ProjectInfo.ServoMove ();
							sm.servoID = getIntFromByte(data[ci]);
							ci++;
							sm.angle = getShortFromData (data, ci);
							ci += 2;
							sm.useTime = getIntFromData (data, ci, 2) * 10;
							ci += 2;
							if (bClear) {
								ai.moves.Add (sm);
							}
						}
						bhaveAction = true;
						break;
					}
				}
				// An unknown action is created with all parsed moves.
				if (!bhaveAction) {
					ProjectInfo.ActionInfo ai = new ProjectInfo.ActionInfo ();
					ai.actionID = actionID;
					ai.name = actionName;
					ai.moves = new System.Collections.Generic.List<ProjectInfo.ServoMove> ();
					for (int jj = 0; jj < servoCount && hasBytes(data, ci, 5); jj++) {
						ProjectInfo.ServoMove sm = new ProjectInfo.ServoMove ();
						sm.servoID = getIntFromByte(data[ci]);
						ci++;
						sm.angle = getShortFromData (data, ci);
						ci += 2;
						sm.useTime = getIntFromData (data, ci, 2) * 10;
						ci += 2;
						ai.moves.Add (sm);
					}
					projectInfo.actionsList.Add (ai);
				}
                break;
            case 30031:
                Debug.Log("<==伺服端回傳新增動作結果");
                // Status replies pass their result byte, together with the command type, to the
                // sender.
                bs.settingBackWhetherSuccess(commandType, getIntFromByte(data[8]));
                break;
            case 30041:
                Debug.Log("<==伺服端回傳刪除指定動作結果");
                bs.settingBackWhetherSuccess(commandType, getIntFromByte(data[8]));
                break;
            case 30051:
                Debug.Log("<==伺服端回傳查詢巨集清單");
                if (!hasBytes(data, 8, 2)) {
                    break;
                }
                // Macro list: the same 36-byte record layout and add-only rule as the action list.
                int macroCount = getIntFromData(data,8, 2);
                int start = 10;
				for (int i = 0; i < macroCount && hasBytes(data, start, 36); i++) {
					int id = getIntFromData (data, start, 4);
					start += 4;
					ProjectInfo.MacroInfo mi = projectInfo.findMacroByMacroID (id);
					if (mi == null) {
						mi = new ProjectInfo.MacroInfo ();
						mi.macroID = id;
						mi.items = new System.Collections.Generic.List<ProjectInfo.MacroItem> ();
						mi.name = getStringFromData (data, start, 32);
                        mi.name = BLEPublic.cleanStringLastData(mi.name);
						projectInfo.macroList.Add (mi);
					}
					start += 32;
				}
                break;
            case 30061:
                Debug.Log("<==伺服端回傳查詢巨集內容");
                // Header of a 4-byte ID, a 32-byte name and a 2-byte item count. Each item is 12
                // bytes: code ID (4), type, scale, count (2) and total time (4).
                if (!hasBytes(data, 8, 38)) {
                    break;
                }
                int macroID = getIntFromData(data, 8, 4);
                int ei = 12;
                string macroName = getStringFromData(data, ei, 32);
                macroName = BLEPublic.cleanStringLastData(macroName);
                ei += 32;
                int macroItemCount = getIntFromData(data, ei, 2);
                ei += 2;
				bool bHaveFindID = false;
				for (int i = 0; i < projectInfo.macroList.Count; i++) {
					ProjectInfo.MacroInfo mi = projectInfo.macroList [i];
					if (mi.macroID == macroID) {
						bool bClear = false;
                        // As with actions, items are stored only if the known macro has none; the
                        // stored macro name is not updated here.
                        if (mi.items == null || mi.items.Count == 0) {
                            mi.items = new System.Collections.Generic.List<ProjectInfo.MacroItem>();
                            bClear = true;
                        }
						for (int j = 0; j < macroItemCount && hasBytes(data, ei, 12); j++) {
							ProjectInfo.MacroItem mitem = new ProjectInfo.MacroItem ();

							mitem.codeID = getIntFromData (data, ei, 4);
							ei += 4;
							mitem.type = getIntFromData(data, ei, 1);
							ei++;
							mitem.scale = getIntFromData(data, ei, 1);
							ei ++;
							mitem.count = getIntFromData(data, ei, 2);
							ei += 2;
							mitem.allTime = getIntFromData(data, ei, 4);
							ei += 4;

							if (bClear) {
							    mi.items.Add (mitem);
							}

						}
						bHaveFindID = true;
						break;
					}
				}

				if (!bHaveFindID) {
					ProjectInfo.MacroInfo mi = new ProjectInfo.MacroInfo ();
					mi.macroID = macroID;
					mi.name = macroName;
					mi.items = new System.Collections.Generic.List<ProjectInfo.MacroItem> ();
					for (int j = 0; j < macroItemCount && hasBytes(data, ei, 12); j++) {
						ProjectInfo.MacroItem mitem = new ProjectInfo.MacroItem ();

						mitem.codeID = getIntFromData (data, ei, 4);
						ei += 4;
                        mitem.type = getIntFromData(data, ei, 1);
                        ei++;
                        mitem.scale = getIntFromData(data, ei, 1);
                        ei ++;
                        mitem.count = getIntFromData(data, ei, 2);
						ei += 2;
						mitem.allTime = getIntFromData (data, ei, 4);
						ei += 4;

						mi.items.Add (mitem);
					}
					projectInfo.macroList.Add (mi);
				}
                // Runs after every macro content reply, whether or not anything changed.
                projectInfo.checkActionInAllMacro();
                projectInfo.updateMacroParent();
				break;
            case 30071:
                Debug.Log("<==伺服端回傳新增巨集結果");
                bs.settingBackWhetherSuccess(commandType, getIntFromByte(data[8]));
                break;
            case 30081:
                Debug.Log("<==伺服端回傳刪除指定巨集結果");
                bs.settingBackWhetherSuccess(commandType, getIntFromByte(data[8]));
                break;
            case 30091:
                Debug.Log("<==伺服端回傳執行指定巨集結果");
                bs.settingBackWhetherSuccess(commandType, getIntFromByte(data[8]));
                break;
            case 30101:
                Debug.Log("<==伺服端回傳查詢舵機參數內容");
                if (!hasBytes(data, 8, 2)) {
                    break;
                }
				// Servo parameters: a 2-byte count, then 35-byte records of ID, signed correction
				// angle (2) and a 32-byte name.
				int onlineServoParamCount = getIntFromData(data,8, 2);
                Debug.Log("舵机数：" + onlineServoParamCount);
                int ki = 10;
                for (int i = 0; i < onlineServoParamCount && hasBytes(data, ki, 35); i++) {
                    Debug.Log("i：" + i);
					int servoID = getIntFromByte(data[ki]);
					ki ++;
					int correctionAngle = getShortFromData(data, ki);
					ki += 2;

					string name = getStringFromData (data, ki, 32);
                    name = BLEPublic.cleanStringLastData(name);
					ki += 32;

					// Requires createNewServo to return a non-null servo for this ID.
					ProjectInfo.ServoInfo si = projectInfo.createNewServo(servoID);
					si.name = name;
					si.angleCorrection = correctionAngle;

				}
                break;
            case 30111:
                Debug.Log("<==伺服端回傳新增舵機參數結果");
                bs.settingBackWhetherSuccess(commandType, getIntFromByte(data[8]));
                break;
            case 30121:
                Debug.Log("<==伺服端回傳寫入專案識別碼結果");
                // A result of 0 is only logged; no state changes.
                int writeProjectIDResult = getIntFromData(data, 8, 1);
                if (writeProjectIDResult == 0) {
                    Debug.Log("客戶端請求寫入專案識別碼 失败");
                }
                break;
            case 30131:
                Debug.Log("<==伺服端回傳查詢專案識別碼");
                if (!hasBytes(data, 8, 4)) {
                    break;
                }
                int projectIDFromServo = getIntFromData(data, 8, 4);
				projectInfo.projectID = projectIDFromServo;
                break;
            case 40011:
                Debug.Log("<==伺服端回傳查詢搖桿定義表清單");
                if (!hasBytes(data, 8, 2)) {
                    break;
                }
                // Fills existing joystickList slots by position and never adds any; the first
                // record's ID also becomes the active joystick.
                int joyCount = getIntFromData(data, 8, 2);
                int li = 10;
                for (int i = 0; i < joyCount && i < projectInfo.joystickList.Count && hasBytes(data, li, 36); i++) {
                    int id = getIntFromData(data, li, 4);
                    ProjectInfo.JoystickInfo ji = projectInfo.joystickList[i];
                    ji.joystickID = id;
                    li += 4;
                    ji.name = getStringFromData(data, li, 32);
                    ji.name = BLEPublic.cleanStringLastData(ji.name);
                    li += 32;
                    if (i == 0) {
                        projectInfo.useJoystickID = ji.joystickID;
                    }
                }
                break;
            case 40021:
                Debug.Log("<==伺服端回傳查詢搖桿定義表內容");
                if (!hasBytes(data, 8, 38)) {
                    break;
                }
                // The content length from the header decides the record layout.
                int dataLength = getIntFromData(data, 6, 2);
                // Bytes 8 to 11 are stored as the first joystick's ID.
                int allDataLength = getIntFromData(data, 8, 4);
                int li2 = 12;
                string joyName = getStringFromData(data, li2, 32);
                joyName = BLEPublic.cleanStringLastData(joyName);
                li2 += 32;
                int joyCount2 = getIntFromData(data, li2, 2);
                li2 += 2;

                // The new layout applies when the content equals 38 + count × 49: 49-byte records
                // with an extra uninterruptible byte. Otherwise records are 48 bytes. For 2
                // buttons, a content length of 136 selects the new layout.
                bool bNewProtocol = dataLength == 38 + joyCount2 * 49;
                if (bNewProtocol) {
                    Debug.Log("<<--新协议-->>");
                } else {
                    Debug.Log("<<--旧协议-->>");
                }
                // Requires joystickList to hold at least one entry; this reply always updates
                // entry 0.
                ProjectInfo.JoystickInfo ji2 = projectInfo.joystickList[0];
                ji2.joystickID = allDataLength;
                ji2.name = joyName;
                for (int i = 0; i < joyCount2 && hasBytes(data, li2, bNewProtocol ? 49 : 48); i++) {
                    int id = getIntFromData(data, li2, 4);
                    ProjectInfo.JoystickButton jb = projectInfo.getJoystickButtonByButtonID(id);
                    // An unknown button ID skips its whole record at the detected size.
                    if (jb == null) {
                        li2 += bNewProtocol ? 49 : 48;
                        continue;
                    }
                    // The ID and the 32-byte name are skipped; the press-down, long-press and
                    // release IDs follow.
                    li2 += 4;
                    li2 += 32;
                    jb.pressDownID = getIntFromData(data, li2, 4);
                    li2 += 4;
                    jb.pressLongID = getIntFromData(data, li2, 4);
                    li2 += 4;
                    jb.pressUpID = getIntFromData(data, li2, 4);
                    li2 += 4;
                    if (bNewProtocol) {
                        jb.Uninterruptible = getIntFromData(data, li2, 1);
                        li2 += 1;
                    }
                }
                break;
            case 40031:
                Debug.Log("<==伺服端回傳新增搖桿定義表結果");
                bs.settingBackWhetherSuccess(commandType, getIntFromByte(data[8]));
                break;
            case 40041:
                Debug.Log("<==伺服端回傳刪除指定搖桿定義表結果");
                bs.settingBackWhetherSuccess(commandType, getIntFromByte(data[8]));
                break;
            case 40051:
                Debug.Log("<==伺服端回傳設定作用搖桿定義表結果");
                bs.settingBackWhetherSuccess(commandType, getIntFromByte(data[8]));
                break;
            case 40061:
                Debug.Log("<==伺服端回傳查詢作用搖桿定義表結果");
                if (!hasBytes(data, 8, 4)) {
                    break;
                }
                projectInfo.useJoystickID = getIntFromData(data, 8, 4);
                break;
            }
			// Runs only after the project state is updated, so the sender, the receive callback
			// and sendOneByOneList see the new values; for unlisted command types only these
			// notifications happen.
			bs.readBLEDataEnd(commandType);
			if (receiveDataBack != null) {
				receiveDataBack (commandType);
			} else {
				Debug.Log("receiveDataBack == null");
			}
            BLEScript.getInstance().sendOneByOneList();
		}

    }
}
