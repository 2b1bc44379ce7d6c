using System.Collections.Generic;
using UnityEngine;

namespace SolraRo;

/// <summary>
/// Click-to-build road designer. The clicked points become a smooth line, and
/// the terrain along it is levelled to the line's height, blended into the
/// surroundings over a shoulder and optionally painted.
/// </summary>
internal static class RoadBuilder
{
    /// <summary>
    /// The centre line is sampled about every 0.5 m; a 7.2 m segment gets ceil(14.4) = 15 steps.
    /// </summary>
    private const float SampleSpacing = 0.5f;
    /// <summary>
    /// A click within 1 m horizontally of the last point finishes the road instead of adding a
    /// point.
    /// </summary>
    private const float FinishDistance = 1f;
    private static readonly List<Vector3> Points = [];

    /// <summary>Preview lines: centre, edges and shoulders.</summary>
    private static readonly LineSet Preview =
        new("VUH_RoadPreview", 0.06f, false);

    public static bool Active => Points.Count > 0;

    public static void Cancel()
    {
        if (Points.Count == 0 && _tool == null) return;
        Points.Clear();
        _tool = null;
        _lastText = null;
        Preview.Hide();
    }

    /// <summary>Right-click: forget the last point while the road is still being built.</summary>
    public static bool StepBack()
    {
        if (Points.Count == 0) return false;
        Points.RemoveAt(Points.Count - 1);
        HoeInput.Message(Points.Count == 0
            ? "Road cancelled"
            : $"Removed a point ({Points.Count} left)");
        if (Points.Count == 0) Preview.Hide();
        return true;
    }

    /// <summary>
    /// Left click with the road: every click adds a point, and clicking the last
    /// point again builds the road. Returns true when the road was finished.
    /// </summary>
    public static bool Click(Player player, Vector3 point, HoeContent.ToolInfo tool, string toolName)
    {
        // Changing tool mid-build throws away the unfinished road rather than
        // mixing two kinds.
        if (_tool != toolName)
        {
            Points.Clear();
            _tool = toolName;
        }

        // Ward check up front so the player isn't designing only to be told no.
        if (!PrivateArea.CheckAccess(point, 0, true)) return false;
        // Finishing needs at least two points; a repeated first click only prompts.
        if (Points.Count >= 1 && Horizontal(point, Points[^1]) < FinishDistance)
        {
            if (Points.Count < 2)
            {
                HoeInput.Message("Click a second point first");
                return false;
            }
            return Build(player, tool);
        }

        Points.Add(point);
        HoeInput.Message(Points.Count == 1
            ? "Road started. Click more points, then click the last one again to build"
            : $"Point {Points.Count} added. Click it again to build");
        return false;
    }

