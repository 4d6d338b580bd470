/*
 * At Start, resizes the BoxCollider2D on this object to the screen scaled to a height of 720
 * units, minus the margins mTop, mRight, mBottom and mLeft.
 */
using UnityEngine;

public class TouchCollider : MonoBehaviour {
    public int mTop;
    public int mRight;
    public int mBottom;
    public int mLeft;
    private int staticHeight = 720;
	// Use this for initialization
	void Start () 
    {
        // 计算出修正的尺寸
        float screenWidth = Screen.width;
        float screenHeight = Screen.height;
        // Example: on a 1920x1080 screen, fixRateY is 720/1080, so the width becomes 1280. With
        // mLeft 100 and mRight 0, size.x is 1180 and offset.x is 50, so the left edge sits 100
        // inside the screen.
        float fixRateY = staticHeight / screenHeight;
        screenWidth = fixRateY * screenWidth;
        screenHeight = staticHeight;
        // 获取组件尺寸参数
        BoxCollider2D collider = gameObject.GetComponent<BoxCollider2D>();
        Vector2 size = collider.size;
        Vector2 offset = collider.offset;
        // 设置新的大小尺寸
        size.x = screenWidth - mLeft - mRight;
        size.y = screenHeight - mTop - mBottom;
        offset.x = (mLeft - mRight) / 2f;
        offset.y = (mBottom - mTop) / 2f;
        collider.size = size;
        collider.offset = offset;
    }
}
