using System.Collections.Generic;
using UnityEngine;

namespace SolraRo
{
    /// <summary>
    /// A set of throwaway LineRenderer strips for editor overlays (farm grid, road preview) - same shader
    /// and rendering settings used by the tools. Call Show with polylines every frame the feature is active
    /// and Hide when it isn't; nothing is drawn that isn't currently requested.
    /// </summary>
    internal sealed class LineSet
    {
        /// <summary>
        /// Shared by every LineSet and created once.
        /// </summary>
        private static Material _material;
        private static Material _onTopMaterial;
        /// <summary>
        /// Remembers a failed lookup, so the shader search and the warning don't repeat on every
        /// call.
        /// </summary>
        private static bool _noMaterial;

        private readonly string _name;
        private readonly float _width;
        private readonly bool _onTop;
        private GameObject _root;
        private readonly List<LineRenderer> _lines = new List<LineRenderer>();

        /// <param name="onTop">Draw on top of the world (depth test off) - for overlays the player has to see
        /// through terrain and objects.</param>
        public LineSet(string name, float width, bool onTop = false)
        {
            _name = name;
            _width = width;
            _onTop = onTop;
        }

        public void Hide()
        {
            if (_root && _root.activeSelf)
            {
                _root.SetActive(false);
            }
        }

        /// <param name="polylines">World-space points per strip. Y is snapped to the ground (+8 cm) each call,
        /// except with followGround=false, which keeps the Y the point was given with (+8 cm).</param>
        public void Show(IList<List<Vector3>> polylines, Color color, bool followGround = true)
        {
            if (!EnsureMaterial())
            {
                return;
            }
            if (!_root)
            {
                _root = new GameObject(_name);
                // The root survives scene loads, and the strips parented under it go with it.
                Object.DontDestroyOnLoad(_root);
            }
            _root.SetActive(true);

            // The strip pool only grows. Surplus strips are disabled and reused on later calls
            // instead of being destroyed.
            while (_lines.Count < polylines.Count)
            {
                _lines.Add(NewLine());
            }
            for (int i = 0; i < _lines.Count; i++)
            {
                LineRenderer lr = _lines[i];
                // A strip needs at least two points.
                if (i >= polylines.Count || polylines[i].Count < 2)
                {
                    lr.enabled = false;
                    continue;
                }
                lr.enabled = true;
                lr.startColor = lr.endColor = color;
                List<Vector3> points = polylines[i];
                lr.positionCount = points.Count;
                for (int p = 0; p < points.Count; p++)
                {
                    Vector3 point = points[p];
                    if (followGround && ZoneSystem.instance && ZoneSystem.instance.GetGroundHeight(point, out float groundHeight))
                    {
                        point.y = groundHeight;
                    }
                    // The 8 cm lift keeps the line from sinking into or flickering against the
                    // ground.
                    point.y += 0.08f;
                    lr.SetPosition(p, point);
                }
            }
        }

        /// <summary>Segment points spaced roughly 'spacing' metres apart, endpoints included - for ground-hugging (ground height varies along the segment).</summary>
        public static List<Vector3> Segment(Vector3 a, Vector3 b, float spacing = 0.5f)
        {
            // Spacing must be positive. Example: 1.2 m at 0.5 gives ceil(2.4)+1 = 4 points, 0.4 m
            // apart. A zero-length segment still gives 2 points.
            int count = Mathf.Max(2, Mathf.CeilToInt(Vector3.Distance(a, b) / spacing) + 1);
            var points = new List<Vector3>(count);
            for (int i = 0; i < count; i++)
            {
                points.Add(Vector3.Lerp(a, b, (float)i / (count - 1)));
            }
            return points;
        }

        private LineRenderer NewLine()
        {
            var go = new GameObject("line");
            go.transform.SetParent(_root.transform, false);
            var lr = go.AddComponent<LineRenderer>();
            lr.useWorldSpace = true;
            // NewLine is only reached after EnsureMaterial succeeded, so _material is set here.
            lr.sharedMaterial = _onTop ? OnTopMaterial() : _material;
            lr.startWidth = lr.endWidth = _width;
            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lr.receiveShadows = false;
            return lr;
        }

        /// <summary>Copy of the overlay material but drawn over everything (ZTest Always, write no depth).</summary>
        private static Material OnTopMaterial()
        {
            if (_onTopMaterial)
            {
                return _onTopMaterial;
            }
            Shader shader = Shader.Find("Hidden/Internal-Colored");
            if (!shader)
            {
                // Without that shader, on-top lines use the ordinary material and are
                // depth-tested. The fallback is cached and not retried.
                return _onTopMaterial = _material;
            }
            // Queue 4000 draws after regular and transparent geometry.
            _onTopMaterial = new Material(shader) { name = "VUH_LineOnTop", renderQueue = 4000 };
            _onTopMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            _onTopMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            _onTopMaterial.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
            _onTopMaterial.SetInt("_ZWrite", 0);
            _onTopMaterial.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
            return _onTopMaterial;
        }

        private static bool EnsureMaterial()
        {
            if (_material)
            {
                return true;
            }
            if (_noMaterial)
            {
                return false;
            }
            // Tried in order, and the first shader found is used.
            string[] candidates =
            {
                "Sprites/Default",
                "Legacy Shaders/Particles/Alpha Blended",
                "Particles/Standard Unlit",
                "Hidden/Internal-Colored"
            };
            foreach (string shaderName in candidates)
            {
                Shader shader = Shader.Find(shaderName);
                if (!shader)
                {
                    continue;
                }
                _material = new Material(shader) { name = "VUH_Line" };
                return true;
            }
            _noMaterial = true;
            Jotunn.Logger.LogWarning("No shader found for drawing lines; grids and road previews won't be drawn (the tools still work).");
            return false;
        }
    }
}
