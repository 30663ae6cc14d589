/*
 * A yes/no dialog whose text properties write straight to its labels. Show stores a callback and
 * fades in, and each button plays a sound, passes true or false to that callback, then fades out.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
public class ConfirmDialog : MonoBehaviour
{
	public TextMeshProUGUI title;
	public TextMeshProUGUI details;
	public TextMeshProUGUI cancelText;
	public TextMeshProUGUI confirmText;
	
	private Action<bool> _callback;

	public string Title { 
		get => title.text;
		set => title.text = value;
	}

	public string Details
	{
		get => details.text;
		set => details.text = value;
	}

	public string CancelButtonText
	{
		get => cancelText.text;
		set => cancelText.text = value;
	}

	public string ConfirmButtonText
	{
		get => confirmText.text;
		set => confirmText.text = value;
	}

	public void Show(Action<bool> callback)
	{
		_callback = callback;
		GetComponent<PanelFader>().Show(true);
	}

	/// <summary>
	/// Fades out without invoking the callback, so the caller gets no answer.
	/// </summary>
	public void Hide()
	{
		GetComponent<PanelFader>().Show(false);
	}

	public void OnCancelButton()
	{
		AudioManager.PlayUISound("Cancel");
		_callback?.Invoke(false);
		GetComponent<PanelFader>().Show(false);
	}

	public void OnConfirmButton()
	{
		AudioManager.PlayUISound("Confirm");
		_callback?.Invoke(true);
		GetComponent<PanelFader>().Show(false);
	}
}
}
