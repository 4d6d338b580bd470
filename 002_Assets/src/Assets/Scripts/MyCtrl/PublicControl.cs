/*
 * Base component for control panels, holding the current handling mode and the callback slots that
 * subclasses such as PS2 invoke; each slot stays null until a host assigns it.
 */
using UnityEngine;

namespace MyCtrl
{
    public class PublicControl : MonoBehaviour
    {
        public enum HandleType
        {
            HandleTypeMove = 0,
            HandleTypeEdit,     // 编辑模式
            HandleTypeControl,  // 控制模式
        }

        public enum PressType
        {
            PressTypeDown = 0,
            PressTypeLong,
            PressTypeUp,

        }

        /// <summary>
        /// The default is move mode, in which PS2's handlers call none of these callbacks.
        /// </summary>
        public HandleType mControlType = HandleType.HandleTypeMove;

        public System.Action<int, int> mEditClickBack;
        public System.Action<int, int, int> mPointerDown;
        public System.Action<int> mPointerLong;
        public System.Action<int> mPointerUp;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