    /// <summary>Keeps the road preview pointed at the line being built (or hides it).</summary>
    public static void UpdatePreview(Vector3 cursor, string toolName)
    {
        if (_tool != toolName)
        {
            Cancel();
            _tool = toolName;
        }

        if (Points.Count == 0)
        {
            Preview.Hide();
            return;
        }

        // The preview follows the cursor while designing; the last click is what
        // gets built.
        var showCursor = Horizontal(cursor, Points[^1]) >= FinishDistance;
        var design = new List<Vector3>(Points);
        if (showCursor) design.Add(cursor);

        if (design.Count < 2)
        {
            Preview.Hide(); // only the first point so far
            return;
        }

        var plan = MakePlan(design);
        var radius = HoeConfig.BrushRadius.Value;
        var lines = new List<List<Vector3>>
            { plan.Center, Offset(plan.Center, radius), Offset(plan.Center, -radius) };
        var shoulder = HoeConfig.RoadShoulder.Value;
        if (shoulder > 0.1f)
        {
            lines.Add(Offset(plan.Center, radius + shoulder));
            lines.Add(Offset(plan.Center, -radius - shoulder));
        }

        // Red means refused, yellow means the next click builds, blue means still designing.
        var color = plan.TooSteep || plan.TooLong ? new Color(1f, 0.35f, 0.3f, 0.8f) :
                    !showCursor ? new Color(1f, 0.9f, 0.3f, 0.85f) : new Color(0.55f, 0.9f, 1f, 0.75f);
        Preview.Show(lines, color);

        var allows = plan.TooLong ? $" - too long (max {HoeConfig.RoadMaxLength.Value:0} m)" :
                     plan.TooSteep ? $" - too steep (max {HoeConfig.RoadMaxSlope.Value:0}°)" :
                     !showCursor ? " - click to build" : "";
        var text = $"Road {plan.Length:0} m, {radius * 2f:0.#} m wide, " +
                   $"steepest {plan.MaxSlopeDeg:0}°{allows}";
        // The message is re-shown only when its text changes, not on every update.
        if (text != _lastText && MessageHud.instance)
        {
            _lastText = text;
            MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, text);
        }
    }

    private static bool Build(Player player, HoeContent.ToolInfo tool)
    {
        // Only the clicked points are built; the cursor is never part of the road.
        var plan = MakePlan(Points);
        if (plan.TooLong)
        {
            HoeInput.Message($"Too long: {plan.Length:0} m (max {HoeConfig.RoadMaxLength.Value:0} m)");
            return false;
        }
        if (plan.TooSteep)
        {
            HoeInput.Message($"Too steep: {plan.MaxSlopeDeg:0}° (max {HoeConfig.RoadMaxSlope.Value:0}°)");
            return false;
        }

        var halfWidth = HoeConfig.BrushRadius.Value;
        var shoulder = HoeConfig.RoadShoulder.Value;
        // Edits reach the road half-width plus the shoulder; e.g. radius 2 and shoulder 1.5 give
        // 3.5 m.
        var blendR = halfWidth + shoulder;

        // Every sample is checked at the full blend radius before anything is edited, so a ward
        // never leaves a half-built road.
        foreach (var p in plan.Center)
            if (!PrivateArea.CheckAccess(p, blendR, true))
            {
                HoeInput.Message("A ward protects part of the way");
                return false;
            }

        // One bounding box around the whole road so a single call reaches
        // every tile it touches; TerrainEditor.Compilers handles the per-tile loop.
        var min = plan.Center[0];
        var max = plan.Center[0];
        foreach (var c in plan.Center)
        {
            min = Vector3.Min(min, c);
            max = Vector3.Max(max, c);
        }
        var mid = (min + max) * 0.5f;
        // Half the box diagonal plus the blend radius plus 1 m; e.g. a 30 by 40 m box with blendR
        // 3.5 gives 25 + 3.5 + 1 = 29.5 m.
        var overlayR = new Vector2(max.x - min.x, max.z - min.z).magnitude * 0.5f + blendR + 1f;

        // Captured before any edit so undo covers every tile the loop below can touch.
        var undo = TerrainEditor.Capture(mid, overlayR);
        var clipped = 0;
        var skipped = 0;
        var paint = PaintColor(tool.RoadPaint);

        foreach (var tc in TerrainEditor.Compilers(mid, overlayR))
        {
            // Tiles that can't be claimed are left alone and counted, so the road may be partial.
            if (!TerrainEditor.Writable(tc)) { skipped++; continue; }
            var hm = tc.m_hmap;
            var verts = tc.m_width + 1;
            var scale = hm.m_scale;
            var origin = hm.transform.position;
            var half = tc.m_width / 2;
            // The paint grid has its own row width, and its cells are centred on the tile.
            var paintW = TerrainEditor.PaintWidth(tc);
            var paintOff = (paintW - 1) / 2f;
            var dirty = false;

            for (var iz = 0; iz < verts; iz++)
                for (var ix = 0; ix < verts; ix++)
                {
                    var i = iz * verts + ix;
                    // Height vertices sit at half-width offsets around the tile origin; y stays 0
                    // because Nearest only measures horizontally.
                    var p = new Vector3(origin.x + (ix - half) * scale, 0f, origin.z + (iz - half) * scale);
                    // The cheap box test skips most vertices before Nearest scans the whole line.
                    if (p.x >= min.x - blendR && p.x <= max.x + blendR &&
                        p.z >= min.z - blendR && p.z <= max.z + blendR &&
                        Nearest(plan.Center, p, out var d, out var h) && d <= blendR)
                    {
                        var current = hm.GetHeight(ix, iz);
                        // Full strength on the road, then a smoothstep fade to zero across the
                        // shoulder; e.g. halfWidth 2, shoulder 2 and d 3 give t 0.5 and blend 0.5. The Max
                        // keeps a zero shoulder from dividing by zero.
                        var blend = d <= halfWidth ? 1f :
                            Mathf.Lerp(1f, 0f, Smooth((d - halfWidth) / Mathf.Max(shoulder, 0.01f)));
                        // Line heights are world heights; the heightmap works relative to its own
                        // origin.
                        var target = Mathf.Lerp(current, h - origin.y, blend);
                        // Level plus smooth is the vertex's current offset; adding the height
                        // change gives the total offset wanted.
                        var want = tc.m_levelDelta[i] + tc.m_smoothDelta[i] + (target - current);
                        // The game keeps terrain edits within 8 m either way.
                        if (want < -8f || want > 8f) clipped++;
                        tc.m_levelDelta[i] = Mathf.Clamp(want, -8f, 8f);
                        // Fold the smooth delta into level so the edit is a plain level.
                        tc.m_smoothDelta[i] = 0f;
                        tc.m_modifiedHeight[i] = true;
                        dirty = true;
                    }

                    // The paint grid can be shorter than the height grid, so its cells are bounded
                    // by its width and indexed by its rows.
                    if (paint.HasValue && ix < paintW && iz < paintW)
                    {
                        i = iz * paintW + ix;
                        // Paint runs through the cell centres, half a vertex off where the grid is
                        // one cell narrower.
                        var v = new Vector3(origin.x + (ix - paintOff) * scale, 0f, origin.z + (iz - paintOff) * scale);
                        // Paint covers only the road width, not the shoulder.
                        if (v.x >= min.x - halfWidth && v.x <= max.x + halfWidth &&
                            v.z >= min.z - halfWidth && v.z <= max.z + halfWidth &&
                            Nearest(plan.Center, v, out var pd, out _) && pd <= halfWidth)
                        {
                            tc.m_paintMask[i] = paint.Value;
                            tc.m_modifiedPaint[i] = true;
                            dirty = true;
                        }
                    }
                }

            // Only tiles that changed are saved and rebuilt.
            if (dirty) TerrainEditor.Commit(tc);
        }

        ClutterSystem.instance?.ResetGrass(mid, overlayR);
        UndoHistory.Push(undo);
        Cancel();
        var message = $"Road built: {plan.Length:0} m";
        if (clipped > 0) message += ". Some spots hit the game's 8 m dig/raise limit";
        if (skipped > 0) message += ". Part of it was too far away";
        HoeInput.Message(message);
        return true;
    }

    /// <summary>
    /// Any other paint type maps to null, and then nothing is painted.
    /// </summary>
    private static Color? PaintColor(TerrainModifier.PaintType? paint) => paint switch
    {
        TerrainModifier.PaintType.Dirt => Heightmap.m_paintMaskDirt,
        TerrainModifier.PaintType.Paved => Heightmap.m_paintMaskPaved,
        TerrainModifier.PaintType.Cultivate => Heightmap.m_paintMaskCultivated,
        _ => null,
    };

    private struct Plan
    {
        public List<Vector3> Center;
        public float Length;
        public float MaxSlopeDeg;
        public bool TooSteep;
        public bool TooLong;
    }

    private static string? _tool;
    private static string? _lastText;

    /// <summary>Catmull-Rom through the clicked points, sampled at fixed spacing and following the slope.</summary>
    private static Plan MakePlan(List<Vector3> pts)
    {
        var center = new List<Vector3>();
        var len = 0f;
        var maxSlope = 0f;
        for (var s = 0; s < pts.Count - 1; s++)
        {
            // At the ends the missing neighbour is the endpoint itself, so the curve still passes
            // through every clicked point.
            var p0 = pts[Mathf.Max(0, s - 1)];
            var p1 = pts[s];
            var p2 = pts[s + 1];
            var p3 = pts[Mathf.Min(pts.Count - 1, s + 2)];
            var seg = Horizontal(p1, p2);
            // At least one step, even when two points share the same x and z.
            var n = Mathf.Max(1, Mathf.CeilToInt(seg / SampleSpacing));
            var samples = new List<Vector3>(n + 1);
            // acc holds the flat arc length up to each sample; heights follow it rather than t,
            // because t isn't evenly spaced along the curve.
            var acc = new List<float> { 0f };
            for (var i = 0; i <= n; i++)
            {
                var t = i / (float)n;
                var v = CatmullRom(p0, p1, p2, p3, t);
                v.y = 0f; // measure along the ground plane
                if (i > 0) acc.Add(acc[i - 1] + Vector3.Distance(samples[i - 1], v));
                samples.Add(v);
            }
            // Guards the division below against a zero-length segment.
            var total = Mathf.Max(acc[n], 0.001f);
            // Heights run linearly between the clicked heights, so the road starts
            // and ends exactly where the player clicked with no overshoot.
            for (var i = s != 0 ? 1 : 0; i <= n; i++)
            {
                var v = samples[i];
                v.y = Mathf.Lerp(p1.y, p2.y, acc[i] / total);
                center.Add(v);
            }
            len += total;
            // Heights run linearly, so each segment has one slope: rise over flat curve length.
            // E.g. a 3 m rise over 10 m is about 16.7°.
            maxSlope = Mathf.Max(maxSlope, Mathf.Atan2(Mathf.Abs(p2.y - p1.y), total) * Mathf.Rad2Deg);
        }
        return new Plan
        {
            Center = center, Length = len, MaxSlopeDeg = maxSlope,
            TooSteep = maxSlope > HoeConfig.RoadMaxSlope.Value,
            TooLong = len > HoeConfig.RoadMaxLength.Value,
        };
    }

    /// <summary>Uniform Catmull-Rom spline through p1 and p2 (p0/p3 are the neighbours).</summary>
    private static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        var t2 = t * t;
        var t3 = t2 * t;
        return 0.5f * (2f * p1 + (p2 - p0) * t +
                       (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 +
                       (3f * p1 - p0 - 3f * p2 + p3) * t3);
    }

    /// <summary>Horizontal distance from the road line, with the line's height at that point.</summary>
    private static bool Nearest(List<Vector3> line, Vector3 p, out float distance, out float height)
    {
        // Distances are compared squared; the root is taken once at the end.
        distance = float.MaxValue;
        height = 0f;
        for (var i = 0; i < line.Count - 1; i++)
        {
            var a = line[i];
            var b = line[i + 1];
            var dx = b.x - a.x;
            var dz = b.z - a.z;
            var len2 = dx * dx + dz * dz;
            // A segment with no horizontal length uses its start point.
            var u = len2 > 1e-6f ? Mathf.Clamp01(((p.x - a.x) * dx + (p.z - a.z) * dz) / len2) : 0f;
            var ox = a.x + dx * u - p.x;
            var oz = a.z + dz * u - p.z;
            var d = ox * ox + oz * oz;
            if (d < distance)
            {
                distance = d;
                height = Mathf.Lerp(a.y, b.y, u);
            }
        }
        // Fewer than two points leave no segment, so there is no nearest point.
        if (distance == float.MaxValue) return false;
        distance = Mathf.Sqrt(distance);
        return true;
    }

    private static List<Vector3> Offset(List<Vector3> line, float by)
    {
        var result = new List<Vector3>(line.Count);
        for (var i = 0; i < line.Count; i++)
        {
            var d = line[Mathf.Min(i + 1, line.Count - 1)] - line[Mathf.Max(i - 1, 0)];
            d.y = 0f;
            // Coincident neighbours give no direction, and forward stands in so the offset doesn't
            // collapse onto the line.
            if (d.sqrMagnitude < 1e-6f) d = Vector3.forward;
            d.Normalize();
            // (-d.z, d.x) is the left-hand perpendicular, so positive offsets go to the left of
            // the travel direction.
            result.Add(line[i] + new Vector3(-d.z, 0f, d.x) * by);
        }
        return result;
    }

    /// <summary>Smoothstep falloff for the shoulder.</summary>
    private static float Smooth(float t)
    {
        t = Mathf.Clamp01(t);
        // Flat at both ends of 0 to 1; e.g. 0.25 gives 0.15625.
        return t * t * (3f - 2f * t);
    }

    private static float Horizontal(Vector3 a, Vector3 b) =>
        new Vector2(a.x - b.x, a.z - b.z).magnitude;
}
