using UnityEngine;
using UnityEngine.UI;
using System;
using System.Xml.Serialization;
using System.Linq;

namespace Derelicts
{
/// <summary>
/// Generator of a scene's backround and foreground.
/// </summary>
[ExecuteInEditMode]
public class SceneGenerator : MonoBehaviour
{
    // Cameras
    public Camera backgroundCamera;
    public Camera foregroundCamera;

    // Prefab for sprite container
    public GameObject spritePrefab;

    // Number of scene layers
    public const int NumLayers = 5;

    // Container parents for each layer
    private Transform[] _layerParents;

    // Cached assets for each layer
    private SceneAsset[][] _assets;

    // Cached list of tags
    private string[] _tags;

    public string[] Tags { get { return _tags;  } }

    // For random numbers
    private System.Random _random;

    void Awake() {
        Initialize();
    }

    void OnEnable() {
        Initialize();
    }

    void Reset() {
        Initialize();
    }

    /// <summary>
    /// Grab all the needed references and do start-up stuff.
    /// </summary>
    private void Initialize() {
        if (!Database.HasInstance()) {
            DatabaseManager.Load();
        }

        // Create layer parents if they don't exist already
        _layerParents = new Transform[NumLayers];
        for (var i = 0; i < NumLayers; i++) {
            var layerName = String.Format("Layer {0}", i + 1);
            var layerContainer = transform.Find(layerName);
            if (layerContainer != null) {
                _layerParents[i] = layerContainer;
            } else {
                // Create game object for the layer
                layerContainer = new GameObject(layerName).transform;
                layerContainer.SetParent(transform, false);
                _layerParents[i] = layerContainer;
            }
        }

        // Initialize the asset array
        _assets = new SceneAsset[NumLayers][];
        for (var i = 0; i < NumLayers; i++) {
            _assets[i] = new SceneAsset[0];
        }        
    }

    /// <summary>
    /// Turn visibility of this scene generator.
    /// </summary>
    public void Show() {
        backgroundCamera.enabled = true;
        foregroundCamera.enabled = true;
    }

    public void Hide() {
        backgroundCamera.enabled = false;
        foregroundCamera.enabled = false;
    }

    public SceneAsset[] GetAssetsForLayer(int layer) {
        if (_assets != null)
            return _assets[layer];
        return null;
    }

    public void Generate(string[] tags, int seed = -1) {
        if (seed != -1) {
            _random = new System.Random(seed);
        }
        else if (_random == null) {
            _random = new System.Random();
        }

        _tags = tags;

        // Pick a random background for each layer
        for (var layer = 0; layer < NumLayers; layer++) {
            Generate(layer, _tags);
        }
    }

    /// <summary>
    /// Generate a random layer.
    /// </summary>
    public void Generate(int layer, string[] tags) {
        var allLists = Database.Instance.GetEntries<SceneAsset>();
        var options = allLists.Where(a => a.Layer == layer + 1).ToArray();
        // Filter to tags
        if (tags != null && tags.Length > 0) {
            options = options.Where(a => a.MatchesTags(tags)).ToArray();
        }

        if (options == null || options.Length == 0)
        {
            ClearLayer(layer);
            return;
        }

        int index;
        // Upper layers have more variable randomization and details in them
        if (layer > 2) {
            // We need to encode the chance to not have somethign, so allow an out-of-bounds index
            index = _random.Next(options.Length + 1);
            if (index == options.Length)
            {
                ClearLayer(layer);
                return;
            }
        }
        else {
            index = _random.Next(options.Length);
        }

        SetLayer(layer, options[index]);
    }

    /// <summary>
    /// Place a sprite in a layer.
    /// </summary>
    public SpriteRenderer SetLayer(int layer, SceneAsset asset) {
        if (_random == null) {
            _random = new System.Random();
        }

        ClearLayer(layer);

        var obj = Instantiate(spritePrefab);
        obj.transform.SetParent(_layerParents[layer], false);

        var sprite = Resources.Load<Sprite>(asset.GetResourcePath());
        var spriteRenderer = obj.GetComponent<SpriteRenderer>();
        spriteRenderer.sprite = sprite;
        if (layer == 4)
        {
            obj.layer = LayerMask.NameToLayer("SceneForeground");
        }
        spriteRenderer.sortingOrder = layer;

        // Calculate orthographic bounds for camera
        var orthographicWidth = backgroundCamera.orthographicSize * backgroundCamera.aspect * 2;
        var orthographicHeight = backgroundCamera.orthographicSize * 2;

        var finalPosition = Vector3.zero;
        var anchorX = asset.AnchorX[_random.Next(asset.AnchorX.Length)];
        var anchorY = asset.AnchorY[_random.Next(asset.AnchorY.Length)];

        // Calculate a position based on anchors
        switch (anchorX) {
            case SceneAsset.Anchor.Left: 
                finalPosition.x = -(orthographicWidth * 0.5f - spriteRenderer.bounds.extents.x);
                break;

            case SceneAsset.Anchor.Center:
                finalPosition.x = 0;
                break;

            case SceneAsset.Anchor.Right:
                finalPosition.x = (orthographicWidth * 0.5f - spriteRenderer.bounds.extents.x);
                spriteRenderer.flipX = true;
                break;
            
            case SceneAsset.Anchor.Fixed:
            {
                finalPosition.x = -(orthographicWidth * 0.5f) + (orthographicWidth * asset.FixedPosition.x);
                break;
            }
        }

        switch (anchorY) {
            
            case SceneAsset.Anchor.Top:
                finalPosition.y = (orthographicHeight * 0.5f - spriteRenderer.bounds.extents.y);
                break;
            
            case SceneAsset.Anchor.Center:
                finalPosition.y = 0;
                break;
            
            case SceneAsset.Anchor.Bottom:
                finalPosition.y = -(orthographicHeight * 0.5f - spriteRenderer.bounds.extents.y);
                break;
            
            case SceneAsset.Anchor.Fixed:
            {
                finalPosition.y = -(orthographicHeight * 0.5f) + (orthographicHeight * asset.FixedPosition.y);
                break;
            }
            
        }

        obj.transform.position = finalPosition;

        _assets[layer] = new SceneAsset[] { asset };

        return spriteRenderer;
    }

    private void ClearLayer(int layer)
    {
        var container = _layerParents[layer];
        for (var i = container.childCount - 1; i >= 0; i--)
        {
            if (Application.isPlaying)
                Destroy(container.GetChild(i).gameObject);
            else
                DestroyImmediate(container.GetChild(i).gameObject);
        }
        _assets[layer] = new SceneAsset[0];
    }
}
}
