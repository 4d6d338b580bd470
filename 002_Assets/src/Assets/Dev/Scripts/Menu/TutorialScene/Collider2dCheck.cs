/*
 * Delete is true while a 2D trigger named exactly "Btn_Delete" overlaps this object, and false
 * after it leaves.
 */
using UnityEngine;

public class Collider2dCheck : MonoBehaviour
{
    public bool Delete = false;

    private void OnTriggerEnter2D(Collider2D GetHitObj)
    {
        Debug.Log(GetHitObj.name + ", enter");
        if (string.Compare(GetHitObj.name, "Btn_Delete") == 0)
            Delete = true;
    }

    private void OnTriggerExit2D(Collider2D GetHitObj)
    {
        Debug.Log(GetHitObj.name + ", exit");
        if (string.Compare(GetHitObj.name, "Btn_Delete") == 0)
            Delete = false;
    }
}
