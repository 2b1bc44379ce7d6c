/*
 * Draws one or two ground-following rings for the terrain brush, centred on the cursor snapped to
 * whole metres. Show caches the last centre, radii and draw time, so repeated calls rebuild the
 * rings only when something changed or a quarter second has passed. Hide clears the visible flag
 * so the next Show always redraws.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SolraRo
{
    /// <summary>
    /// Ground rings around the cursor showing the terrain brush: the outer ring where the brush's edge ends,
    /// a brighter inner ring where its full force ends. Drawn on top of the world (depth test off).
    /// </summary>
    internal static class BrushOutline
    {
        private static readonly LineSet Outer = new LineSet("VUH_BrushOuter", 0.05f, onTop: true);
        private static readonly LineSet Inner = new LineSet("VUH_BrushInner", 0.07f, onTop: true);
        private static readonly Color OuterColor = new Color(1f, 0.85f, 0.45f, 0.55f);
        private static readonly Color InnerColor = new Color(1f, 0.95f, 0.75f, 0.9f);

        private static Vector3 _center;
        private static float _inner;
        private static float _outer;
        private static float _drawnAt;
        private static bool _visible;

        public static void Hide()
        {
            if (!_visible)
            {
                return;
            }
            Outer.Hide();
            Inner.Hide();
            _visible = false;
        }

        public static void Show(Vector3 cursor, float inner, float outer)
        {
            // Centre the rings on the nearest whole-metre point.
            Vector3 center = new Vector3(Mathf.Floor(cursor.x + 0.5f), cursor.y, Mathf.Floor(cursor.z + 0.5f));

            // Only x and z of the centre are compared, not y, since the rings follow the ground
            // anyway.
            if (_visible && center.x == _center.x && center.z == _center.z &&
                Mathf.Approximately(inner, _inner) && Mathf.Approximately(outer, _outer) &&
                Time.time - _drawnAt < 0.25f)
            {
                return;
            }
            _center = center;
            _inner = inner;
            _outer = outer;
            _drawnAt = Time.time;
            _visible = true;

            Outer.Show(new List<List<Vector3>> { Circle(center, outer) }, OuterColor, followGround: true);
            // The inner ring is dropped when it is under 5 cm or within 5 cm of the outer ring,
            // where it would only overlap it.
            if (inner > 0.05f && inner < outer - 0.05f)
            {
                Inner.Show(new List<List<Vector3>> { Circle(center, inner) }, InnerColor, followGround: true);
            }
            else
            {
                Inner.Hide();
            }
        }

        private static List<Vector3> Circle(Vector3 center, float radius)
        {
            // One point per roughly 0.4 m of circumference, kept within 24 to 160. A radius of 3
            // gives ceil(47.1) = 48 segments.
            int count = Mathf.Clamp(Mathf.CeilToInt(radius * 2f * Mathf.PI / 0.4f), 24, 160);
            var points = new List<Vector3>(count + 1);
            // Runs to count inclusive, so the last point repeats the first and the strip closes.
            for (int i = 0; i <= count; i++)
            {
                float a = i * 2f * Mathf.PI / count;
                points.Add(center + new Vector3(Mathf.Cos(a) * radius, 0f, Mathf.Sin(a) * radius));
            }
            return points;
        }
    }
}
