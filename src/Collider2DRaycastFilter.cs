/*
 * Limits UI hits on this element to the shape of its 2D collider. The screen point is projected
 * onto the RectTransform's plane and accepted only if the collider contains it.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform), typeof(Collider2D))]
public class Collider2DRaycastFilter : MonoBehaviour, ICanvasRaycastFilter {
	private Collider2D myCollider;
	private RectTransform rectTransform;
	private void Awake() {
		myCollider = GetComponent<Collider2D>();
		rectTransform = GetComponent<RectTransform>();
	}
	public bool IsRaycastLocationValid(Vector2 screenPos,Camera eventCamera) {
		Vector3 worldPoint = Vector3.zero;
		bool hitResult = RectTransformUtility.ScreenPointToWorldPointInRectangle(rectTransform,screenPos,eventCamera,out worldPoint);
		// A point that cannot be projected onto the rectangle's plane is rejected.
		if(hitResult) {
			hitResult = myCollider.OverlapPoint(worldPoint);
		}
		return hitResult;
		}
}
