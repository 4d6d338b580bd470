/*
 * Keeps the servo GameObjects shown under the child named "ServoNode", all instantiated from one
 * prefab that Awake loads. A servo ID packs row and position as row*16+index, both counted from 1
 * and limited by the current project's lineMax and indexMax. AddNewServo takes the lowest free ID
 * from getNextServoID and passes it to AddServo, while deleteServo and cleanAllData take objects
 * back out. mServoGroup is the record of live servos that getAllServoIDs, getAllServo and
 * findObjectByName read from.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/**
 * 对象池子
 * 
 * 
 * */ 
public class ServoObjectPool : MonoBehaviour {

    private UnityEngine.Object ServoObj;

    // Use this for initialization
    void Awake() {
        // Loaded once here, and AddServo instantiates every servo from it, so AddServo must not
        // run before Awake.
        ServoObj = Resources.Load("Prefabs/3d/robot/ServoNew");
    }

    //**服务端添加删除舵机**//
    private List<GameObject> mServoGroup = new List<GameObject>();
    public int curServoNum {
        get {
            return mServoGroup.Count;
        }
    }
    /// <summary>
    /// The list is emptied first, then each child of ServoNode is destroyed. DetachChildren runs at
    /// once, so the node has no children in this frame even though Destroy only takes effect later.
    /// </summary>
    public void cleanAllData() {
        mServoGroup.Clear();
        Transform t = transform.Find("ServoNode");
        for (int i = 0; i < t.childCount; i++) {
            // 这里暂时先不移除了，下面会移除  
            UnityEngine.Object.Destroy(t.GetChild(i).gameObject);
        }
        // 移除所有，保证里面都是没有激活的  
        t.DetachChildren();
    }

    public GameObject AddNewServo() {
        int servoID = getNextServoID();
        return AddServo(servoID);
    }
    public GameObject AddServo(int servoID) {
        // Zero is what getNextServoID returns when no slot is free, so it means "no ID".
        if (servoID == 0) {
            Debug.Log("全局舵机数量已达上限");
            return null;
        }

        Project.ProjectInfo info = BLE.Receiver.BLEHandler.getCurProjectInfo();
        // Example: ID 35 gives row 2, index 3. ID 16 gives row 1, index 0, which the check below
        // refuses.
        int line = servoID / 16;  // 第几排
        int index = servoID % 16; // 第几个
        if (line < 1 || line > info.lineMax || index < 1 || index > info.indexMax) {
            Debug.Log("ServoItem: 超出范围 " + line + ", " + index);
            return null;
        }
        Transform tr = transform.Find("ServoNode");
        GameObject obj = Instantiate(ServoObj) as GameObject;
        obj.GetComponent<ServoItem>().setServoID(servoID);

        obj.transform.SetParent(tr);
        // Each new servo starts at the same fixed local position with no rotation under ServoNode.
        obj.transform.localPosition = new Vector3(-4, -4, 0);
        obj.transform.localRotation = Quaternion.Euler(Vector3.zero);
        Debug.Log("新增舵机");
        // Adding to the list is what makes the ID visible to getAllServoIDs, getNextServoID and
        // deleteServo.
        mServoGroup.Add(obj);
        return obj;
    }
    public void deleteServo(int servoID) {
        for (int i = 0; i < mServoGroup.Count; i++) {
            // Only the first matching servo is removed, and an ID that is not in the list is
            // ignored.
            if (mServoGroup[i].GetComponent<ServoItem>().getServoID() == servoID) {
                DecServo(mServoGroup[i]);
                break;
            }
        }
    }
    /**
     * 从对象池移除一个物体
     * 
     * */
    private void DecServo(GameObject servo) {
        mServoGroup.Remove(servo);
        // The object is reset and deactivated at once because Destroy only removes it at the end
        // of the frame.
        servo.tag = "Untagged";
        servo.transform.eulerAngles = Vector3.zero;
        servo.SetActive(false);
        Destroy(servo);
    }

    private int getNextServoID() {
        Project.ProjectInfo info = BLE.Receiver.BLEHandler.getCurProjectInfo();
        List<int> exsitServo = getAllServoIDs();
        // When every row/index slot is already taken, 0 is returned without scanning.
        if (exsitServo.Count >= info.lineMax * info.indexMax) {
            return 0;
        }
        for (int lineIndex = 0; lineIndex < info.lineMax; lineIndex++) {
            for (int ServoIndex = 0; ServoIndex < info.indexMax; ServoIndex++) {
                // Slots are scanned row by row, lowest index first. Example: with 17 and 18 in
                // use, the result is 19.
                int servoID = (lineIndex + 1) * 16 + ServoIndex + 1;
                if (!exsitServo.Contains(servoID)) {
                    return servoID;
                }
            }
        }
        return 0;
    }

    public List<int> getAllServoIDs() {
        List<int> servoIDs = new List<int>();
        for (int i = 0; i < mServoGroup.Count; i++) {
            ServoItem item = mServoGroup[i].GetComponent<ServoItem>();
            servoIDs.Add(item.getServoID());
        }

        // The IDs are sorted ascending, so callers get them in ID order, not in the order they
        // were added.
        servoIDs.Sort((x, y) => {
            return x - y;
        });
        return servoIDs;
    }

    public List<GameObject> getAllServo() {
        // This is the pool's own list, not a copy, so changes made by callers change the pool.
        return mServoGroup;
    }

    public GameObject findObjectByName(string name) {
        // Returns the first servo whose name matches, or null if none does.
        return mServoGroup.Find(obj => {
            return obj.name == name;
        });
    }
}
