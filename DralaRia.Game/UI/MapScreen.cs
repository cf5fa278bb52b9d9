using System;
using DralaRia.Content;
using DralaRia.Game.World;
using UnityEngine;

namespace DralaRia.Game.UI;

/// <summary>
/// The map in the bag, laid over the street: a view of the town's sheet with a cursor that the
/// stick moves, a zoom that keeps the point under the cursor in place, and one waypoint that is
/// pinned at the cursor and taken off again on arrival.
/// </summary>
public sealed class MapScreen
{
    private const float OpeningSpan = 420f;
    private const float CursorMargin = 0.12f;
    private const float TriggerZoom = 5f;
    private const float UnmarkReach = 0.04f;

    /// <summary>How many world units the view shows top to bottom.</summary>
    public float Span { get; private set; } = OpeningSpan;
    public float Aspect { get; set; } = 16f / 10f;

    public bool IsOpen { get; private set; }

    public Vector2? Waypoint { get; private set; }
    public Vector2 Cursor { get; private set; }
    public Vector2 Centre { get; private set; }
    public MapSheet Sheet { get; private set; }

    private float _held;

    public void Open(MapSheet sheet, Vector3 at)
    {
        IsOpen = true;
        Sheet = sheet;
        Centre = new Vector2(at.x, at.z);
        Cursor = Centre;
        _held = 0f;
        // Zooming by 0 steps fits the opening span to the sheet's size.
        Span = sheet != null
            ? MapMath.Zoom(OpeningSpan, 0f, sheet.Span)
            : OpeningSpan;
    }

    /// <summary>
    /// A sheet that arrives after the book has been opened. Boot can finish between two ticks, and
    /// the opening view was then measured against a town that didn't exist yet.
    /// </summary>
    public void Attach(MapSheet sheet)
    {
        // A late sheet is used only while the map is open and has none yet. A real sheet is never
        // replaced.
        if (!IsOpen || Sheet != null || sheet == null) { return; }
        Sheet = sheet;
        Span = MapMath.Zoom(OpeningSpan, 0f, sheet.Span);
        Cursor = Centre;
    }

    public void Close()
    {
        IsOpen = false;
        // Closing keeps the waypoint, so it is still set the next time the map opens.
        Sheet = null;
    }

    /// <summary>Pins the waypoint where the cursor is,
    /// or takes an existing one off if it's within a step of it.</summary>
    public void ToggleWaypoint()
    {
        if (Sheet == null) { return; }
        // The reach grows with the zoom but never drops below 4 units. For example, a span of 420
        // gives a reach of 16.8 units.
        if (Waypoint.HasValue && Vector2.Distance(Waypoint.Value, Cursor) <= Mathf.Max(4f, Span * UnmarkReach))
        {
            Waypoint = null;
            return;
        }
        Waypoint = Cursor;
    }

    public void ClearWaypoint() => Waypoint = null;

    /// <summary>Walking in takes the waypoint off, because someone who meant it is there.</summary>
    public const float ArriveDistance = 12f;

    public bool Arrive(Vector3 position)
    {
        if (Waypoint == null) { return false; }
        var at = Waypoint.Value;
        // The waypoint's y holds the world z, so the comparison is made on the ground plane.
        if (MapMath.Distance(position.x - at.x, position.z - at.y) > ArriveDistance) { return false; }
        Waypoint = null;
        return true;
    }

    /// <summary>Clicking puts the cursor there, clamped to the sheet.</summary>
    public void PointAt(Vector2 point)
    {
        if (Sheet == null) { return; }
        Cursor = new Vector2(
            Mathf.Clamp(point.x, Sheet.MinX, Sheet.MinX + Sheet.Span),
            Mathf.Clamp(point.y, Sheet.MinZ, Sheet.MinZ + Sheet.Span));
    }

    /// <summary>Where the square carrying the sheet was drawn, so a pixel can be read as a world
    /// point: the picture is square and the screen is not.</summary>
    public Rect ScreenRect { get; set; }

    public void PointAtScreen(Vector2 pixel)
    {
        var rect = ScreenRect;
        if (rect.height <= 1f || !rect.Contains(pixel)) { return; }
        // The scale comes from the height because the sheet's square fills it. For example, a span
        // of 420 drawn over 840 px gives 0.5 units per pixel.
        var unitsPerPixel = Span / rect.height;
        PointAt(new Vector2(
            Centre.x + (pixel.x - rect.center.x) * unitsPerPixel,
            Centre.y - (pixel.y - rect.center.y) * unitsPerPixel));
    }

    /// <summary>
    /// Per frame, with the movement stick as a direction and the zoom taps as steps.
    /// Zooming keeps the point under the cursor under the cursor, which is the only way zooming
    /// into a thumbnail without a pointer never loses the place you were looking at.
    /// </summary>
    public void Handle(Vector2 pan, float zoomSteps, bool zoomIn, bool zoomOut, float dt)
    {
        if (Sheet == null) { return; }
        // The frame time is capped at 0.05 s, so a stall never jumps the cursor or the zoom far.
        dt = Mathf.Min(dt, 0.05f);

        // Held triggers give 5 zoom steps per second, added on top of the discrete taps.
        var steps = zoomSteps + ((zoomIn ? 1f : 0f) - (zoomOut ? 1f : 0f)) * TriggerZoom * dt;
        var centre = Centre;
        if (steps != 0f)
        {
            var next = MapMath.Zoom(Span, steps, Sheet.Span);
            // The centre is scaled toward the cursor by the span ratio. For example, with the
            // cursor at 0 and the centre at 100, halving the span moves the centre to 50.
            centre = Cursor + (centre - Cursor) * (next / Span);
            Span = next;
        }

        // Hold time grows only while the stick is pushed past a magnitude of 0.1, and resets as
        // soon as it is let go.
        _held = pan.sqrMagnitude > 0.01f ? _held + dt : 0f;
        // The speed is proportional to the span, so panning feels the same at every zoom.
        var cursor = Cursor + pan * (Span * MapMath.CursorSpeed(_held) * dt);
        cursor.x = Mathf.Clamp(cursor.x, Sheet.MinX, Sheet.MinX + Sheet.Span);
        cursor.y = Mathf.Clamp(cursor.y, Sheet.MinZ, Sheet.MinZ + Sheet.Span);
        Cursor = cursor;

        // The view follows the cursor, keeping it a margin inside the edge, and stays on the sheet.
        centre.x = MapMath.FollowCursor(centre.x, cursor.x, Span * Aspect / 2f, Span * CursorMargin);
        centre.y = MapMath.FollowCursor(centre.y, cursor.y, Span / 2f, Span * CursorMargin);
        centre.x = MapMath.ClampCentre(centre.x, Sheet.MinX, Sheet.Span, Span * Aspect);
        centre.y = MapMath.ClampCentre(centre.y, Sheet.MinZ, Sheet.Span, Span);
        Centre = centre;
    }
}
