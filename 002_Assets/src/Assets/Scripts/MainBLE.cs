/*
 * Unity component for a simple BLE screen. On Start it takes the sender and scanner singletons,
 * registers scan, battery and connection callbacks, then creates and saves a project through
 * UserData. A scan result stores the device's UUID and shows its name, onConnect connects to that
 * UUID, onSend sends the input text as bytes, and a disconnect resets the button label and starts
 * a new scan.
 */
using System;
using UnityEngine;
using BLE.Manager;
using Project;
using System.Collections;
using JaltaVik;
using Data.UserData;
using UnityEngine.UI;
using BLE.Sender;
using BLE.Receiver;

public class MainBLE : MonoBehaviour
{
    BLESender bs;
    BLEScript bleManager;
    string bleuuid;

    public InputField inputtext;

    public Text bleName;
    public Button btnConnect;



    // Use this for initialization
    void Start()
    {

        bs = BLESender.getInstance();
        bleManager = BLEScript.getInstance();

        bleManager.setScanBackFunction(mScanBack);



        BLEHandler.getInstance();
        //BLE接收计算电量
        BLEHandler.getInstance().setElectricQuantityBackFun(electricQuantityBack);
        //连接状态、蓝牙名称、蓝牙名称带-HC
        BLEHandler.getInstance().setConnectBackFunction(mConnectBack);
        // The first getInstance call loads every saved project before the new one is created.
        UserData.getInstance().getAllProjectInfo();
        ProjectInfo projectInfo = UserData.getInstance().createNewProject();
        UserData.getInstance().saveProjectInfo(projectInfo);
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void onConnect()
    {
        // bleuuid stays null until mScanBack has fired at least once.
        bleManager.connect(bleuuid);
    }

    public void onSend()
    {
        // Each char is cast to a byte, keeping only its low 8 bits. "AB" becomes {0x41, 0x42}, and
        // characters above U+00FF lose data.
        byte[] sendData = new byte[this.inputtext.text.Length];
        for (int i = 0; i < this.inputtext.text.Length; i++)
        {
            sendData[i] = (byte)this.inputtext.text[i];
        }
        bleManager.sendData(sendData);

    }

    /// <summary>
    /// /蓝牙返回的电量（浮点）
    /// </summary>
    public void electricQuantityBack(float electricQuantity)
    {
    }

    /// <summary>
    /// 扫描蓝牙回调
    /// </summary>
    /// name:蓝牙名字
    /// uuid:蓝牙唯一标识
    /// address:蓝牙地址
    public void mScanBack(BLEScript.BLEItem ble)
    {
        // Each result overwrites the last, so connecting targets the most recently reported
        // device.
        bleuuid = ble.uuid;
        bleName.text = ble.name;
    }

    /// <summary>
    /// 蓝牙连接回调
    /// </summary>
    /// uuid：蓝牙uuid
    /// name：蓝牙名字
    /// bConnected：连接状态
    public void mConnectBack(String uuid, String name, bool bConnected)
    {
        Debug.Log("mConnectBack " + bConnected);
        Text btnText = this.btnConnect.GetComponentInChildren<Text>();
        if (bConnected)
        {
            btnText.text = "已连接";
        }
        else
        {
            btnText.text = "未连接";
            // After a disconnect, scanning restarts so mScanBack can supply a device again.
            this.bleManager.scan();
        }
    }
}
