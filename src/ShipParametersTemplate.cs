/*
 * Turns designer-set ship generation settings into a ShipParameters object through GetParameters.
 * When a grid text asset is assigned, its text is deserialized with SharpSerializer into a Map.
 * Every tile's position becomes a grid position, and the first tag of each tagged tile becomes a
 * piece-set override for that position. Clone builds a new instance with the same values and fresh
 * copies of the tag and quest-recipe arrays.
 */
using Polenter.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Derelicts
{
    public class ShipParametersTemplate : ScriptableObject
    {
        public ShipOutlineParameters outlineParameters;

        [Header("Grid Ships")]
        public TextAsset grid;
        /// <summary>
        /// Percentages run from 0 to 100, not 0 to 1.
        /// </summary>
        [Range(0f, 100f)]
        public float emptySquarePercentage;
        [Range(0f, 100f)]
        public float overridePieceSetPercentage;
        public string pieceSet;
        public int pieceSize;
        public string[] defaultTags;

        [Header("Other Ships")]
        [Range(0f, 100f)]
        public float minimumFillPercentage;
        public int maxOverlapTiles;
        public int maxAdjacentTiles;

        [Header("Enemies and Loot")]
        [Range(0f, 2f)]
        public float enemySpawnDensity = 1f;
        [Range(0f, 2f)]
        public float lootSpawnDensity = 1f;
        public int shipLevel = 1;
        public string lootTable;

        [Header("Quests")]
        [AssetPath.Attribute(typeof(TextAsset))]
        public string[] questRecipes;

        public ShipParameters GetParameters()
        {
            var parameters = new ShipParameters();

            parameters.OutlineParameters = outlineParameters;

            if (grid != null)
            {
                var overrides = new List<ShipParameters.GridPieceOverride>();

                var serializer = new SharpSerializer();
                using (MemoryStream ms = new MemoryStream())
                {
                    // The text is written into a memory stream, flushed and rewound to position 0,
                    // because Deserialize reads from the stream's current position.
                    var writer = new StreamWriter(ms);
                    writer.Write(grid.text);
                    writer.Flush();
                    ms.Position = 0;

                    // The cast throws if the grid text does not deserialize to a Map.
                    Map map = (Map)serializer.Deserialize(ms);
                    var positions = new List<Vector2i>();
                    foreach (MapTile tile in map.Tiles)
                    {
                        positions.Add(tile.Position);
                        // Only the first tag is used. Untagged tiles still add their position but
                        // no override.
                        if ((tile.Tags != null) && (tile.Tags.Length > 0))
                        {
                            overrides.Add(new ShipParameters.GridPieceOverride
                            {
                                position = tile.Position,
                                pieceSet = tile.Tags[0]
                            });
                        }
                    }

                    // When grid is null, GridOverrides and GridPositions keep whatever
                    // ShipParameters starts with.
                    parameters.GridOverrides = overrides.ToArray();
                    parameters.GridPositions = positions.ToArray();
                }
            }

            parameters.EmptySquarePercentage = emptySquarePercentage;
            parameters.GridOverridePercentage = overridePieceSetPercentage;
            parameters.PieceSet = pieceSet;
            parameters.PieceSize = pieceSize;
            // defaultTags is passed as the same array, while quest recipes get a copy below.
            parameters.DefaultTags = defaultTags;

            parameters.MinimumFillPercentage = minimumFillPercentage;
            parameters.MaxOverlapTiles = maxOverlapTiles;
            parameters.MaxAdjacentTiles = maxAdjacentTiles;

            parameters.EnemySpawnDensity = enemySpawnDensity;
            parameters.LootSpawnDensity = lootSpawnDensity;
            parameters.ShipLevel = shipLevel;
            parameters.LootTable = lootTable;

            if (questRecipes != null)
            {
                // The copy keeps later changes to the returned paths from changing this asset's
                // array.
                parameters.QuestRecipePaths = new string[questRecipes.Length];
                Array.Copy(questRecipes, parameters.QuestRecipePaths, questRecipes.Length);
            }

            return parameters;
        }

        public ShipParametersTemplate Clone()
        {
            // CreateInstance gives an in-memory instance that is not saved as an asset.
            var clone = CreateInstance<ShipParametersTemplate>();
            // The grid asset and the outline parameters are assigned by reference, not duplicated.
            clone.outlineParameters = outlineParameters;
            clone.grid = grid;
            clone.emptySquarePercentage = emptySquarePercentage;
            clone.overridePieceSetPercentage = overridePieceSetPercentage;
            clone.pieceSet = pieceSet;
            clone.pieceSize = pieceSize;
            // A null array stays null in the clone.
            if (defaultTags != null)
            {
                clone.defaultTags = new string[defaultTags.Length];
                Array.Copy(defaultTags, clone.defaultTags, defaultTags.Length);
            }
            clone.minimumFillPercentage = minimumFillPercentage;
            clone.maxOverlapTiles = maxOverlapTiles;
            clone.maxAdjacentTiles = maxAdjacentTiles;
            clone.enemySpawnDensity = enemySpawnDensity;
            clone.lootSpawnDensity = lootSpawnDensity;
            clone.shipLevel = shipLevel;
            clone.lootTable = lootTable;
            if (questRecipes != null)
            {
                clone.questRecipes = new string[questRecipes.Length];
                Array.Copy(questRecipes, clone.questRecipes, questRecipes.Length);
            }
            return clone;
        }
    }
}
