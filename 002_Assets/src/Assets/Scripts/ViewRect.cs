/*
 * Rotates this object while the right mouse button is dragged, and lets UI buttons show, hide and
 * turn numbered parts. Start finds the buttons and parts by name and hooks the add and remove
 * buttons, so it must run before any other member is used. Update turns each frame's mouse
 * movement into a rotation. While a part button is held, PressedBtnNumber is not -1 and Update
 * calls BtnPressed each frame. BtnPressed turns that part about its local Y axis until its angle
 * to a neighbouring part nears MinAngleLimit.
 */
using UnityEngine;
using UnityEngine.UI;

public class ViewRect : MonoBehaviour
{
    

    //是否正在获取视角变化量
    private bool SetObj = false;

    //视角的前后变换量，通过正负来判断顺时针与逆时针
    public bool IfTransBack = false;
    /// <summary>
    /// Sign applied to mouse rotation: 1 when IfTransBack is set, -1 otherwise, fixed once in
    /// Start.
    /// </summary>
    private int TransBackInt = 0;

    //旋转变换的速度
    public float RotateSpeed = 1f;
    public float RotateSpeed2 = 1.5f;
    


    //视角变化量的起止位置
    private Vector3 StartPos = new Vector3();
    private Vector3 EndPos = new Vector3();

    private GameObject BtnParent;
    private GameObject[] AllRotBtns;
    private GameObject[] AllRotParts;
    //部件旋转轴向的修改顺序，按照实际情况暂定
    private int[] CountChangeOrder = { 0,4,1,3,2 };

    //最大部件数量
    public int MaxRotPartCount = 5;
    //现在的部件数量
    public int CurrentRotPartCount = 5;
    //现在点下的按钮号
    public int PressedBtnNumber = -1;
    //每个轴向的修改方向
    private bool[] AxisDeasil = { true, true, true, false, false };
    //极限角度
    public float MinAngleLimit = 15;

    //增加减少部件的两个按钮
    public Button BtnAdd, BtnDec;


    #region 实现部分

    // Start is called before the first frame update
    void Start()
    {
        if(IfTransBack)
        {
            TransBackInt = 1;
        }
        else
        {
            TransBackInt = -1;
        }

        //设置可用部件
        AllRotParts = new GameObject[MaxRotPartCount];
        AllRotBtns = new GameObject[MaxRotPartCount];

        BtnParent = GameObject.Find("BtnParent");
        for(int i=0;i<MaxRotPartCount;i++)
        {
            // Buttons must be named BtnChangeAngle0, BtnChangeAngle1 and so on under BtnParent,
            // and parts Part0, Part1 and so on, one for each index below MaxRotPartCount.
            AllRotBtns[i] = BtnParent.transform.Find("BtnChangeAngle" + i).gameObject;
            AllRotParts[i] = GameObject.Find("Part" + i);
        }

        BtnAdd.onClick.AddListener(AddRotPart);
        BtnDec.onClick.AddListener(DecRotPart);
    }

    // Update is called once per frame
    void Update()
    {
        #region 控制视角旋转
        //按下右键，开始获取视角变化量
        if (Input.GetMouseButtonDown(1))
        {
            SetObj = true;
        }

        //松开右键
        if (Input.GetMouseButtonUp(1))
        {
            SetObj = false;
            // Clearing both positions makes the next drag start from zero and not jump from the
            // last mouse position.
            StartPos = EndPos = Vector3.zero;
        }

        //视角变换的执行语句
        if (SetObj)
        {
            //鼠标当前位置
            EndPos = Input.mousePosition;
            Vector3 Direction = Vector3.zero;

            //如果是第一次进入，只获取位置不旋转
            if (EndPos != Vector3.zero)
            {
                // On the first frame of a drag StartPos is still zero, so Direction stays zero and
                // only the position is stored.
                if (StartPos != Vector3.zero)
                {
                    //否则的话，获取变换量，开启旋转
                    Direction = EndPos - StartPos;
                }
                //前一位置变为原始位置
                StartPos = EndPos;
            }

            //按变换量旋转
            Vector3 RotDirection = new Vector3(-Direction.y, Direction.x, 0) * TransBackInt * RotateSpeed;
            transform.Rotate(RotDirection);
        }
        #endregion

        #region 控制部件的姿态

        if (PressedBtnNumber != -1)
        {
            BtnPressed();
        }
        #endregion
    }

