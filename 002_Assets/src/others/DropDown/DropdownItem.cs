using UnityEngine;

/// <summary>
/// Dropdown item.
/// </summary>
public class DropdownItem : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
