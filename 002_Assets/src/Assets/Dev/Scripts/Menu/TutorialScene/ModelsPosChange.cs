/*
 * Lets an item in the macro editor be pressed, held for 0.75 s, then dragged sideways. On release
 * it deletes itself if it is over "Btn_Delete", or returns to its old parent and position. The
 * scroll view's horizontal scrolling is off from press to release. Drag is set by a coroutine, and
 * Delete by the trigger callbacks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ModelsPosChange : MonoBehaviour
{
    private bool Delete = false;
    private bool Drag = false;
    public int mValue;
    public int mType = -1;
    private Vector3 DefaultPos;
    private Vector3 screenSpace;
    private Vector3 offset;
    private ScrollRect SR;
    private Transform Parent;

    void Start()
    {
        SR = GameObject.Find("Canvas/Canvas_EditMacro/Board/Scroll View").GetComponent<ScrollRect>();
    }

    private void OnMouseDown()
    {
        Debug.Log("down");
        // Drag becomes true only after the coroutine has waited 0.75 s. Leaving the collider
        // earlier stops the coroutine.
        StartCoroutine("OnMouseDownCheck");
        DefaultPos = this.transform.localPosition;
        SR.horizontal = false;
        Parent = this.transform.parent;
        // The item is moved under Board while dragged. Parent and DefaultPos are kept so OnMouseUp
        // can put it back.
        transform.SetParent(GameObject.Find("Canvas/Canvas_EditMacro/Board").transform);
        screenSpace = Camera.main.WorldToScreenPoint(transform.position);
        // offset keeps the grab point under the pointer, and screenSpace.z keeps the item's depth.
        offset = transform.position 
            - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenSpace.z));
    }

    private IEnumerator OnMouseDownCheck()
    {
        Drag = false;
        yield return new WaitForSeconds(0.75f);
        Drag = true;
    }

    private void OnMouseDrag()
    {
        if (!Drag)
            return;
        Debug.Log("drag");
        Vector3 curScreenPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenSpace.z);
        Vector3 curPosition = Camera.main.ScreenToWorldPoint(curScreenPos) + offset;
        // Only x follows the pointer; y stays fixed.
        curPosition.y = this.transform.position.y;
        transform.position = curPosition;        
    }

    private void OnMouseUp()
    {
        SR.horizontal = true;
        if (Delete)
        {
            Debug.Log("删除动作／延时／子巨集");
            // Destroy takes effect at the end of the frame, so the "num" text can still be read on
            // the next line. int.Parse throws if that text is not an integer.
            GameObject.Destroy(this.gameObject);
            int iMacroID = int.Parse(this.transform.Find("num").GetComponent<UnityEngine.UI.Text>().text);
            GameObject.Find("Canvas").GetComponent<EditMacro>().ScrollViewDelete_EditMacros(iMacroID);
        }
        else
        {
            this.transform.SetParent(Parent);
            this.transform.localPosition = DefaultPos;
        }
    }

    private void OnMouseExit()
    {
        StopCoroutine("OnMouseDownCheck");
        Drag = false;
    }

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
