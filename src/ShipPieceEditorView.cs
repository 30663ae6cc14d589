/*
 * Runs in edit mode as well. Each time the component is enabled, it makes a new empty Map, passes
 * it to the required TileMapView, and exposes it read-only.
 */
using UnityEngine;

namespace Derelicts {
    [RequireComponent(typeof(TileMapView))]
    [ExecuteInEditMode]
    public class ShipPieceEditorView : MonoBehaviour {
        private TileMapView _mapView;
        private Map _map;

        public Map Map {
            get {
                return _map;
            }
        }

        void OnEnable() {
            _mapView = GetComponent<TileMapView>();
            _map = new Map();
            _mapView.SetMap(_map);
        }
    }
}
