/*
 * Keeps combat units in four columns and places their views in the world: player front and support
 * in 0 and 1, enemy support and front in 2 and 3. Initialize must run before any add or query,
 * because the column lists start null. Each add or removal relays all columns without animation.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Derelicts {
	public class Battlefield : MonoBehaviour {
		public const int NumberOfColumns = 4;
		
		public Vector2 origin;
		public Vector2 lineSize;

		private List<CombatUnit>[] Columns = new List<CombatUnit>[NumberOfColumns];

		public void Initialize() {
			for (int i = 0; i < NumberOfColumns; i++) {
				Columns[i] = new List<CombatUnit>();
			}
		}

		/// <summary>
		/// If another unit here already has this Order, the newcomer's Order becomes the column
		/// count before appending, e.g. 2 when two units are present.
		/// </summary>
		public void AddUnitToColumn(CombatUnit unit, int column) {			
				if (Columns[column].FindIndex(u => u.Order == unit.Order) != -1)
					unit.Order = Columns[column].Count;
				
				Columns[column].Add(unit);
				LayoutColumns(false);
		}

		public void AddUnit(CombatUnit unit) {
			int i = unit.Team == CombatTeam.Player ? 0 : 3;
			AddUnitToColumn(unit, i);
		}

		public void AddSupportUnit(CombatUnit unit) {
			int i = unit.Team == CombatTeam.Player ? 1 : 2;
			AddUnitToColumn(unit, i);
		}

		public void RemoveUnit(CombatUnit unit)
		{
			for (int i = 0; i < NumberOfColumns; i++) {
				if (Columns[i].Contains(unit)) {
					Columns[i].Remove(unit);
					LayoutColumns(false);
					break;
				}
			}
		}

		/// <summary>
		/// Only the first column holding the unit is searched, and an absent unit yields an empty
		/// array.
		/// </summary>
		public CombatUnit[] GetAdjacentUnits(CombatUnit unit, int direction = 0) {
			List<CombatUnit> units = new List<CombatUnit>();

			for (int i = 0; i < NumberOfColumns; i++) {
				int indexInColumn = Columns[i].IndexOf(unit);
				if (indexInColumn != -1) {
					if (direction == -1 || direction == 0) {
						// Get unit behind
						var u = GetUnitInColumn(i, indexInColumn - 1);
						if (u != null) units.Add(u);
					}

					if (direction == 1 || direction == 0) {
						// Get unit in front
						var u = GetUnitInColumn(i, indexInColumn + 1);
						if (u != null) units.Add(u);
					}

					break;
				}
			}

			return units.ToArray();
		}

		public CombatUnit GetUnitInColumn(int columnIndex, int index) {
			List<CombatUnit> column = Columns[columnIndex];

			if (index < 0 || index >= column.Count) {
				return null;
			}

			return column[index];
		}

		public CombatUnit[] GetUnitsInColumn(int columnIndex)
		{
			return Columns[columnIndex].ToArray();
		}

		/// <summary>
		/// Columns 2 and 3 get one extra lineSize.x of gap, so column 1 sits at origin.x+lineSize.x
		/// and column 2 at origin.x+3*lineSize.x.
		/// </summary>
		public Vector3 ColumnBase(int column) {
			Vector3 v = new Vector3(origin.x, 0f, origin.y);
			v.x += column * lineSize.x + (column >= 2 ? lineSize.x : 0f);
			return v;
		}

		public void LayoutColumns(bool animated = false) {
			for (int i = 0; i < NumberOfColumns; i++) {
				if (Columns[i].Count == 0) {
					continue;
				}

				Vector3 pos = ColumnBase(i);
				float z;


				// Fewer than three units are spaced inside the line, e.g. two in a 6-long line sit
				// at 2 and 4. Three or more span it end to end, e.g. three sit at 0, 3 and 6.
				if (Columns[i].Count < 3)
				{
					z = lineSize.y / ((float) Columns[i].Count + 1);
					pos.z += z;
				}
				else
				{
					z = lineSize.y / ((float) Columns[i].Count - 1);
				}


				for (int j = 0; j < Columns[i].Count; j++) {
					CombatUnit cbt = Columns[i][j];

					cbt.View.Move(pos, animated);

					var behaviour = cbt.View.GetComponent<SpriterDotNetUnity.SpriterDotNetBehaviour>();
					if (behaviour != null)
						behaviour.SortingOrder = Columns[i].Count - j - 1;

					if (cbt.Cover != null)
					{
						// Cover sits three quarters of the way toward column 1 (from columns 0 and
						// 2) or toward column 2 (from columns 1 and 3), and 0.25 lower in z.
						int coverLocationIndex = i < 2 ? i + 1 : i - 1;
						var offset = new Vector3((ColumnBase(coverLocationIndex).x - pos.x) * .75f, 0f, -0.25f);
					
						cbt.Cover.Move(pos + offset, animated);
						
						var spriteRenderer = cbt.Cover.GetComponent<SpriteRenderer>();
						if (behaviour != null)
							spriteRenderer.sortingOrder = behaviour.SortingOrder * 100 + behaviour.ChildData.Sprites.Length;
					}
					
					pos.z += z;
				}
			}
		}

	}
}
