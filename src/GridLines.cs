using System.Collections.Generic;
using UnityEngine;

namespace SolraRo
{
    /// <summary>
    /// Ground grid drawn while planting on the farm grid: a square of cells around the snapped position,
    /// its lines running along and across the grid's axis, one step apart.
    /// </summary>
    internal static class GridLines
    {
        private static readonly LineSet Set = new LineSet("VUH_FarmGridLines", 0.035f, false);
        private static readonly Color GridColor = new Color(0.75f, 1f, 0.55f, 0.55f);

        private static Vector3 _lastCenter;
        private static Vector3 _lastAxis;
        private static float _lastStep;
        private static bool _visible;
        /// <summary>
        /// -1 never matches a real cell count, so the first Show after Hide always draws.
        /// </summary>
        private static int _lastCells = -1;

        public static void Hide()
        {
            if (!_visible)
            {
                return;
            }
            Set.Hide();
            _visible = false;
            _lastCells = -1;
        }

        /// <summary>Grid of 'cells' steps to each side of the centre; redrawn only when something changed.</summary>
        public static void Show(Vector3 center, Vector3 axis, float step, int cells)
        {
            // Vectors are compared exactly, so any change in the snapped position redraws the
            // grid.
            if (_visible && center == _lastCenter && axis == _lastAxis &&
                Mathf.Approximately(step, _lastStep) && cells == _lastCells)
            {
                return;
            }
            _lastCenter = center;
            _lastAxis = axis;
            _lastStep = step;
            _lastCells = cells;
            _visible = true;

            Vector3 across = new Vector3(-axis.z, 0f, axis.x);
            // Example: 3 cells with a step of 1 give 7 lines each way, each 6 m long.
            float half = cells * step;
            var lines = new List<List<Vector3>>();
            for (int index = -cells; index <= cells; index++)
            {
                Vector3 rowStart = center + across * (index * step) - axis * half;
                // Lines are split into points so each point can follow the ground.
                lines.Add(LineSet.Segment(rowStart, rowStart + axis * half * 2f));

                Vector3 columnStart = center + axis * (index * step) - across * half;
                lines.Add(LineSet.Segment(columnStart, columnStart + across * half * 2f));
            }
            Set.Show(lines, GridColor, true);
        }
    }
}
