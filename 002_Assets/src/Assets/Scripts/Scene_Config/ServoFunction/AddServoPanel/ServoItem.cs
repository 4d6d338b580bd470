/*
 * Controls one 3D servo model. It remembers its servo ID and swaps the body material between
 * on-line and off-line sets chosen by line. It also tints the body for the in-action state, swaps
 * the inner and axis materials for selection, and reads or drives the axis angle around local X.
 * setServoRotation turns the whole model toward Euler inputs, keeping the last input and the
 * resulting rotation so each call applies only the change since the previous one; Awake seeds that
 * state from the starting rotation.
 */
using BLE.Receiver;
using BLE.Manager;

using Project;

using UnityEngine;
using UnityEngine.UI;



public class ServoItem : MonoBehaviour
{
    private int mServoID;
    private bool bSelect;
    private Vector3 mPrevRotation;
    private Quaternion mPrevQuaternion;

    public float smoothSpeed = 1.0f;

    //online
    static string servoMaterialsMatorOnLine = "Prefabs/3d/ServoMaterials/servo";
    //offline
    static string servoMaterialsMatorOffLine = "Prefabs/3d/ServoMaterials/ServoOffLine";

    // Use this for initialization
    void Awake()
    {
        mPrevRotation = new Vector3(0, 0, 0);
        mPrevQuaternion = transform.localRotation;
    }

    //--------------------设置与获取ID--------------------

    //传入值
    public void setServoID(int servoID)
    {
        mServoID = servoID;
        //init name
        transform.name = ProjectInfo.getServoNameByServoID(servoID);

        ProjectInfo curPi = BLEHandler.getCurProjectInfo();
        bool isOn = curPi.isServoOnLine(servoID);

        setOnLine(isOn);
    }

    //获取
    public int getServoID()
    {
        return mServoID;
    }

    //--------------------其他--------------------

    public void setOnLine(bool onLine)
    {
        Transform mator = transform.Find("mator");
        MeshRenderer mr = mator.GetComponent<MeshRenderer>();
        Material[] materials = mr.materials;

        int line = mServoID / 16;

        // The tint set by setBeInAction is carried over to the newly loaded material.
        Color preColor = materials[0].color;
        if (!onLine)
        {
            materials[0] = Resources.Load(servoMaterialsMatorOffLine + line, typeof(Material)) as Material;
        }
        else
        {
            materials[0] = Resources.Load(servoMaterialsMatorOnLine + line, typeof(Material)) as Material;
        }
        materials[0].color = preColor;
        // Renderer.materials returns an array, so the edited array is assigned back to take
        // effect.
        mr.materials = materials;
    }

    public void setBeInAction(bool inAction)
    {
        Transform mator = transform.Find("mator");
        MeshRenderer mr = mator.GetComponent<MeshRenderer>();
        Material[] materials = mr.materials;

        if (inAction)
        {
            materials[0].color = new Color(1f, 1f, 1f);
        }
        else
        {
            // 0.3 grey marks a servo outside the current action; full white marks one inside it.
            materials[0].color = new Color(0.3f, 0.3f, 0.3f);
        }
        mr.materials = materials;
    }

    public void setBeSelected(bool isSelect)
    {
        bSelect = isSelect;

        Material selectedMaterial = null;

        if (bSelect)
        {
            // Selected servos get a null material on both the "in" and "Axis/out" meshes, while
            // unselected ones get lambert7.
            selectedMaterial = null;
        }
        else
        {
            selectedMaterial = Resources.Load("Prefabs/3d/ServoMaterials/lambert7", typeof(Material)) as Material;
        }

        Material[] materials = transform.Find("in").GetComponent<MeshRenderer>().materials;
        materials[0] = selectedMaterial;
        transform.Find("in").GetComponent<MeshRenderer>().materials = materials;

        materials = transform.Find("Axis/out").GetComponent<MeshRenderer>().materials;
        materials[0] = selectedMaterial;
        transform.Find("Axis/out").GetComponent<MeshRenderer>().materials = materials;
    }

    public bool isSelected()
    {
        return bSelect;
    }

    public float getServoAngle()
    {
        Transform Axis = transform.Find("Axis");
        Transform axisForParent = Axis.transform.parent;
        Vector3 forwardForSelf = axisForParent.forward;
        Vector3 upForAxis = Axis.transform.up;
        Vector3 upForSelf = axisForParent.up;
        // Vector3.Angle gives 0 to 180; the sign of the cross product along the parent's forward
        // turns it into a signed angle from -180 to 180.
        float backAngle = Vector3.Angle(upForAxis, upForSelf);
        Vector3 cross = Vector3.Cross(upForAxis, upForSelf);
        backAngle *= Mathf.Sign(Vector3.Dot(cross, forwardForSelf));
        return backAngle;
    }

    //根据舵机的ID设置范围,传入值是个绝对值
    public float setServoAngle(float angle)
    {
        ProjectInfo.ServoInfo si = BLEHandler.getCurProjectInfo().getServoByServoID(mServoID);
        int maxAngle = BLEHandler.getCurProjectInfo().getAngleMax(BLEHandler.getCurProjectInfo().IsAngleUnitDegree);

        //最大值
        angle = angle > maxAngle ? maxAngle : angle;
        // Clamped to ±maxAngle in the project's current unit before any conversion; ADC values are
        // then cast to int and turned into degrees, and the degree value is returned.
        angle = angle < -maxAngle ? -maxAngle : angle;

        Transform Axis = transform.Find("Axis");
        if (si.unitType == ProjectInfo.UnitType.UnitTypeADC)
        {
            angle = ProjectInfo.getDegreeAngleFromADCAngle((int)angle);
        }

        Axis.localRotation = Quaternion.AngleAxis(angle, new Vector3(1f, 0f, 0f));

        return angle;
    }

    public void setServoRotation(Vector3 vRotation)
    {
        Quaternion deltaRotationX = Quaternion.AngleAxis((vRotation.x - mPrevRotation.x), Vector3.right);
        Quaternion deltaRotationY = Quaternion.AngleAxis((vRotation.y - mPrevRotation.y), Vector3.up);
        Quaternion deltaRotationZ = Quaternion.AngleAxis((vRotation.z - mPrevRotation.z), Vector3.forward);
        // Deltas from the last input are composed onto the last stored rotation. At 60 fps and
        // time scale 1, smoothSpeed 1 gives a blend factor near 1, a full step; higher frame rates
        // give a partial step, and Slerp clamps the factor to 1.
        transform.localRotation = Quaternion.Slerp(transform.localRotation,
            mPrevQuaternion * deltaRotationX * deltaRotationY * deltaRotationZ,
            smoothSpeed * Time.smoothDeltaTime * 60 / Time.timeScale);

        mPrevRotation = vRotation;
        // The next call's deltas build on wherever this blend ended, not on the target.
        mPrevQuaternion = transform.localRotation;
    }

    public Vector3 getServoRotation()
    {
        return mPrevRotation;
    }
}
