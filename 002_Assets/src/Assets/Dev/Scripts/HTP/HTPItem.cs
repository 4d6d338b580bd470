/*
 * Shows or hides a help element depending on whether a PublicInterface ancestor exists and allows
 * it. If there is no such ancestor, the element is hidden. Every showItem call also refreshes the
 * element's text language and stops its image and text from catching pointer input.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HTP
{
    public class HTPItem : MonoBehaviour
    {
        public Transform mParent;
        public string mTextID = string.Empty;

        private void Awake()
        {
            PublicInterface mPublicPanel = transform.GetComponentInParent<PublicInterface>();
            if (mPublicPanel == null)
            {
                Debug.Log("没有  PublicInterface");
            }
            else
            {
                showItem(mPublicPanel.canShowHTP());
            }
            // mParent is recorded after the visibility check, so it has no effect on it.
            mParent = transform.parent;
            if (mPublicPanel == null)
                showItem(false);
        }

        void Start()
        {
            
        }

        public void showItem(bool bShow)
        {
            transform.GetComponentInChildren<TextManager>(true).updateLanguage();
            gameObject.SetActive(bShow);
            // Only the first Image and the first Text found under this object, inactive ones
            // included, get raycastTarget cleared.
            transform.GetComponentInChildren<Image>(true).raycastTarget = false;
            transform.GetComponentInChildren<Text>(true).raycastTarget = false;
        }
    }
}
