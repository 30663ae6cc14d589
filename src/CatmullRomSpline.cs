using UnityEngine;
using System;

using System.Collections.Generic;

namespace Derelicts
{
/// <summary>
/// Centripetal catmull-rom spline.
/// </summary>
public class CatmullRomSpline {

    /// <summary>
    /// Construct a catmullrom spline from the given points.
    /// </summary>
    /// <param name="points">All of the points.</param>
    /// <param name="loop">If true, the last point will loop/connect to the beginning of the list.</param>
    public CatmullRomSpline(List<Vector2> points, bool loop = false)
    {
        _isLoop = loop;

        _initialPoints = points;
        _points = new List<Vector2>();
        _points.AddRange(points);
    }

    public List<Vector2> Points { get { return _initialPoints; } }

    /// <summary>
    /// Get all of the points along the sline.
    /// </summary>
    /// <param name="subdivisions">The number of points per segment.</param>
    public List<Vector2> GetPoints(float subdivisions)
    {
        List<Vector2> result = new List<Vector2>();
        for (int i = 0; i < (_isLoop ? _points.Count : _points.Count - 1); i++)
        {
            AddSegment(result, i, subdivisions);
        }

        if (_isLoop)
            result.Add(_points[0]);
        else if (_points.Count > 0)
            result.Add(_points[_points.Count - 1]);

        return result;
    }

    /// <summary>
    /// Calculate points along a spline segment index.
    /// </summary>
    /// <param name="result">The list to add points to.</param>
    /// <param name="index">The index of the spline segment, supports wrapping.</param>
    /// <param name="subdivisions">The number of points to split the segment into.</param>
    private void AddSegment(List<Vector2> result, int index, float subdivisions)
    {
        // Points we know about
        Vector2 p0 = _points[ClampPointIndex(index - 1)];
        Vector2 p1 = _points[ClampPointIndex(index)];
        Vector2 p2 = _points[ClampPointIndex(index + 1)];
        Vector2 p3 = _points[ClampPointIndex(index + 2)];

        float step = 1f / subdivisions;

        // Result points
        for (int i = 0; i < subdivisions; i++)
        {
            // Floatyness, between 0-1
            float t = i * step;

            // Follow catmullrom pattern, assumes we use a, b, c, d as the params
            Vector2 a = 2f * p1;
            Vector2 b = p2 - p0;
            Vector2 c = 2f * p0 - 5f * p1 + 4f * p2 - p3;
            Vector2 d = -p0 + 3f * p1 - 3f * p2 + p3;

            // Solve the formula and get a point, add to results
            Vector2 pos = 0.5f * (a + (b * t) + (c * t * t) + (d * t * t * t));
            result.Add(pos);
        }
    }

    public Vector2 GetPoint(float t)
    {
        Debug.Log(t);
        t = Mathf.Clamp01(t);

        int numSections = Mathf.FloorToInt(t * _points.Count);
        if (numSections == _points.Count)
            numSections--;

        Vector2 p0 = _points[ClampPointIndex(numSections - 1)];
        Vector2 p1 = _points[ClampPointIndex(numSections)];
        Vector2 p2 = _points[ClampPointIndex(numSections + 1)];
        Vector2 p3 = _points[ClampPointIndex(numSections + 2)];

        Debug.Log("index " + numSections);
        float tplus = ((t - numSections * (1f / _points.Count)) / (1f / _points.Count));
        float localT = tplus;

        Debug.Log("tplus " + tplus + " localT " + localT);
        // Follow catmullrom pattern, assumes we use a, b, c, d as the params
        Vector2 a = 2f * p1;
        Vector2 b = p2 - p0;
        Vector2 c = 2f * p0 - 5f * p1 + 4f * p2 - p3;
        Vector2 d = -p0 + 3f * p1 - 3f * p2 + p3;

        return 0.5f * (a + (b * localT) + (c * localT * localT) + (d * localT * localT * localT));
    }

    /// <summary>
    /// Clamp the point index, handling wrapiness if this spline is set to loop.
    /// </summary>
    private int ClampPointIndex(int index)
    {
        // Check if we go out of the spline indices
        if (index < 0)
        {
            // Wrap around if we're a loop
            index = _isLoop ? _points.Count - 1 : 0;
        }
        else if (index > _points.Count)
        {
            // Wrap around if we're a loop
            index = _isLoop ? 1 : _points.Count - 1;
        }
        else if (index > _points.Count - 1)
        {
            // Wrap around if we're a loop
            index = _isLoop ? 0 : _points.Count - 1;
        }
        return index;
    }

    // The points that make up this spline
    private List<Vector2> _points;
    private List<Vector2> _initialPoints;

    // Should the spline end connect back to the beginning?
    private bool _isLoop;
}
}
