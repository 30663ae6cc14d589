/*
 * Loading-screen object that also boots the main flow. If no GameSceneManager exists at Start, it
 * additively loads the scene at build index 1. ShowLoadingScreen shows the screen at once or fades
 * it out over one second and then deactivates it with its camera.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Derelicts
{
	public class LoadingScene : MonoBehaviour
	{
		public GameObject loadingCamera;

		private void Awake()
		{
			_loadingScreenGroup = GetComponent<CanvasGroup>();
		}

		private void Start()
		{
			if (!GameSceneManager.HasInstance)
			{
				SceneManager.LoadScene(1, LoadSceneMode.Additive);
			}
		}

		public void ShowLoadingScreen(bool show)
		{
			if (show)
			{
				this.gameObject.SetActive(true);
				loadingCamera.SetActive(true);
				// Stops any running fade-out, whose completion would otherwise deactivate the
				// screen just shown.
				_loadingScreenGroup.DOKill();
				_loadingScreenGroup.alpha = 1;
			}
			else
			{
				_loadingScreenGroup.DOFade(0f, 1).OnComplete(() =>
				{
					loadingCamera.SetActive(false);
					this.gameObject.SetActive(false);
				});
			}
		}

		private CanvasGroup _loadingScreenGroup;
	}
}
