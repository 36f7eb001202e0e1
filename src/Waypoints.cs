/*
 * Draws screen markers for the game's map pins whose types the config selects. Build creates a
 * layer under a HUD container, and Refresh must be called afterwards; it returns early before
 * Build or after Destroy. Each Refresh filters the pins into candidates and handles arrival,
 * either removing a pin or remembering it as reached in a per-world text file. It then sorts by
 * distance, caps the count, projects each pin through the main camera, and clamps off-screen ones
 * to the screen edge. Finally it positions pooled WaypointMarker objects and hides the unused
 * ones. HandleMapInput toggles the name prefix that makes a pin persistent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CleanHud;

/// A world marker at each chosen map pin, placed every frame from that frame's camera.
internal static class Waypoints
{
    /// Metres above the pin's ground reference (its world y, or terrain for legacy 2D pins).
    private const float MarkerLift = 1.6f;

    /// <summary>
    /// Each line holds the world UID, a tab and a reached key.
    /// </summary>
    private static string ReachedFile => System.IO.Path.Combine(BepInEx.Paths.ConfigPath, "com.cleanhud.valheim.reached.txt");
    /// <summary>
    /// Markers are reused by index and the pool never shrinks; HideFrom deactivates the surplus.
    /// </summary>
    private static readonly List<WaypointMarker> Pool = new();
    /// <summary>
    /// Caches ground heights for flat pins, filled only from a successful ZoneSystem lookup.
    /// </summary>
    private static readonly Dictionary<Minimap.PinData, float> Heights = new();
    private static readonly List<Candidate> Candidates = new();
    /// <summary>
    /// Removals are collected here because map.m_pins cannot change while it is being iterated.
    /// </summary>
    private static readonly List<Minimap.PinData> ToRemove = new();
    /// <summary>
    /// Because arming is required first, a pin made where the player stands does not count as
    /// reached straight away.
    /// </summary>
    private static readonly HashSet<Minimap.PinData> Armed = new(); // pins seen beyond twice the reach radius

    /// "type|x|z|name" of every pin already crossed. A waypoint kept when reached can come back
    /// as a fresh PinData, so the key is what is remembered, not the object.
    private static readonly HashSet<string> Reached = new();
    /// <summary>
    /// While this is long.MinValue, before any world has loaded, MarkReached writes nothing to
    /// disk.
    /// </summary>
    private static long _world = long.MinValue;

    private static int _sightMask = -1;

    private static RectTransform _layer;
    private static Canvas _canvas;

    public static void Build(RectTransform container)
    {
        _layer = Theme.Rect("Waypoints", container);
        Theme.Stretch(_layer, 0, 0, 0, 0);
        _layer.SetAsFirstSibling(); // diegetic: beneath the bars, clock and quickbar
        _canvas = container.GetComponentInParent<Canvas>();
        // The root canvas's render mode decides which camera the screen-to-local conversion needs.
        if (_canvas != null) _canvas = _canvas.rootCanvas;
        Pool.Clear(); // destroyed with the old layer
        Heights.Clear();
    }

    /// <summary>
    /// Armed, Reached and _world are kept, so a later Build continues with the same memory.
    /// </summary>
    public static void Destroy()
    {
        _layer = null;
        _canvas = null;
        Pool.Clear();
        Heights.Clear();
    }

    public static void Refresh(Player player)
    {
        if (_layer == null) return;
        var map = Minimap.instance;
        var cam = Utils.GetMainCamera();
        // If any condition fails, every active marker is hidden.
        bool show = ModConfig.ShowWaypoints.Value && map != null && cam != null && !Minimap.IsOpen() && !InventoryGui.IsVisible();
        if (!show) { HideFrom(0); return; }

        LoadReachedForWorld();

        // An overlay canvas needs a null camera for ScreenPointToLocalPointInRectangle; other
        // modes use the canvas's camera.
        var refCam = _canvas == null || _canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _canvas.worldCamera;
        var me = player.transform.position;
        // Pixel sizes are tuned for 1080p. At 1440p the scale is 1.333, so the margin becomes 61.3
        // px.
        float scale = Screen.height / 1080f;
        var center = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
        float edgeMargin = 46f * scale; // keeps marker + "N m" off the screen border
        // Half-extents of the allowed box; at 1920x1080 this is (914, 494).
        var clamp = center - new Vector2(edgeMargin, edgeMargin);
        float uiScale = ModConfig.Scale.Value;

        int used = 0;
        Candidates.Clear();
        foreach (var pin in map.m_pins)
        {
            if (pin.m_checked && ModConfig.WaypointHideChecked.Value) continue;
            // A type that is set as far takes precedence; it is treated as a sight pin only when
            // it is not far.
            bool far = ModConfig.IsFarPin(pin.m_type), sight = !far && ModConfig.IsSightPin(pin.m_type);
            if (!far && !sight) continue;
            // The 3D distance to the marker is shown and sorted on; arrival uses the horizontal
            // distance.
            var world = WorldPosition(pin, me);
            float dist = Vector3.Distance(me, world);
            bool persistent = false;
            if (far)
            {
                float flat = FlatDistance(me, pin.m_pos);
                float reachRadius = ModConfig.ReachedDistance.Value;
                // With a reach of 10 m the pin arms beyond 20 m and stays armed until it is
                // removed or the world changes.
                if (flat > reachRadius * 2f) Armed.Add(pin); // a real trek away first
                bool arrived = Armed.Contains(pin);
                persistent = IsPersistent(pin);
                if (persistent)
                {
                    // Persistent pins are never marked reached; they only hide while within
                    // PersistentHideRadius.
                    if (flat <= ModConfig.PersistentHideRadius.Value) continue; // already standing on it
                }
                else
                {
                    string key = Key(pin);
                    if (Reached.Contains(key)) continue; // crossed before
                    if (arrived && flat <= reachRadius)
                    {
                        // Death pins, and any pin when removal is off, stay on the map but are
                        // remembered so their marker stops.
                        if (pin.m_type == Minimap.PinType.Death || !ModConfig.RemoveReachedPins.Value)
                        {
                            MarkReached(key);
                            continue; // kept, quiet
                        }
                        ToRemove.Add(pin);
                        continue; // removed below
                    }
                }
            }
            else if (dist > ModConfig.SightMaxDistance.Value || !HasLineOfSight(cam.transform.position, world)) continue;
            Candidates.Add(new Candidate { Pin = pin, World = world, Distance = dist, Sight = sight, Persistent = persistent });
        }
        if (ToRemove.Count > 0)
        {
            foreach (var pin in ToRemove)
            {
                string name = DisplayName(pin);
                map.RemovePin(pin);
                Armed.Remove(pin);
                // Dropping the removed pin from Armed and Heights leaves no entries for a pin that
                // no longer exists.
                Heights.Remove(pin);
                MessageHud.instance?.ShowMessage(MessageHud.MessageType.TopLeft,
                    string.IsNullOrEmpty(name) ? "Waypoint reached" : "Reached " + name);
            }
            ToRemove.Clear();
        }
        Candidates.Sort((a, b) => a.Distance.CompareTo(b.Distance)); // nearest stack on top
        // The cap counts only non-death pins, nearest first. With a cap of 3, five far pins and
        // one death pin show four markers.
        int cap = ModConfig.WaypointMaxShown.Value;
        int capped = 0;
        for (int i = 0; i < Candidates.Count; i++)
        {
            var pin = Candidates[i].Pin;
            if (pin.m_type != Minimap.PinType.Death) // death markers are never capped
            {
                if (capped >= cap) continue;
                capped++;
            }
            var world = Candidates[i].World;
            float dist = Candidates[i].Distance;
            bool sight = Candidates[i].Sight;
            bool persistent = Candidates[i].Persistent;
            var towards = cam.WorldToScreenPoint(world);
            // WorldToScreenPoint gives a negative z for points behind the camera, where x and y
            // are flipped.
            bool behind = towards.z < 0;
            var delta = new Vector2(towards.x, towards.y) - center;
            if (behind) delta = -delta; // mirror targets behind the camera

            // A marker goes to the edge when it is behind the camera or outside the margin box.
            bool edge = behind || Mathf.Abs(delta.x) > clamp.x || Mathf.Abs(delta.y) > clamp.y;
            if (edge)
            {
                // Off-screen sight pins are dropped; far pins are dropped too unless edge markers
                // are enabled.
                if (sight || !ModConfig.WaypointEdge.Value) continue;
                if (delta.sqrMagnitude < 1f) delta = Vector2.down; // directly behind: straight down
                // Scales delta onto the box border. For example, (1828, 247) with clamp (914, 494)
                // gives k = min(0.5, 2) = 0.5, so the marker sits at (914, 123.5).
                float k = Mathf.Min(clamp.x / Mathf.Max(0.001f, Mathf.Abs(delta.x)), clamp.y / Mathf.Max(0.001f, Mathf.Abs(delta.y)));
                delta *= k;
            }

            if (used == Pool.Count) Pool.Add(new WaypointMarker(_layer));
            var m = Pool[used++];
            if (!m.Root.gameObject.activeSelf) m.Root.gameObject.SetActive(true);
            // Converts the screen point into the layer's local space for anchoredPosition.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_layer, center + delta, refCam, out var local);
            m.Root.anchoredPosition = local;
            m.Root.localScale = new Vector3(uiScale, uiScale, 1);
            // Edge markers use 60% of the configured opacity; on-screen markers fade by their
            // distance from the screen centre.
            m.Group.alpha = edge ? ModConfig.WaypointOpacity.Value * 0.6f : AimFade(delta.magnitude, scale);
            m.Set(pin, DisplayName(pin), persistent, dist, edge);
        }
        HideFrom(used);
    }

    /// A pin whose name starts with the configured prefix stays after it is reached.
    public static bool IsPersistent(Minimap.PinData pin)
    {
        string prefix = ModConfig.PersistentPrefix.Value;
        // Leading spaces are ignored and the match is ordinal and case-sensitive; an empty prefix
        // makes no pin persistent.
        return !string.IsNullOrEmpty(prefix) && pin.m_name != null && pin.m_name.TrimStart().StartsWith(prefix, StringComparison.Ordinal);
    }

    /// Display form: prefix stripped, localized.
    public static string DisplayName(Minimap.PinData pin)
    {
        string name = pin.m_name ?? "";
        string prefix = ModConfig.PersistentPrefix.Value;
        if (!string.IsNullOrEmpty(prefix))
        {
            string t = name.TrimStart();
            if (t.StartsWith(prefix, StringComparison.Ordinal)) name = t.Substring(prefix.Length).TrimStart();
        }
        // An empty result lets callers fall back to the generic "Waypoint reached" or "Pin" text.
        if (name.Length == 0) return "";
        return Localization.instance == null ? name : Localization.instance.Localize(name);
    }

    /// Toggles the persistent prefix on the pin under the cursor while the large map is open.
    public static void HandleMapInput(Minimap map)
    {
        var key = ModConfig.PersistentToggleKey.Value;
        // This needs the mod and waypoints enabled, a bound key, the large map, and no text field
        // or chat focus.
        if (!ModConfig.Enabled.Value || !ModConfig.ShowWaypoints.Value || key == KeyCode.None) return;
        if (map.m_mode != Minimap.MapMode.Large) return;
        if (!ZInput.GetKeyDown(key)) return;
        if (map.m_nameInput != null && map.m_nameInput.isFocused) return; // typing a pin name
        if (Chat.instance != null && Chat.instance.HasFocus()) return;
        var cursor = map.ScreenToWorldPoint(ZInput.pointerPosition);
        var pin = map.GetClosestPin(cursor, map.PinInteractRadius, true);
        if (pin == null) return;

        string prefix = ModConfig.PersistentPrefix.Value;
        if (string.IsNullOrEmpty(prefix)) return;
        bool on = !IsPersistent(pin);
        string bare = (pin.m_name ?? "").TrimStart();
        // Removal strips the prefix from the trimmed name; adding joins the prefix directly to the
        // trimmed name.
        if (!on) bare = bare.Substring(prefix.Length).TrimStart();
        pin.m_name = on ? prefix + bare : bare;
        var label = pin.m_NamePinData?.PinNameText;
        if (label != null) label.text = Localization.instance.Localize(pin.m_name);
        map.m_pinUpdateRequired = true;
        // After a toggle, the pin must be walked away from again before it can count as reached.
        Armed.Remove(pin);
        string name = DisplayName(pin);
        MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center,
            (string.IsNullOrEmpty(name) ? "Pin" : name) + (on ? ": persistent" : ": normal (removed when reached)"));
    }

    private static float AimFade(float fromCenter, float uiScale)
    {
        // Within 30 px of centre (scaled) the marker uses the aimed alpha, and beyond 170 px the
        // full opacity. At 1080p, 100 px gives InverseLerp 0.5 and SmoothStep 0.5, so the alpha is
        // halfway.
        float t = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(30f * uiScale, 170f * uiScale, fromCenter));
        return Mathf.Lerp(ModConfig.WaypointAimedAlpha.Value, ModConfig.WaypointOpacity.Value, t);
    }

    private static bool HasLineOfSight(Vector3 from, Vector3 to)
    {
        // The mask is built on first use and then kept.
        if (_sightMask == -1) _sightMask = LayerMask.GetMask("Default", "static_solid", "terrain", "piece", "Default_small");
        var delta = to - from;
        float dist = delta.magnitude;
        float stop = dist - 6f; // the last metres around the pin do not block it
        // Within 6 m the pin always counts as visible. Trigger colliders are ignored.
        return stop <= 0f || !Physics.Raycast(from, delta / dist, stop, _sightMask, QueryTriggerInteraction.Ignore);
    }

    private static Vector3 WorldPosition(Minimap.PinData pin, Vector3 me)
    {
        var p = pin.m_pos;
        // Any non-zero y is taken as a real 3D position.
        if (Mathf.Abs(p.y) > 0.01f) return p + Vector3.up * MarkerLift; // 3D pin: the game already placed it
        if (Heights.TryGetValue(pin, out float cached)) return new Vector3(p.x, cached + MarkerLift, p.z);
        float ground;
        var zone = ZoneSystem.instance;
        // Only the ZoneSystem height is cached; the generator and player-height fallbacks are
        // recomputed on later calls.
        if (zone != null && zone.GetGroundHeight(p, out ground)) Heights[pin] = ground;
        else if (WorldGenerator.instance != null) ground = WorldGenerator.instance.GetHeight(p.x, p.z);
        else ground = me.y; // generator not up yet; a later frame picks up the real height
        return new Vector3(p.x, ground + MarkerLift, p.z);
    }

    private static float FlatDistance(Vector3 a, Vector3 b)
    {
        float dx = a.x - b.x, dz = a.z - b.z;
        return Mathf.Sqrt(dx * dx + dz * dz);
    }

    private static string Key(Minimap.PinData pin)
    {
        // Positions are rounded to whole metres so small float differences give the same key; the
        // name is part of it, so a renamed pin gets a new key.
        return (int)pin.m_type + "|" + Mathf.RoundToInt(pin.m_pos.x) + "|" + Mathf.RoundToInt(pin.m_pos.z) + "|" + pin.m_name;
    }

    private static void MarkReached(string key)
    {
        // A duplicate key is never appended. The in-memory set still gains the key when saving is
        // off or no world is known.
        if (!Reached.Add(key) || !ModConfig.RememberReached.Value || _world == long.MinValue) return;
        try { System.IO.File.AppendAllText(ReachedFile, _world + "\t" + key + "\n"); }
        catch (Exception e) { Plugin.Log.LogWarning("Could not save reached waypoint: " + e.Message); }
    }

    /// Per-world memory. The file is append-only; rows matter only for the world they name.
    private static void LoadReachedForWorld()
    {
        // Without ZNet the UID is 0. A new world also clears Heights and Armed, because those
        // entries belong to the old world's pins.
        long uid = ZNet.instance != null ? ZNet.instance.GetWorldUID() : 0;
        if (uid == _world) return;
        _world = uid;
        Reached.Clear();
        Heights.Clear();
        Armed.Clear();
        // The per-world memory stays cleared, but nothing is loaded when remembering is off or the
        // file does not exist.
        if (!ModConfig.RememberReached.Value || !System.IO.File.Exists(ReachedFile)) return;
        try
        {
            string prefix = uid + "\t";
            foreach (var line in System.IO.File.ReadAllLines(ReachedFile))
                if (line.StartsWith(prefix, StringComparison.Ordinal)) Reached.Add(line.Substring(prefix.Length));
        }
        catch (Exception e) { Plugin.Log.LogWarning("Could not read reached waypoints: " + e.Message); }
    }

    private static void HideFrom(int index)
    {
        for (int i = index; i < Pool.Count; i++)
            if (Pool[i].Root.gameObject.activeSelf) Pool[i].Root.gameObject.SetActive(false);
    }

    /// <summary>
    /// Holds the per-pin results of the filtering pass so the drawing pass can sort them.
    /// </summary>
    private struct Candidate
    {
        public Minimap.PinData Pin;
        public Vector3 World;
        public float Distance;
        public bool Sight;
        public bool Persistent;
    }
}
