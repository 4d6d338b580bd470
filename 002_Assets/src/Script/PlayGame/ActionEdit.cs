/*
 * Turns this object by a right-mouse drag and spins up to four axis objects while their UI buttons
 * are held. BtnDown flags one button index until BtnUp clears them all, and Update rotates the
 * flagged axis each frame and logs its signed angle to the next axis.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActionEdit : MonoBehaviour
{
    private bool SetObj = false;
    public bool IfTransBack = false;
    private int TransBackInt = 0;

    public int PartNumber;
    public GameObject[] AllAxis;
    public Button[] AllButtons;

    Vector3 StartPos = new Vector3();
    Vector3 EndPos = new Vector3();

    public float RotateSpeed = 1;
    public float RotateSpeed2 = 1;
    bool[] AxisDeasil = { true, true, true, true };

    // Use this for initialization
    void Start()
    {
        // TransBackInt is +1 or -1 and multiplies every drag rotation, so IfTransBack reverses the
        // drag direction.
        if (IfTransBack)
            TransBackInt = 1;
        else
            TransBackInt = -1;

        for (int i = 0; i < AllButtons.Length; i++)
        {
        }
    }

    bool[] ButtonsPressed = new bool[4];
    // Update is called once per frame
    void Update()
    {

        //按钮
        for (int i = 0; i < ButtonsPressed.Length; i++)
        {
            if (ButtonsPressed[i])
            {
                BtnPressed(i);
            }
        }

        //旋转
        if (Input.GetMouseButtonDown(1))
        {
            SetObj = true;
        }
        if (Input.GetMouseButtonUp(1))
        {
            SetObj = false;
            StartPos = EndPos = Vector3.zero;
        }

        if (SetObj)
        {
            EndPos = Input.mousePosition;
            Vector3 move = Vector3.zero;
            if (EndPos != Vector3.zero)
            {
                // On a drag's first frame there is no previous position, so move stays zero; after
                // that a screen motion (dx, dy) becomes the world rotation (-dy, dx, 0).
                if (StartPos != Vector3.zero)
                {
                    move = EndPos - StartPos;
                }
                StartPos = EndPos;
            }

            Vector3 Move2 = new Vector3(-move.y, move.x, 0) * TransBackInt * RotateSpeed;
            this.transform.Rotate(Move2, Space.World);
        }

    }

    public void BtnDown(int i)
    {
        // Only one button may be held at a time, and each accepted press reverses that axis's
        // spin, so presses alternate direction.
        if (!ButtonsPressed[0] && !ButtonsPressed[1] && !ButtonsPressed[2] && !ButtonsPressed[3])
        {
            ButtonsPressed[i] = true;

            AxisDeasil[i] = !AxisDeasil[i];
        }
    }

    void BtnPressed(int i)
    {
        if (AllAxis.Length != 0)
        {

            Vector3 AddRotate = new Vector3(0, 1, 0) * RotateSpeed2 * (AxisDeasil[i] ? 1 : -1);
            AllAxis[i].transform.Rotate(AddRotate);

            // The angle between axis i and axis i+1 takes the sign of their cross product along
            // axis i+1's up, so a 30-degree gap logs as -30 when turned the other way.
            if (i < 3)
            {
                Vector3 From = AllAxis[i].transform.forward;
                Vector3 To = AllAxis[i + 1].transform.forward;
                Vector3 normal = AllAxis[i + 1].transform.up;

                float angle = Vector3.Angle(From, To);
                Vector3 cross = Vector3.Cross(From, To);
                angle *= Mathf.Sign(Vector3.Dot(cross, normal));

                Debug.Log(i + ": " + angle);
            }
        }
    }

    public void BtnUp()
    {
        ButtonsPressed[0] = ButtonsPressed[1] = ButtonsPressed[2] = ButtonsPressed[3] = false;
    }

}
