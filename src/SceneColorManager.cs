using UnityEngine;


namespace Derelicts
{
/// <summary>
/// Scene manager to keep color theme of the screen in sync with ship colors.
/// </summary>
public class SceneColorManager : MonoBehaviour {

    // Color Theme data
    public ShipColorThemes colorThemes;

    void Start() {
        GameSceneManager.Instance.OnSceneTransitionStarted += OnSceneTransition;
    }

    void OnDestroy() {
        if (GameSceneManager.HasInstance)
            GameSceneManager.Instance.OnSceneTransitionStarted -= OnSceneTransition;
    }

    void OnSceneTransition(ActiveScene toScene) {
        if (toScene == ActiveScene.Combat || toScene == ActiveScene.Room)
        {
            UpdateColorTheme(CombatUIManager.Instance.BattlefieldFXCamera);
        }
        else
        {
            UpdateColorTheme(CombatUIManager.Instance.BattlefieldFXCamera, "Normal");
        }
    }

    /// <summary>
    /// Determine the custom color theme we should have for the screen at this moment.
    /// </summary>
    public void UpdateColorTheme(Camera cam, string overrideTheme = null) {
        // Find color correction script on the camera
        var colorCorrection = cam.GetComponent<UnityStandardAssets.ImageEffects.ColorCorrectionCurves>();
        if (colorCorrection == null)
            return;

        // Try to find the most applicable preset, starting with the override
        var presetName = "Normal";
        if (!string.IsNullOrEmpty(overrideTheme)) {
            presetName = overrideTheme;
        }
        else {
            // If there's not current ship, assume normal palette
            if (GameManager.Instance.CurrentShip != null && !string.IsNullOrEmpty(GameManager.Instance.CurrentShip.ColorTheme)) {
                presetName = GameManager.Instance.CurrentShip.ColorTheme;
            }

            if (GameManager.Player != null && GameManager.Player.CurrentTile != null)
            {
                var tile = GameManager.Player.CurrentTile;
                foreach (var piece in tile.ConnectedPieces) {
                    if (!string.IsNullOrEmpty(piece.ColorTheme)) {
                        presetName = piece.ColorTheme;
                    }
                }
            }
        }

        // Apply settings on the color theme
        var colorTheme = colorThemes.GetTheme(presetName);
        colorCorrection.saturation = colorTheme.saturation;
        colorCorrection.redChannel = colorTheme.red;
        colorCorrection.greenChannel = colorTheme.green;
        colorCorrection.blueChannel = colorTheme.blue;
        colorCorrection.UpdateParameters();
    }
}
}
