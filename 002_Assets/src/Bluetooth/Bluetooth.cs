/*
 * Shows BLE devices as rows in a scroll view and keeps each row's connection and battery display
 * current. Start registers the scan and connect callbacks on the BLEScript and BLEHandler
 * singletons and fills the list, and OnDestroy clears those callbacks. Scan results are
 * deduplicated by uuid in ScanBleList before a row is built. Connect reports and list refreshes
 * re-query the remaining power. A row's Button.interactable doubles as its connected marker:
 * connected rows are non-interactable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BLE.Manager;
using BLE.Receiver;
using BLE.Sender;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class Bluetooth : MonoBehaviour
{
    private BLEScript bleManager;
    private BLEHandler bleHandler;

    private Transform mParentNode;
    private UnityEngine.Object prefab;

    /// <summary>
    /// Devices already shown as rows; its Count also decides where the next row is placed.
    /// </summary>
    private List<BLEScript.BLEItem> ScanBleList = new List<BLEScript.BLEItem>();

    private PublicInterface _PublicInterface;

    // Start is called before the first frame update
    void Start()
    {
        Debug.Log("Bluetooth Start");

        this.bleManager = BLEScript.getInstance();
        this.bleManager.setScanBackFunction(ScanBack);

        this.bleHandler = BLEHandler.getInstance();
        this.bleHandler.setConnectBackFunction(ConnectBack);

        // Rows are created under this node, and every later row lookup searches the Buttons
        // beneath it.
        mParentNode = GameObject.Find("Canvas/ScrollView/Viewport/Content").transform;
        prefab = Resources.Load("Prefabs/BluetoothBar", typeof(GameObject));


        _PublicInterface = this.GetComponent<PublicInterface>();
        
        Transform top = GameObject.Find("top").transform;
        Button btnResearch = top.Find("Btn_Reserch").GetComponent<Button>();
        // The refresh button rebuilds the whole list from scratch.
        btnResearch.onClick.AddListener(UpdateBleList);

        Debug.Log("Bluetooth Start 1");
        UpdateBleList();
        requestElectric();
    }

    private void OnDestroy()
    {
        bleManager.setScanBackFunction(null);
        bleHandler.setConnectBackFunction(null);
        bleHandler.setElectricQuantityBackFun(null);
    }

    /// <summary>
    /// Returns early for a uuid that is already listed, so repeated scan reports of one device
    /// produce a single row.
    /// </summary>
    public void ScanBack(BLE.Manager.BLEScript.BLEItem ble)
    {
        Debug.Log("ScanBack: count " + ScanBleList.Count);
        for (int i = 0; i < ScanBleList.Count; ++i)
        {
            if (ble.uuid == ScanBleList[i].uuid)
            {
                return;
            }
        }


        GetNewBle(ble);
    }

    public void ConnectBack(string uuid, string name, bool bConnected)
    {
        Debug.Log("连接回调  " + bConnected);

        bool bFound = false;

        // Every row with a matching uuid is updated, and a connected row becomes non-interactable.
        Button[] bleArray = mParentNode.GetComponentsInChildren<Button>();
        for (int i = 0; i < bleArray.Length; ++i)
        {
            if (bleArray[i].GetComponent<BLEBar>().uuid == uuid)
            {
                bleArray[i].interactable = !bConnected;

                bFound = true;
            }
        }


        // A device that reports a connection without having a row still gets one, built with the
        // connected state.
        if (!bFound && bConnected)
        {
            BLEScript.BLEItem ble = new BLEScript.BLEItem();
            ble.name = name;
            ble.uuid = uuid;
            ble.bleState = BLEScript.BLEState.BLEStateConnected;
            GetNewBle(ble);
        }

        // Battery is re-queried after every connection report, whether connected or not.
        requestElectric();
    }

    /// <summary>
    /// Clears the current project info, registers setElectricQuantity as the handler for the power
    /// reply, then sends the query, so the handler is in place before the request goes out.
    /// </summary>
    private void requestElectric()
    {
        BLEHandler.setCurProjectInfo(null);

        bleHandler.setElectricQuantityBackFun((obj) =>
        {
            Debug.Log("获取到电量：" + obj);
            setElectricQuantity();
        });

        BLESender.getInstance().QueryRemainPowerRequest();
    }

    private void setElectricQuantity()
    {
        // Does nothing when no device is connected.
        BLEScript.BLEItem item = BLEScript.getInstance().getConnectedBLEItem();
        if (item == null)
        {
            return;
        }

        Button[] bleArray = mParentNode.GetComponentsInChildren<Button>();
        for (int i = 0; i < bleArray.Length; ++i)
        {
            if (bleArray[i].GetComponent<BLEBar>().uuid == item.uuid)
            {
                float maxElectricQuantity = 1800;
                // Maps the raw value onto 6600 to 8400: for example, 7500 gives (7500 - 6600) /
                // 1800 = 0.5, shown as 50. Values under 6600 come out negative.
                float v = (item.ElectricQuantity - 6600) / maxElectricQuantity;
                bleArray[i].transform.Find("Battery").GetComponent<Slider>().value = v * 100;
                // Below 20 on the slider, which means a raw value under 6960, the fill color is
                // changed as a low-battery mark.
                if (v * 100 < 20)
                {
                    bleArray[i].transform.Find("Battery/Fill Area/Fill").GetComponent<Image>().color = new Color(255, 0, 0);
                }
            }
        }
    }

    /// <summary>
    /// Destroys every row, clears the list and drops disconnected devices from the manager. Then it
    /// either shows only the connected device and stops scanning, or starts a scan whose results
    /// arrive through ScanBack.
    /// </summary>
    private void UpdateBleList()
    {
        Debug.Log("Bluetooth UpdateBleList 1");
        Button[] bleArray = mParentNode.GetComponentsInChildren<Button>();
        for (int i = 0; i < bleArray.Length; ++i)
        {
            // Destroy takes effect at the end of the frame. Clearing ScanBleList next is what
            // resets row positions to the top.
            GameObject.Destroy(bleArray[i].gameObject);
        }

        ScanBleList.Clear();

        this.bleManager.cleenAllDisconnectBLE();
        BLEScript.BLEItem currentBLE = this.bleManager.getConnectedBLEItem();
        if (currentBLE != null)
        {
            Debug.Log("已有连接");
            GetNewBle(currentBLE);
            this.bleManager.stopScan();

            requestElectric();
        }
        else
        {
            Debug.Log("未连接");
            this.bleManager.scan();
        }
    }

    /// <summary>
    /// Builds one row for a device, covering its position, nickname field, connected styling and a
    /// click handler that moves the connection to this device.
    /// </summary>
    private void GetNewBle(BLEScript.BLEItem info)
    {
        Debug.Log("有新蓝牙...");

        int n = ScanBleList.Count;
        // Row n sits at y = -110 - n*110, so the first row is at -110 and the third at -330.
        var pos = new Vector3(0, -110 - n * 110);


        var NewObj = _PublicInterface.ScrollViewController(mParentNode, new Vector2(0, 110), prefab, pos);
        InputField ifd = NewObj.GetComponentInChildren<InputField>();

        // Entering text saves it as the nickname for this uuid. Clearing the field restores the
        // saved nickname or, if there is none, the device name.
        ifd.onEndEdit.AddListener((inp) =>
        {
            if (inp.Length > 0)
            {
                AppData.AppUserData.setStringByKey(info.uuid, inp);
            }
            else
            {
                string s = AppData.AppUserData.getStringByKey(info.uuid);
                if (s == null || s.Length == 0)
                {
                    s = info.name;
                }
                ifd.text = s;
            }
        });

        string nickName = AppData.AppUserData.getStringByKey(info.uuid);
        if (nickName == null || nickName.Length == 0)
        {
            nickName = info.name;
        }

        // Connected rows are non-interactable and show Background, and the others show
        // Background2. The slider is disabled, so it only displays power.
        bool bGreen = info.bleState == BLEScript.BLEState.BLEStateConnected;

        NewObj.GetComponentInChildren<InputField>().text = nickName;
        NewObj.GetComponent<BLEBar>().uuid = info.uuid;
        NewObj.GetComponent<Button>().interactable = !bGreen;
        NewObj.transform.Find("Battery/Background").gameObject.SetActive(bGreen);
        NewObj.transform.Find("Battery/Background2").gameObject.SetActive(!bGreen);
        NewObj.transform.Find("Battery").GetComponent<Slider>().enabled = false;

        var trigger = NewObj.AddComponent<EventTrigger>();
        var entry = new EventTrigger.Entry();
        // On click, disconnects every other row found non-interactable (connected) before
        // BLEBar.onClick runs for this row.
        entry.callback.AddListener((a) =>
        {
            Button[] bleArray = mParentNode.GetComponentsInChildren<Button>();
            for (int i = 0; i < bleArray.Length; ++i)
            {
                if (bleArray[i].IsInteractable())
                {
                    continue;
                }

                string uuid = bleArray[i].GetComponent<BLEBar>().uuid;
                if (info.uuid != uuid)
                {
                    bleManager.disconnect(uuid);
                }
            }

            NewObj.GetComponent<BLEBar>().onClick();
        });
        entry.eventID = EventTriggerType.PointerClick;
        trigger.triggers.Add(entry);

        // Added after the position was computed, so the next row lands one step lower.
        ScanBleList.Add(info);
    }
}
