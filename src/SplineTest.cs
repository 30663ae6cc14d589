/*
 * Draws, in the editor and in edit mode, a Catmull-Rom spline through four fixed points as
 * line-segment gizmos, sampled every step of t. The spline is built in OnEnable, so a change to
 * loop only takes effect when the component is enabled again.
 */
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;
using Random = System.Random;

namespace Derelicts
{
    [ExecuteInEditMode]
    public class SplineTest : MonoBehaviour
    {
        [Range(0.01f, 0.15f)]
        public float step;

        public bool loop;

        private CatmullRomSpline _spline;

        void OnEnable()
        {
            var points = new List<Vector2>();
            points.Add(new Vector2(0f, 0f));
            points.Add(new Vector2(1f, 1f));
            points.Add(new Vector2(3f, -2f));
            points.Add(new Vector2(2f, -4f));

            _spline = new CatmullRomSpline(points, loop);
        }

        void OnDrawGizmos()
        {
            if (_spline == null)
            {
                return;
            }

            // Keeps step at 0.01 or more so the sampling loop always moves forward.
            if (step < 0.01f)
            {
                step = 0.01f;
            }
            // Each segment joins the points at t-step and t, with t running up to just below 1.
            for (float t = step; t < 1f; t += step)
            {
                Gizmos.DrawLine(_spline.GetPoint(t - step), _spline.GetPoint(t));
            }
        }
    }
}
