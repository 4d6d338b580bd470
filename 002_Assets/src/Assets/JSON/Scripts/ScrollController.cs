/*
 * Lets a press on a ScrollRect reach this object's OnMouse callbacks without moving the content.
 * Scrolling is switched off on press and restored once the pointer moves more than 30 pixels or is
 * released. A BoxCollider2D sized to the first child's rect makes those callbacks fire.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollController : MonoBehaviour {
	private Vector3 StartPos = Vector3.zero;
	/// <summary>
	/// Horizontal (index 0) and vertical (index 1) flags saved on press, so release restores the
	/// ScrollRect's own settings.
	/// </summary>
	private bool[] Scrollable = new bool[2];

	private void Start()
	{
		SetCollider2d();
	}

	private void SetCollider2d()
	{
		var _collider = gameObject.GetComponent<BoxCollider2D>();
		if (_collider == null) {
			_collider = gameObject.AddComponent<BoxCollider2D>();
		}

		// Needs at least one child; the size is taken once at Start and does not follow later
		// resizes.
		_collider.size = transform.GetChild(0).GetComponent<RectTransform>().rect.size;
	}

	private void OnMouseDown()
	{
		StartPos = Input.mousePosition;
		Scrollable[0] = transform.GetComponent<ScrollRect>().horizontal;
		Scrollable[1] = transform.GetComponent<ScrollRect>().vertical;

		transform.GetComponent<ScrollRect>().horizontal = false;
		transform.GetComponent<ScrollRect>().vertical = false;
	}

	private void OnMouseDrag()
	{
		var _dist = (Input.mousePosition - StartPos).magnitude;
		// 当移动的距离大于30才恢复滚动
		if (_dist > 30)
		{
			transform.GetComponent<ScrollRect>().horizontal = Scrollable[0];
			transform.GetComponent<ScrollRect>().vertical = Scrollable[1];
		}
	}

	private void OnMouseUp()
	{
		transform.GetComponent<ScrollRect>().horizontal = Scrollable[0];
		transform.GetComponent<ScrollRect>().vertical = Scrollable[1];
	}
}
