/*
 * Shows a comic-panel text label: Place sets its text, color and size, starts it at position plus
 * Offset with its height capped, and when Offset is non-zero drifts it further along Offset while
 * fading it out. OnDisable kills both tweens.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Derelicts;

public class ComicPanelText : MonoBehaviour
{
	public Vector2 offsetMultiplierRange;

	public float moveDuration;

	public float fadeDelay;

	public float fadeDuration;

	public float normalSize;

	public float largeSize;

	private TextMeshPro _textMesh;

	private Tweener _positionTweener;

	private Tweener _colorTweener;

	public ComicPanel Panel { get; set; }

	public Vector3 Offset { get; set; }

	private void Awake()
	{
		_textMesh = GetComponent<TextMeshPro>();
	}

	private void OnDisable()
	{
		if (_positionTweener != null)
		{
			_positionTweener.Kill();
			_positionTweener = null;
		}
		if (_colorTweener != null)
		{
			_colorTweener.Kill();
			_colorTweener = null;
		}
	}

	public void Place(string text, Color color, Vector3 position)
	{
		_textMesh.text = text;
		_textMesh.color = color;
		_textMesh.fontSize = (Panel.IsAreaPanel ? largeSize : normalSize);
		Camera camera = Panel.UnitCamera.Camera;
		// Half the view height at the panel is distance × tan(fov/2); the start may rise at most
		// 60% of it, e.g. distance 10 and fov 60 give 5.77, a cap of 3.46.
		float cameraDistance = (camera.transform.position - Panel.BasePosition).magnitude;
		float halfViewHeight = cameraDistance * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
		Vector3 topLimit = Panel.BasePosition + base.transform.up * halfViewHeight * 0.6f;
		Vector3 startPosition = position + Offset;
		startPosition.y = Mathf.Min(startPosition.y, topLimit.y);
		base.transform.position = startPosition;
		if (Offset != Vector3.zero)
		{
			_positionTweener = base.transform.DOMove(startPosition + Offset * UnityEngine.Random.Range(offsetMultiplierRange.x, offsetMultiplierRange.y), moveDuration).SetEase(Ease.OutQuad);
			_colorTweener = _textMesh.DOFade(0f, fadeDuration).SetDelay(fadeDelay);
		}
	}
}
