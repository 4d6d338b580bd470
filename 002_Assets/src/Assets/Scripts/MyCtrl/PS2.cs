/*
 * Binds the PS2-style controller panel's child items to key IDs and forwards their presses to the
 * callbacks inherited from PublicControl. Start fetches the current project info from the BLE
 * handler, then initUI walks a table of child object names paired with base IDs. For each item it
 * sets press-down, long-press and press-up handlers, and a click handler on each child Button;
 * every handler computes a key ID by doubling the item's base ID once per index. In control mode,
 * presses look up that ID's joystick button in the project and pass its down, long or up ID
 * outward. In edit mode, clicks report the key ID through mEditClickBack.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MyCtrl
{
    public class PS2 : PublicControl
    {
        private Project.ProjectInfo mPi;
        private Button mClickBtn;

        /// <summary>
        /// Pairs the name of a child under this transform with the base key ID that its sub-buttons
        /// count up from.
        /// </summary>
        private struct ItemInfos
        {
            public string objname;
            public int startID;
            public ItemInfos(string name, int id)
            {
                objname = name;
                startID = id;
            }
        }

        // Use this for initialization
        void Start()
        {
            Debug.Log("PS2:Start");

            mPi = BLE.Receiver.BLEHandler.getCurProjectInfo();

            initUI();
        }


        public void initUI()
        {
            Debug.Log("PS2:initUI");
            // Base IDs are powers of two, and a sub-button index shifts the base left by that many
            // places, so "BtnAction_L1" with index 2 gives 16 * 4 = 64.
            ItemInfos[] LCR = { new ItemInfos("2", 1),          new ItemInfos("BtnAction_L1", 16),      new ItemInfos("BtnAction_R1", 32),
                                new ItemInfos("BtnAction_L2", 64),   new ItemInfos("BtnAction_R2", 128),     new ItemInfos("BtnAction_L3", 1024),      new ItemInfos("BtnAction_R3", 2048),   new ItemInfos("1", 4096)};
            for (int i = 0; i < LCR.Length; i++)
            {
                // transform.Find returns null for a name with no matching child, and reading
                // .gameObject on that null throws.
                GameObject itemObj = transform.Find(LCR[i].objname).gameObject;
                ControlItem cItem = itemObj.GetComponent<ControlItem>();
                cItem.mRi = null;
                cItem.mIsMove = false;

                // Copy of the loop variable, so that each closure keeps its own item instead of
                // the final value of i.
                int itemIndex = i;
                cItem.mPointerDown = (int index) => {
                    Debug.Log("ps2 mControlType = " + (int)mControlType + ";  HandleType.HandleTypeControl=" + (int)HandleType.HandleTypeControl);
                    Debug.Log("mPointerDown = " + (mPointerDown != null));
                    if (mControlType == PublicControl.HandleType.HandleTypeControl && mPointerDown != null)
                    {
                        // mPi must already be set by Start, because the joystick button lookup
                        // goes through it.
                        int keyID = getKeyID(LCR[itemIndex].startID, index);
                        Debug.Log("执行钮按下 ID：" + keyID);
                        Project.ProjectInfo.JoystickButton joystickBtn = mPi.getJoystickButtonByButtonID(keyID);
                        // Of the three handlers, only press-down also passes the computed key ID.
                        mPointerDown(joystickBtn.pressDownID, keyID, 0);
                    }
                };
                cItem.mPointerLong = (int index) => {
                    if (mControlType == PublicControl.HandleType.HandleTypeControl && mPointerLong != null)
                    {
                        int keyID = getKeyID(LCR[itemIndex].startID, index);
                        Project.ProjectInfo.JoystickButton joystickBtn = mPi.getJoystickButtonByButtonID(keyID);
                        mPointerLong(joystickBtn.pressLongID);
                    }
                };
                cItem.mPointerUp = (int index) => {
                    if (mControlType == PublicControl.HandleType.HandleTypeControl && mPointerUp != null)
                    {
                        int keyID = getKeyID(LCR[itemIndex].startID, index);
                        Project.ProjectInfo.JoystickButton joystickBtn = mPi.getJoystickButtonByButtonID(keyID);
                        mPointerUp(joystickBtn.pressUpID);
                    }
                };

                // GetComponentsInChildren also returns a Button on itemObj itself, and j follows
                // the order of the returned array.
                Button[] children = itemObj.GetComponentsInChildren<Button>();
                for (int j = 0; j < children.Length; j++)
                {
                    int index = j;
                    // Clearing first keeps a repeated initUI call from stacking a second click
                    // handler on the same button.
                    children[j].onClick.RemoveAllListeners();
                    children[j].onClick.AddListener(() => {

                        if (mControlType == PublicControl.HandleType.HandleTypeEdit && mEditClickBack != null)
                        {
                            int keyID = getKeyID(LCR[itemIndex].startID, index);
                            Debug.Log("编辑按钮ID：" + keyID);
                            mEditClickBack(keyID, 0);
                        }

                    });
                }

            }


        }

        /// <summary>
        /// Chooses which handlers act: edit mode enables click reporting and control mode enables
        /// press forwarding.
        /// </summary>
        public void setControlType(HandleType type)
        {
            mControlType = type;
        }

        /// <summary>
        /// Multiplies startID by 2 once for each step of num; for example, startID 16 with num 3
        /// goes 32, 64, 128 and returns 128. A num of zero or less returns startID unchanged.
        /// </summary>
        private int getKeyID(int startID, int num)
        {
            int value = startID;
            for (int i = 0; i < num; i++)
            {
                value *= 2;
            }
            return value;
        }
    }
}
