/*
 * Bridges Unity to an Android Java activity for Bluetooth LE: Awake grabs the current activity and
 * passes it this GameObject's name, and every device operation goes through that static handle.
 * The string methods BTState, scanBack, connectBack, readData, getShareFile and sendResult take
 * comma-separated text and update a shared list of BLEItem records whose states run from
 * Disconnected through Connecting to Connected. Outgoing byte frames are sent as uppercase hex
 * text to the first connected device, or queued while one-by-one mode is on. Incoming hex is
 * decoded and handed to BLEHandler, and the last frame sent is kept so resendMsg can repeat it
 * once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using BLE.Receiver;
using AppData;
using Project;
using static Project.ProjectInfo;

namespace BLE.Manager
{
    public class BLEScript : MonoBehaviour
    {
        private string SCAN_UUID = string.Empty;
        /// <summary>
        /// Pushed to the Java side in BTState, together with the write UUID, scan name and scan
        /// UUID, each time Bluetooth is reported on.
        /// </summary>
        private string READ_UUID = "0000ffe1-0000-1000-8000-00805f9b34fb";
        private string WRITE_UUID = "0000ffe3-0000-1000-8000-00805f9b34fb";
        /// <summary>
        /// scanBack keeps only devices whose advertised name equals this exact string.
        /// </summary>
        private string SCAN_NAME = "FASHION-ROBOT";

        //Android Java 端引用
        private static AndroidJavaObject jo;

        /// <summary>
        /// scanBack compares this against the count of Connected plus Connecting items.
        /// </summary>
        private static int mConnectMaxNum = 1;
  
        /// <summary>
        /// Static, so the device list is shared by every instance and outlives any one of them;
        /// Awake creates it only if it is still null.
        /// </summary>
        private static ArrayList mBLEItems = null;        

        private static System.Action<BLEItem> scanBackFunction = null;
        private static System.Action<string> shareFileBack = null;

        /// <summary>
        /// FIFO of whole frames filled by sendData(byte[]) while bOneByOne is true;
        /// sendOneByOneList sends and drops the head entry.
        /// </summary>
        public static ArrayList mSendOneByOneData = null;
        public static bool bOneByOne = false;

        public class BLEItem
        {
            public string uuid;
            public string name;
            public BLEState bleState;
            public int ElectricQuantity = 8400;
        }

        /// <summary>
        /// connect moves an item to Connecting, and connectBack moves it to Connected or
        /// Disconnected.
        /// </summary>
        public enum BLEState
        {
            BLEStateDisconnected = 0,
            BLEStateConnecting,
            BLEStateConnected,
        }

        //=================================
        private static BLEScript _instance = null;
        
        /// <summary>
        /// Receives the hex text of each outgoing frame just before it is handed to Java.
        /// </summary>
        public Action<string> mSendData;
        /// <summary>
        /// Receives the raw hex text of each incoming payload, after BLEHandler has already been
        /// given the decoded bytes.
        /// </summary>
        public Action<string> mReadData;


        /// <summary>
        /// Copy of the most recent frame and its target uuid, which resendMsg uses.
        /// </summary>
        private struct SendMsg
        {
            public string uuid;
            public byte[] data;
        }
        private SendMsg mRecordSendMsg;


        private BLEScript()
        {
            mRecordSendMsg.uuid = null;
            mRecordSendMsg.data = null;
            Debug.Log("BLEScript()");
        }

        /// <summary>
        /// Returns whichever instance ran Awake last, or null if no Awake has run yet.
        /// </summary>
        public static BLEScript getInstance()
        {
            return _instance;
        }

        ~BLEScript()
        {
            Debug.Log("~BLEScript()");
        }

        public void setWillSetLock(bool bSetLock)
        {
            BLEHandler ble = BLEHandler.getInstance();
            ble.bWillSetLock = bSetLock;
        }

        /// <summary>
        /// Disconnecting also drops the item from the list and restarts scanning.
        /// </summary>
        void OnDestroy()
        {
            BLEItem ble = getConnectedBLEItem();
            if (ble != null)
            {
                disconnect(ble.uuid);
            }
        }


        void Awake()
        {
            Debug.Log("BLEScript::Awake");
            _instance = this;

            if (mBLEItems == null)
                mBLEItems = new ArrayList();
            if (mSendOneByOneData == null)
                mSendOneByOneData = new ArrayList();

            initBLE();
        }

        /// <summary>
        /// Each Awake overwrites _instance, so if several of these components share a GameObject,
        /// all but the latest destroy themselves and the remaining one is kept across scene loads.
        /// </summary>
        void Start()
        {
            BLEScript[] ourScripts = transform.GetComponents<BLEScript>();

            if (ourScripts.Length > 1 && _instance != this)
            {
                Destroy(this);
            }
            else
            {
                DontDestroyOnLoad(this);
            }
			
			Screen.orientation = UnityEngine.ScreenOrientation.AutoRotation;
        }

        private bool isContainBLEItem(string uuid)
        {
            for (int i = 0; i < mBLEItems.Count; i++)
            {
                BLEItem ble = (BLEItem)mBLEItems[i];
                if (ble.uuid == uuid)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Never adds a second record for the same uuid; an existing record comes back unchanged,
        /// keeping its name and state.
        /// </summary>
        private BLEItem addBLEItem(string uuid, string name)
        {
            BLEItem ble = getBLEItem(uuid);
            if (ble != null)
            {
                return ble;
            }

            ble = new BLEItem();
            ble.uuid = uuid;
            ble.name = name;
            ble.bleState = BLEState.BLEStateDisconnected;
            mBLEItems.Add(ble);
            return ble;
        }

        private void removeBLEItem(string uuid)
        {
            for (int i = 0; i < mBLEItems.Count; i++)
            {
                BLEItem ble = (BLEItem)mBLEItems[i];
                if (ble.uuid == uuid)
                {
                    mBLEItems.Remove(ble);
                    break;
                }
            }
        }

        private BLEItem getBLEItem(string uuid)
        {
            for (int i = 0; i < mBLEItems.Count; i++)
            {
                BLEItem ble = (BLEItem)mBLEItems[i];
                if (ble.uuid == uuid)
                {
                    return ble;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first Connected item in list order; null if the list is missing or nothing
        /// is connected.
        /// </summary>
        public BLEItem getConnectedBLEItem()
        {
            if (mBLEItems != null)
            {
                for (int i = 0; i < mBLEItems.Count; i++)
                {
                    BLEItem ble = (BLEItem)mBLEItems[i];
                    if (ble.bleState == BLEState.BLEStateConnected)
                    {
                        return ble;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Connecting items are counted too, so a pending connection already takes a slot against
        /// mConnectMaxNum.
        /// </summary>
        private int getConnectBLEItemsCount()
        {
            int num = 0;
            for (int i = 0; i < mBLEItems.Count; i++)
            {
                BLEItem ble = (BLEItem)mBLEItems[i];
                if (ble.bleState == BLEState.BLEStateConnected || ble.bleState == BLEState.BLEStateConnecting)
                    num++;
            }
            return num;
        }

        public void setScanBackFunction(Action<BLEItem> func)
        {
            scanBackFunction = func;
        }

        public void setShareFileBack(Action<string> func)
        {
            shareFileBack = func;
        }

        /// <summary>
        /// Each removal breaks out and rescans from index 0, because removing inside the for loop
        /// would shift later items; the outer loop ends after a pass that finds no Disconnected
        /// item.
        /// </summary>
        public void cleenAllDisconnectBLE()
        {
            if (mBLEItems != null)
            {
                bool bFind = true;
                while (bFind)
                {
                    bFind = false;
                    for (int i = 0; i < mBLEItems.Count; i++)
                    {
                        BLEItem ble = ((BLEItem)mBLEItems[i]);
                        if (ble.bleState == BLEState.BLEStateDisconnected)
                        {
                            bFind = true;
                            mBLEItems.Remove(ble);
                            break;
                        }
                    }
                }
            }
        }

        //=================================
        public void BTState(string msg)
        {
            Debug.Log("BTState 蓝牙是否打开:" + msg);
            // Only the exact text "1" counts as on; any other value clears every known device.
            bool bOn =  msg.Equals("1");
            if(!bOn)
            {
                mBLEItems.Clear();
            }

            if (bOn)
            {
                // The UUIDs and name are sent before _Scan so the scan uses this configuration.
                SetScanUUID(SCAN_UUID);
                SetScanName(SCAN_NAME);
                SetReadUUID(READ_UUID);
                SetWriteUUID(WRITE_UUID);
                scan();
            }
        }

        public void scanBack(string msg)
        {
            Debug.Log("scanBack 搜索到:" + msg);
            // Expected format is "name,uuid", e.g. "FASHION-ROBOT,AA:BB" gives name
            // "FASHION-ROBOT" and uuid "AA:BB".
            string[] array = msg.Split(',');
            string name = array[0];
            string uuid = array[1];

            if (name == SCAN_NAME)
            {
                BLEItem ble = getBLEItem(uuid);
                if (ble == null)
                {
                    ble = addBLEItem(uuid, name);
                }
                
                if (ble.bleState == BLEState.BLEStateDisconnected)
                {
                    int num = getConnectBLEItemsCount();

                    if (num < mConnectMaxNum)
                    {
                    }
                }

                // Fires for every matching advertisement, including devices that are already
                // recorded or connected.
                if (scanBackFunction != null)
                {
                    scanBackFunction(ble);
                }
            }
		}


		public void connectBack(string msg)
		{
			Debug.Log ("connectBack 连接:" + msg);
            // Expected format is "uuid,flag", where a flag of "1" means connected and anything
            // else means not connected.
            string[] array = msg.Split(',');
            string uuid = array[0];
            bool bConnected = array[1].Equals("1");

            Debug.Log("bConnected " + bConnected);

            // Any failed or lost connection restarts scanning before the list is touched.
            if (!bConnected)
            {
                scan();
            }

            BLEItem ble = getBLEItem(uuid);
            if (ble == null)
            {
                Debug.Log("没有记录，断开连接！！");
                // A connection for a uuid with no record is torn down straight away.
                if (bConnected)
                {
                    disconnect(uuid);
                }
                
            }
            else
            {
                Debug.Log("bConnected 1");

                if (bConnected)
                {
					// A fresh connection drops any frames still queued from an earlier session and
					// leaves one-by-one mode.
					mSendOneByOneData.Clear();
					bOneByOne = false;
                    ble.bleState = BLEState.BLEStateConnected;
                    BLEHandler handler = BLEHandler.getInstance();
                    handler.setNewConnect();
                }
                else
                {
                    ble.bleState = BLEState.BLEStateDisconnected;
                }
                BLEHandler.getInstance().connectBackToHandle(ble.uuid, ble.name, bConnected);
            }

            // Removed only after BLEHandler has been told, so the handler call above still gets
            // the item's name.
            if (!bConnected)
            {
                removeBLEItem(uuid);
            }
        }

		public void readData(string msg)
		{
            // Expected format is "uuid,hex", e.g. "X,0A1B" delivers bytes {0x0A, 0x1B} to
            // BLEHandler for uuid "X".
            string[] array = msg.Split(',');
			string uuid = array[0];
			byte[] bytes = strToHexByte (array[1]);
            Debug.Log ("readData 接收到数据["+ bytes.Length + "]:" + msg);

			BLEHandler ble = BLEHandler.getInstance ();
			ble.receiveData (uuid, bytes);

            if (mReadData != null)
            {
                mReadData(array[1]);
            }


        }


        public void getShareFile(string filePath)
        {
            Debug.Log("getShareFile: " + filePath);
            // The path is persisted under a fixed key before the callback runs, so it is still
            // available if no callback is set.
            AppUserData.setStringByKey("getShareFileKey", filePath);
            if (shareFileBack != null)
            {
                shareFileBack(filePath);
            }
        }

        public void sendResult(string res)
        {
            BLEHandler ble = BLEHandler.getInstance();
            // Only "1" maps to 1; every other result string is reported as 0.
            if (res == "1")
            {
                ble.sendResultBackFun(1);
            }
            else
            {
                ble.sendResultBackFun(0);
            }
        }

        


            /// <summary>
            /// Has to run before any other method here, since each Java call goes through the
            /// static jo it sets; the GameObject name is the only argument to _InitBLE.
            /// </summary>
            private void initBLE()
		{
			string s = name;

			Debug.Log ("初始化......"+s);

            Debug.Log("这里是安卓设备>_<");
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            jo = jc.GetStatic<AndroidJavaObject>("currentActivity");

            jo.Call("_InitBLE", s);

        }

        public void scan()
        {
            jo.Call("_Scan");
        }

        public void stopScan()
        {
            jo.Call("_StopScan");
        }

        /// <summary>
        /// Only devices already recorded by scanBack can be connected, and repeat calls while
        /// Connecting or Connected return early.
        /// </summary>
        public void connect(string uuid)
        {
            BLEItem ble = getBLEItem(uuid);
            if (ble != null)
            {
                if (ble.bleState == BLEState.BLEStateConnected)
                {
                    Debug.Log("已经链接上了哦！！");
                    return;
                }
                else if (ble.bleState == BLEState.BLEStateConnecting)
                {
                    Debug.Log("正在连接中，请不要多次操作");
                    return;
                }
                Debug.Log("开始进行链接...");
                ble.bleState = BLEState.BLEStateConnecting;
            }
            else
            {
                Debug.Log("不能连接，因为没有该蓝牙的记录");
                return;
            }

            // Scanning is stopped before the connect request is issued.
            stopScan();
            jo.Call("_Connect", uuid);
        }

        public void disconnect(string uuid)
        {
            // The local record goes first, so this item is already gone when connectBack reports
            // the disconnect.
            removeBLEItem(uuid);
            jo.Call("_DisConnect", uuid);

            scan();
        }

		/// <summary>
		/// Sends one queued frame per call; the head entry is dropped even when no device is
		/// connected.
		/// </summary>
		public void sendOneByOneList()
		{
            Debug.Log("sendOneByOneList " + mSendOneByOneData.Count);
            if (mSendOneByOneData.Count > 0)
            {
                BLEItem ble = getConnectedBLEItem();
                if (ble != null)
                    sendData(ble.uuid, (byte[])mSendOneByOneData[0]);
                mSendOneByOneData.RemoveAt(0);
			}
		}

        public void stopAllSendList()
        {
			bOneByOne = false;
			mSendOneByOneData.Clear();
			jo.Call("_StopAllSendList");
        }

        /// <summary>
        /// In one-by-one mode the frame is only queued and false is returned; otherwise true means
        /// it went to the first connected device.
        /// </summary>
        public bool sendData(byte[] bd)
		{
			if (bOneByOne) {
				mSendOneByOneData.Add (bd);
			}
			else {
                BLEItem ble = getConnectedBLEItem();
                if (ble != null)
                {
                    sendData(ble.uuid, bd);
                    return true;
                }
			}
            return false;
		}

        private void sendData(String uuid,byte[] bd)
        {
            // The length passed to _SendData counts hex characters, twice the byte count:
            // {0x13,0x4C} becomes "134C" with length 4.
            string s = byteToHexStr(bd);
            Debug.Log("发送数据[" + bd.Length + "]：" + s);
            if (mSendData != null)
            {
                mSendData(s);
            }
            mRecordSendMsg.uuid = uuid;
            // Copied element by element, so later changes to the caller's array do not alter what
            // resendMsg sends.
            mRecordSendMsg.data = new byte[bd.Length];
            for(int i=0;i < bd.Length; i++)
            {
                mRecordSendMsg.data[i] = bd[i];
            }

            jo.Call("_SendData", uuid,s,s.Length);
        }

        public void resendMsg()
        {
            Debug.Log("resendMsg");
            // Works once per recorded frame: sendData records the frame again, and the next lines
            // clear that record, so a second call does nothing until a new send.
            if (mRecordSendMsg.uuid != null && mRecordSendMsg.uuid.Length > 0)
            {
                if (mRecordSendMsg.data != null)
                {
                    sendData(mRecordSendMsg.uuid, mRecordSendMsg.data);
                    mRecordSendMsg.uuid = null;
                    mRecordSendMsg.data = null;
                }
            }
        }

		private void SetReadUUID(string uuid)
		{
			jo.Call("_SetReadUUID", uuid);
		}

		private void SetWriteUUID(string uuid)
		{
			jo.Call("_SetWriteUUID", uuid);
		}

		private void SetScanUUID(string uuid)
		{
			jo.Call("_SetScanUUID", uuid);
		}

		private void SetScanName(string name)
		{
			jo.Call("_SetScanName", name);
		}

        /// <summary>
        /// The Java side receives the length as decimal text, e.g. 20 is passed as "20".
        /// </summary>
        public void SetSendDataLength(int len)
        {
            string s = len.ToString();
            jo.Call("_SetSendDataLength", s);
        }
        public void SetSendDataLengthEnd(int len)
        {
            string s = len.ToString();
            jo.Call("_SetSendDataLengthEnd", s);
        }

        public void ShareFileOut(string file)
        {
            jo.Call("_ShareFileOut", file);
        }



        /// <summary>
        /// Spaces are stripped, then each pair of characters is read as one base-16 byte: "0A FF"
        /// becomes "0AFF" and then {0x0A, 0xFF}.
        /// </summary>
        public static byte[] strToHexByte(string hexString)
		{
			hexString = hexString.Replace(" ", string.Empty);
			if ((hexString.Length % 2) != 0)
				hexString += " ";

			byte[] returnBytes = new byte[hexString.Length / 2];
			for (int i = 0; i < returnBytes.Length; i++)
				returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
			return returnBytes;
		}

		/// <summary>
		/// Two uppercase hex digits per byte, with no separators; a null array gives an empty
		/// string.
		/// </summary>
		public static string byteToHexStr(byte[] bytes)
		{
			string returnStr = string.Empty;
			if (bytes != null)
			{
				for (int i = 0; i < bytes.Length; i++)
				{
					returnStr += bytes[i].ToString("X2");
				}
			}
			return returnStr;
		}

	}
}
