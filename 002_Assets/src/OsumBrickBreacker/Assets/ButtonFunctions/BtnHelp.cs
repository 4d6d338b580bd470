/*
 * Makes this object's Button call showHTP on a PublicInterface above it when clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class BtnHelp : MonoBehaviour
{

    private void Start()
    {
        transform.GetComponent<Button>().onClick.AddListener(delegate ()
        {
            // The parent search runs on every click, starting with this object itself.
            transform.GetComponentInParent<PublicInterface>().showHTP();
            
        });

    }
}
