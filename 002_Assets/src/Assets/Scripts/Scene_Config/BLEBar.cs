using UnityEngine;

using UnityEngine.UI;

public class BLEBar : MonoBehaviour
{
    public string uuid = string.Empty;
	// Use this for initialization    
	void Start()
	{
		Debug.Log("");
	}
	// Update is called once per frame    
	void Update()
	{
	}

	/// <summary>
	/// A button that is not interactable marks a connected device, so a click disconnects it and
	/// re-enables the button; otherwise it connects to uuid.
	/// </summary>
	public void onClick()
	{
		//点击之后，如果已经配对了，就此处显示为断开，如果没配对就显示为连接。 然后配对操作。
		if (!gameObject.GetComponent<Button>().IsInteractable())
		{
			Debug.Log("已经连接,选择断开");
			BLE.Manager.BLEScript.getInstance().disconnect(uuid);
			gameObject.GetComponent<Button>().interactable = true;
		}
		else
		{
			Debug.Log("已断开，进行连接");
			BLE.Manager.BLEScript.getInstance().connect(uuid);
		}
	}
}
