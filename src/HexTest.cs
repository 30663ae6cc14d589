/*
 * Runs when the component is enabled, also in the editor because of ExecuteInEditMode. It builds a
 * HexMap with six tiles, hands it to the HexMesh on the same object, and colours four of those
 * tiles.
 */
using UnityEngine;

namespace Derelicts
{
    /// <summary>
    /// With this attribute, OnEnable also runs in edit mode, so the sample map shows up without
    /// entering play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class HexTest : MonoBehaviour
    {
        void OnEnable()
        {
            var mesh = GetComponent<HexMesh>();
            var map = new HexMap();

            mesh.Map = map;

            map.SetTile(new Vector2i(0, 0), new MapTile { Color = Color.red });
            map.SetTile(new Vector2i(1, 0), new MapTile { });
            map.SetTile(new Vector2i(0, 1), new MapTile { });
            map.SetTile(new Vector2i(1, 1), new MapTile { });
            map.SetTile(new Vector2i(2, 1), new MapTile { });
            map.SetTile(new Vector2i(1, -1), new MapTile { });

            map.GetTile(new Vector2i(1, 1)).Color = Color.green;
            map.GetTile(new Vector2i(2, 1)).Color = Color.cyan;
            map.GetTile(new Vector2i(1, -1)).Color = Color.yellow;
        }
    }
}
