/*
 * Builds a random closed hull curve and turns it into grid tiles. Generate puts start and end
 * points on the x axis and random control points above and below, joins them into a closed
 * Catmull-Rom spline plus separate upper and lower splines, then calls GatherHullTiles. That
 * method samples the closed spline, marks tiles the sampled polyline crosses as border tiles, and
 * tests the other tiles in its bounding box by ray parity. Inside tiles become HullTiles, the area
 * that piece placement may use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Derelicts
{
	[Serializable]
	public class ShipOutlineParameters
	{
		public float minWidth;
		public float maxWidth;
		public float minHeight;
		public float maxHeight;
		/// <summary>
		/// Fractions of the width by which the control point span may reach past each end point.
		/// </summary>
		public float leftStretchFactor;
		public float rightStretchFactor;
		public bool horizontalSymmetry;
		public bool verticalSymmetry;
		/// <summary>
		/// Passed to int Random.Range, so the max is exclusive: 3 and 6 give 3 to 5 points per
		/// surface.
		/// </summary>
		public int minControlPoints;
		public int maxControlPoints;
		[Range(0, 1)]
		public float smoothness;
	}
	
	public class ShipOutline
	{
		public ShipOutlineParameters Parameters { get; private set; }
		public CatmullRomSpline HullSpline { get; private set; }
		public CatmullRomSpline UpperHullSpline { get; private set; }
		public CatmullRomSpline LowerHullSpline { get; private set; }
		/// <summary>
		/// HullTiles and BorderTiles never share a tile: a tile the sampled curve crosses is a
		/// border tile only.
		/// </summary>
		public List<Vector2i> HullTiles { get; private set; }
		public List<Vector2i> BorderTiles { get; private set; }

		/// <summary>
		/// TopLeft holds the smallest x and largest y of hull tiles, BottomRight the largest x and
		/// smallest y.
		/// </summary>
		public Vector2i TopLeft { get; private set; }
		public Vector2i BottomRight { get; private set; }

		public void Generate(ShipOutlineParameters parameters)
		{
			Parameters = parameters;

			var width = UnityEngine.Random.Range(Parameters.minWidth, Parameters.maxWidth);
			
			var startPoint = new Vector2(-width / 2, 0);
			var upperControlPoints = new List<Vector2>();
			
			var endPoint = new Vector2(width / 2, 0);
			var lowerControlPoints = new List<Vector2>();

			var points = new List<Vector2>();
			var upperPoints = new List<Vector2>();
			var lowerPoints = new List<Vector2>();
			
			upperPoints.Add(startPoint);
			lowerPoints.Add(startPoint);

			// Upper surface
			int upperControlNum = UnityEngine.Random.Range(Parameters.minControlPoints, Parameters.maxControlPoints);
			int lowerControlNum = UnityEngine.Random.Range(Parameters.minControlPoints, Parameters.maxControlPoints);

			float leftStretch = -width / 2 - UnityEngine.Random.Range(0, Parameters.leftStretchFactor * width);
			float rightStretch = width / 2 + UnityEngine.Random.Range(0, Parameters.rightStretchFactor * width);
			float controlWidth = rightStretch - leftStretch;
			// Control points spread evenly across the stretched span: width 20 with no stretch and
			// 3 points gives sections of 5, so x lands near -5, 0 and 5, each jittered by up to a
			// quarter section.
			float sectionWidth = controlWidth / (upperControlNum + 1);
			
			for (int i = 1; i <= upperControlNum; i++)
			{
				float cx = leftStretch + i * sectionWidth + UnityEngine.Random.Range(-sectionWidth / 4, sectionWidth / 4);
				Vector2 control = new Vector2(cx, UnityEngine.Random.Range(Parameters.minHeight, Parameters.maxHeight));
				upperControlPoints.Add(control);
			}

			upperPoints.AddRange(upperControlPoints);
			upperPoints.Add(endPoint);

			// With vertical symmetry the upper control points are mirrored across the x axis, and
			// lowerControlNum is not used.
			if (parameters.verticalSymmetry) {
				for (int i = 1; i < upperPoints.Count - 1; i++) {
					lowerControlPoints.Add(new Vector2(upperPoints[i].x, -upperPoints[i].y));
				}
			}
			else {
				// Lower surface
				leftStretch = -width / 2 - UnityEngine.Random.Range(0, Parameters.leftStretchFactor * width);
				rightStretch = width / 2 + UnityEngine.Random.Range(0, Parameters.rightStretchFactor * width);
				controlWidth = rightStretch - leftStretch;
				sectionWidth = controlWidth / (lowerControlNum + 1);
				
				for (int i = 1; i <= lowerControlNum; i++)
				{
					float cx = leftStretch + i * sectionWidth + UnityEngine.Random.Range(-sectionWidth / 3, sectionWidth / 3);
					// Lower points use a wider jitter of a third of a section, with heights
					// between -maxHeight and -minHeight.
					Vector2 control = new Vector2(cx, UnityEngine.Random.Range(-Parameters.minHeight, -Parameters.maxHeight));
					lowerControlPoints.Add(control);
				}
			}

			lowerPoints.AddRange(lowerControlPoints);
			
			// Add upper surface and lower surface in reverse
			// to create a closed spline
			points.AddRange(upperPoints);
			// The reverse walk stops before index 0 so the start point is not repeated; the closed
			// spline joins back to it.
			for (int i = lowerPoints.Count - 1; i > 0; i--)
				points.Add(lowerPoints[i]);
			// The end point is added only after the closed list is built, so it appears there once
			// but still ends the lower spline.
			lowerPoints.Add(endPoint);

			HullSpline = new CatmullRomSpline(points, true);

			// Also save upper and lower points as separate splines
			UpperHullSpline = new CatmullRomSpline(upperPoints, false);
			LowerHullSpline = new CatmullRomSpline(lowerPoints, false);

			GatherHullTiles();
		}

		public List<Vector2> GetHullPoints()
		{
			// Smoothness 0 gives 1, and 1 gives 11.
			float div = Parameters.smoothness * 10 + 1;

			return HullSpline.GetPoints(div);
		}

		void GatherHullTiles()
		{
			var topLeft = new Vector2i(1000000, -1000000);
			var bottomRight = new Vector2i(-1000000, 1000000);

			HullTiles = new List<Vector2i>();

			var points = GetHullPoints();
			
			// A default Bounds is a zero-size box at the origin, so the scanned range always
			// includes (0, 0).
			var bounds = new Bounds();
			HashSet<Vector2i> borderTiles = new HashSet<Vector2i>();
			
			foreach (var p in points)
				bounds.Encapsulate(p);

			// Flooring both corners gives the inclusive tile range that covers every sampled
			// point.
			var minTile = new Vector2i(Mathf.FloorToInt(bounds.min.x), Mathf.FloorToInt(bounds.min.y));
			var maxTile = new Vector2i(Mathf.FloorToInt(bounds.max.x), Mathf.FloorToInt(bounds.max.y));
			for (int x = minTile.x; x <= maxTile.x; ++x)
            {
                for (int y = minTile.y; y <= maxTile.y; ++y)
                {
					Vector2i tile = new Vector2i(x, y);
					if (borderTiles.Contains(tile)) continue;

					// Check if spline intersects this tile
					if (SplineIntersectsTile(points, tile)) {
						borderTiles.Add(tile);
					}
					else {
	                    // The test segment runs from the tile center through the origin to a point
	                    // 100 units out on the far side. The parity of its crossings marks inside
	                    // tiles only while that far point lies outside the hull. The center is
	                    // never the origin, since both coordinates end in .5.
	                    Vector2 pt = new Vector2(x + 0.5f, y + 0.5f);
	                    Vector2 inf = -pt.normalized * 100;

	                    // Check if line from pt to inf intersects spline
	                    int i = 0;
	                    for (int j = 1; j < points.Count; ++j)
	                    {
	                        Vector2 p1 = points[j - 1];
	                        Vector2 p2 = points[j];

	                        if (LineSegmentIntersect(pt, inf, p1, p2))
	                            ++i;
	                    }

	                    if (i % 2 > 0) {
	                    	// If we hit the spline an odd number of times the tile is inside
							HullTiles.Add(tile);
							// The corners start at ±1000000 and stay there when no tile is inside.
							if (tile.x < topLeft.x)
								topLeft.x = tile.x;
							if (tile.y > topLeft.y)
								topLeft.y = tile.y;
							if (tile.x > bottomRight.x)
								bottomRight.x = tile.x;
							if (tile.y < bottomRight.y)
								bottomRight.y = tile.y;
						}
					}
                }
            }

			TopLeft = topLeft;
			BottomRight = bottomRight;

			BorderTiles = new List<Vector2i>();
			BorderTiles.AddRange(borderTiles);
		}

		/// <summary>
		/// A tile counts as crossed when any of its four unit edges meets any polyline segment, so
		/// a curve touching only a corner still marks it.
		/// </summary>
		bool SplineIntersectsTile(List<Vector2> points, Vector2i tile)
		{
			// Principle: Treat each edge of tile as a segment and check if any
			// segment of spline intersects it.

			// Edge between top left and bottom left
			if (LineSegmentIntersectsSpline(new Vector2(tile.x, tile.y), new Vector2(tile.x, tile.y + 1), points))
				return true;
			// Edge between bottom left and bottom right
			if (LineSegmentIntersectsSpline(new Vector2(tile.x, tile.y + 1), new Vector2(tile.x + 1, tile.y + 1), points))
				return true;
			// Edge between bottom right and top right
			if (LineSegmentIntersectsSpline(new Vector2(tile.x + 1, tile.y + 1), new Vector2(tile.x + 1, tile.y), points))
				return true;
			// Edge between top right and top left
			if (LineSegmentIntersectsSpline(new Vector2(tile.x + 1, tile.y), new Vector2(tile.x, tile.y), points))
				return true;

			return false;
		}

		bool LineSegmentIntersectsSpline(Vector2 p1, Vector2 p2, List<Vector2> points)
		{
			for (int i = 1; i < points.Count; i++)
			{
				Vector2 p3 = points[i - 1];
				Vector2 p4 = points[i];

				if (LineSegmentIntersect(p1, p2, p3, p4))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Solves p1 + t(p2 - p1) = p3 + u(p4 - p3), where t is denom / nom1 and u is nom2 / nom1,
		/// and both must lie in [0, 1]; the sign tests check this without dividing. Parallel
		/// segments (nom1 zero) report no hit, and touching ends count. For (0,0)-(2,0) against
		/// (1,-1)-(1,1): nom1 4, denom 2, nom2 2, so t = u = 0.5, meeting at (1,0).
		/// </summary>
		bool LineSegmentIntersect(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4)
		{
			// Check line segment intersection using
			// https://stackoverflow.com/a/1968345
			// https://stackoverflow.com/a/1968977

			// Direction of line 1
			Vector2 s1 = p2 - p1;
			// Direction of line 2
			Vector2 s2 = p3 - p4;

			// Vector between an arbitrary point of line 1 and line 2
			Vector2 v = p1 - p3;

			// Calculate t and u as the two intersection parameters for p and r
			float denom = s2.y * v.x - s2.x * v.y;
			float nom1 = s1.y * s2.x - s1.x * s2.y;
			float nom2 = s1.x * v.y - s1.y * v.x;

			float max = nom1;

			// Check for intersection
			bool intersect = true;

			if (nom1 == 0f || max == 0f) {
				intersect = false;
			}
			else {
				if (nom1 > 0) {
					if (denom < 0f || denom > nom1)
						intersect = false;
				}
				else if (denom > 0 || denom < nom1)
					intersect = false;

				if (intersect && max > 0) {
					if (nom2 < 0f || nom2 > max)
						intersect = false;
				}
				else if (nom2 > 0 || nom2 < max)
					intersect = false;
			}

			return intersect;
		}
	}
}