    private void AddRotPart()
    {
        if(CurrentRotPartCount == MaxRotPartCount)
        {
            Debug.Log("Count max");
            return;
        }
        CurrentRotPartCount ++ ;
        // Raises the count before indexing, so at count 4 this becomes 5 and shows
        // CountChangeOrder[0], part 0, which is the last part hidden.
        int aNumber = CountChangeOrder[MaxRotPartCount - CurrentRotPartCount];
        AllRotBtns[aNumber].SetActive(true);
        AllRotParts[aNumber].SetActive(true);
    }

    private void DecRotPart()
    {
        if (CurrentRotPartCount == 0)
        {
            Debug.Log("Count min");
            return;
        }
        // Indexes before lowering the count, so at count 5 this hides CountChangeOrder[0], part 0.
        int aNumber = CountChangeOrder[MaxRotPartCount - CurrentRotPartCount];
        AllRotBtns[aNumber].SetActive(false);
        AllRotParts[aNumber].SetActive(false);
        CurrentRotPartCount--;

    }

    #region 部件相关函数

    /// <summary>
    /// 左按下，判断按下按钮的编号
    /// </summary>
    /// <param name="i"></param>
    public void BtnDown(int i)
    {
        PressedBtnNumber = i;
        AxisDeasil[i] = !AxisDeasil[i];
    }

    /// <summary>
    /// 旋转逻辑
    /// </summary>
    private void BtnPressed()
    {
        bool IfDeasil = AxisDeasil[PressedBtnNumber];

        var aNowPart = AllRotParts[PressedBtnNumber];
        // The part whose angle limits this one: parts 0 and 1 use the next part, part 4 uses the
        // previous part, and parts 2 and 3 use PartStatic.
        GameObject aCanPlus;
        //判断该部分能够正旋转时的部件
        if (PressedBtnNumber < 2)
        {
            aCanPlus = AllRotParts[PressedBtnNumber + 1];
        }
        else if(PressedBtnNumber>3)
        {
            aCanPlus = AllRotParts[PressedBtnNumber - 1];
        }
        else
        {
            aCanPlus = GameObject.Find("PartStatic");
        }
        //判断正旋转时两者的Z轴矢量。
        var aNowZ = aNowPart.transform.forward;
        var aCanZ = aCanPlus.transform.forward;
        var aCanZY = aCanPlus.transform.up;

        float aDegrees = Vector3.Angle(aNowZ, aCanZ);
        var aAxis = Vector3.Cross(aNowZ, aCanZ);
        // Vector3.Angle gives 0 to 180 degrees with no sign; the sign comes from the side of the
        // neighbour's up vector that the cross product lies on.
        aDegrees *= Mathf.Sign(Vector3.Dot(aAxis, aCanZY));
        //求出转角
        aDegrees = (180 - Mathf.Abs(aDegrees)) * (aDegrees < 0 ? -1 : 1);

        Debug.Log(PressedBtnNumber +": "+ aDegrees);
        //设置一个角度的衔接问题
        if (Mathf.Abs(aDegrees + (IfDeasil ? 1 : -1)) > MinAngleLimit)
        {
            var aDirection = new Vector3(0, 1, 0) * RotateSpeed2 * (IfDeasil ? 1 : -1);
            aNowPart.transform.Rotate(aDirection);
        }
    }
    
    /// <summary>
    /// 按下后抬起
    /// </summary>
    public void BtnUp()
    {
        PressedBtnNumber = -1;
    }

    #endregion



    #endregion

}
