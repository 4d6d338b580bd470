using UnityEngine;
using UnityEngine.SceneManagement;

public class Logo : MonoBehaviour
{
    // Start is called before the frame
    private void Start()
    {
        // Only forwards to the Menu scene on its first frame. "Menu" must be in the build scene
        // list.
        SceneManager.LoadScene("Menu");
    }

    // Update is called once per frame
    private void Update()
    {
    }
}
