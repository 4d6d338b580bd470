/*
 * A small test screen for raw BLE traffic. Hex text typed in the input field is converted to bytes
 * and sent through the BLEScript singleton, and each text the singleton reports as read becomes a
 * new line on screen. The handlers are set in Start and cleared in OnDestroy, so the singleton no
 * longer holds delegates pointing at this object once it is destroyed.
 */
using BLE.Manager;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BLETest : MonoBehaviour
{
    public Object mPrefab;

    public GameObject mContent;

    public InputField mInput;

    public Button mBtnSend;

    // Start is called before the first frame update
    void Start()
    {
        // The send callback is given an empty handler, so send notifications are received but
        // ignored.
        BLE.Manager.BLEScript.getInstance().mSendData = (obj) =>
        {

        };

        BLE.Manager.BLEScript.getInstance().mReadData = (txt) =>
        {
            this.addText(txt);
        };

        this.mBtnSend.onClick.AddListener(() =>
        {
            byte[] sendBytes = BLEScript.strToHexByte(this.mInput.text);
            BLEScript.getInstance().sendData(sendBytes);
        });
    }

    void OnDestroy()
    {
        BLE.Manager.BLEScript.getInstance().mSendData = null;
        BLE.Manager.BLEScript.getInstance().mReadData = null;
    }

    void addText(string txt)
    {
        // Each read message gets its own prefab instance, whose Text component holds the message,
        // appended as the last child of mContent.
        GameObject obj = Instantiate(this.mPrefab) as GameObject;
        obj.GetComponent<Text>().text = txt;
        obj.transform.SetParent(this.mContent.transform);
    }
}
