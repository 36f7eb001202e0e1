using System;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CleanHud;

/// <summary>
/// The HUD's look: the dwarven-forge world expressed in UI terms. Vertex-lit wood
/// panels, bronze-trimmed, with chiselled rune type on top.
///
/// The palette, textures, fonts and primitive builders live here so every other file is concerned
/// with behaviour and layout.
/// </summary>
internal static class Theme
{
    public const string HealthHex = "#e2705e";
    public const string StaminaHex = "#f2c45a";
    public const string EitrHex = "#8e9cff";

    public static readonly Color Wood = new(1f, 1f, 1f, 0.92f);
    public static readonly Color Track = new(0.05f, 0.035f, 0.025f, 0.92f); // wood recesses
    public static readonly Color Bronze = new(0.82f, 0.64f, 0.36f, 1f);
    public static readonly Color Text = new(0.96f, 0.89f, 0.72f, 1f); // parchment
    public static readonly Color TextDim = new(0.76f, 0.67f, 0.52f, 1f);
    public static readonly Color Warn = new(1f, 0.74f, 0.3f, 1f);
    public static readonly Color Danger = new(0.96f, 0.33f, 0.24f, 1f);
    public static readonly Color Shade = new(0.03f, 0.02f, 0.01f, 0.62f);

    public static readonly Color Health = new(0.72f, 0.14f, 0.11f, 1f);
    public static readonly Color Stamina = new(0.88f, 0.64f, 0.18f, 1f);
    public static readonly Color Eitr = new(0.38f, 0.46f, 0.90f, 1f);
    public static readonly Color Durability = new(0.50f, 0.72f, 0.30f, 1f);
    public static readonly Color Trail = new(1f, 0.88f, 0.64f, 0.5f);

    // Built lazily, on first use.
    private static Sprite _rounded, _rim, _wood, _gradient, _solid, _disc;

    /// <summary>
    /// Compared with Unity's null rather than ??, so a texture destroyed by a scene change is
    /// rebuilt on next use instead of handing back a dead sprite.
    /// </summary>
    public static Sprite Rounded => _rounded != null ? _rounded : (_rounded = MakeRounded());
    public static Sprite Rim => _rim != null ? _rim : (_rim = MakeRim());
    public static Sprite WoodSprite => _wood != null ? _wood : (_wood = MakeWood());
    public static Sprite Gradient => _gradient != null ? _gradient : (_gradient = MakeGradient());
    public static Sprite Solid => _solid != null ? _solid : (_solid = MakeSolid());
    public static Sprite Disc => _disc != null ? _disc : (_disc = MakeDisc());

    /// <summary>The game's rune typeface for display text, its body font for numbers.</summary>
    private static TMP_FontAsset _body, _title;

    private static Material _bodyMaterial;

    public static void LoadFonts(Hud hud)
    {
        // Both the font and the shared material come from one existing game label, so body text
        // matches the game's own rendering.
        var probe = hud.m_staminaText != null ? hud.m_staminaText : hud.m_healthText;
        if (probe != null)
        {
            _body = probe.font;
            _bodyMaterial = probe.fontSharedMaterial;
        }

        // The title font is searched for only once; a later call reuses it even if the body font
        // changes.
        if (_title == null)
        {
            foreach (var font in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
            {
                var n = font.name.ToLowerInvariant();
                if (!n.Contains("norse")) continue;
                _title = font;
                // Any matching font is kept as a fallback, and the loop stops only at a bold one;
                // without a bold match the last match found wins.
                if (n.Contains("bold")) break; // prefer the heavy weight for headings
            }
        }

        // If no matching font is loaded, headings use the body font, which may still be null when
        // neither probe label existed.
        if (_title == null) _title = _body;
    }

    /// <summary>Creates a UI element on its parent's layer.</summary>
    public static RectTransform Rect(string name, Transform parent)
    {
        // New elements copy the parent's layer, so cameras and masks that cull by layer treat them
        // the same way as the parent.
        var go = new GameObject(name, typeof(RectTransform)) { layer = parent.gameObject.layer };
        var rt = (RectTransform)go.transform;
        // worldPositionStays is false, so the new element keeps local defaults rather than being
        // offset to keep a world pose.
        rt.SetParent(parent, false);
        return rt;
    }

    public static Image Image(string name, Transform parent, Sprite sprite, Color color,
        Image.Type type = UnityEngine.UI.Image.Type.Sliced, float ppuMultiplier = 1f)
    {
        var img = Rect(name, parent).gameObject.AddComponent<Image>();
        // Decoration never takes raycasts, so clicks pass through to the game's UI below.
        img.raycastTarget = false;
        Style(img, sprite, color, type, ppuMultiplier);
        return img;
    }

    public static void Style(Image img, Sprite sprite, Color color,
        Image.Type type = UnityEngine.UI.Image.Type.Sliced, float ppuMultiplier = 1f)
    {
        img.sprite = sprite;
        img.type = type;
        img.color = color;
        img.pixelsPerUnitMultiplier = ppuMultiplier;
    }

    public static Image Flat(string name, Transform parent, Color color)
    {
        var img = Rect(name, parent).gameObject.AddComponent<Image>();
        img.raycastTarget = false;
        img.color = color;
        return img;
    }

    /// <summary>A wood panel: the grain texture with its rounded-rect alpha, stretched over the parent.</summary>
    public static Image WoodPanel(string name, Transform parent)
    {
        var panel = Image(name, parent, WoodSprite, Wood, UnityEngine.UI.Image.Type.Sliced);
        Stretch(panel.rectTransform, 0, 0, 0, 0);
        return panel;
    }

    /// <summary>
    /// The carved groove itself, stretched over the parent.
    /// </summary>
    public static Image RimOverlay(Transform parent, float thickness = 1f, float outset = 0f)
    {
        // `outset` pushes the rim outside the parent's bounds; `thickness` scales the sliced border.
        var img = Image("Rim", parent, Rim, Color.white, ppuMultiplier: 1f / Mathf.Max(0.1f, thickness));
        // A positive outset gives negative insets, which grow the rim beyond the parent on all
        // four sides.
        Stretch(img.rectTransform, -outset, -outset, -outset, -outset);
        return img;
    }

    public static TMP_Text Label(string name, Transform parent, float size, TextAlignmentOptions align,
        Color color, bool title = false)
    {
        var t = Rect(name, parent).gameObject.AddComponent<TextMeshProUGUI>();
        ApplyFont(t, title);
        t.fontSize = size;
        t.alignment = align;
        t.color = color;
        t.richText = true;
        t.textWrappingMode = TextWrappingModes.NoWrap;
        t.overflowMode = TextOverflowModes.Overflow;
        t.raycastTarget = false;
        return t;
    }

    public static void ApplyFont(TMP_Text t, bool title)
    {
        if (title && _title != null)
        {
            t.font = _title;
            // The body material fits only the body atlas; it is applied to a title only when the
            // title falls back to that same font asset.
            if (_title == _body && _bodyMaterial != null) t.fontSharedMaterial = _bodyMaterial;
        }
        else if (_body != null)
        {
            t.font = _body;
            if (_bodyMaterial != null) t.fontSharedMaterial = _bodyMaterial;
        }
    }

    /// <summary>Sets anchors, pivot, position and size in one go.</summary>
    public static void Place(RectTransform rt, Vector2 anchor, Vector2 pivot, Vector2 pos, Vector2 size)
    {
        rt.anchorMin = anchor;
        rt.anchorMax = anchor;
        rt.pivot = pivot;
        rt.anchoredPosition = pos;
        rt.sizeDelta = size;
    }

    public static void Stretch(RectTransform rt, float left = 0, float right = 0, float top = 0, float bottom = 0)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.offsetMin = new Vector2(left, bottom);
        // offsetMax points toward the top right, so right and top insets are negated; positive
        // values shrink the element inward.
        rt.offsetMax = new Vector2(-right, -top);
    }

    /// <summary>
    /// Pins `rt` over `other` by copying its anchors and pivot and widening its offsets by `margin`
    /// on every side. Both share a parent so the offsets transfer directly.
    /// </summary>
    public static void Match(RectTransform rt, RectTransform other, float margin)
    {
        rt.anchorMin = other.anchorMin;
        rt.anchorMax = other.anchorMax;
        rt.pivot = other.pivot;
        rt.offsetMin = other.offsetMin - new Vector2(margin, margin);
        rt.offsetMax = other.offsetMax + new Vector2(margin, margin);
    }

    public static string Time(float seconds)
    {
        // Time is rounded up, so 0.2 s remaining shows "1s" rather than "0s"; negative input is
        // clamped to 0.
        var s = Mathf.Max(0, Mathf.CeilToInt(seconds));
        if (s < 60) return s + "s";
        // Example: 125 s gives "2:05"; 3725 s takes the next branch and gives "1:02:05".
        if (s < 3600) return $"{s / 60}:{s % 60:00}";
        return $"{s / 3600}:{s / 60 % 60:00}:{s % 60:00}";
    }

    /// <summary>
    /// Uses unscaled time so the pulse keeps running while the game is paused or time is slowed;
    /// the result always stays in [0,1].
    /// </summary>
    public static float Pulse(float speed) => 0.5f + 0.5f * Mathf.Sin(UnityEngine.Time.unscaledTime * speed);

    // ------------------------------------------------------------------ textures

    private static Texture2D NewTexture(string name, int w, int h)
    {
        var tex = new Texture2D(w, h, TextureFormat.RGBA32, false) { name = "CleanHud_" + name };
        tex.filterMode = FilterMode.Bilinear; // clean Image scaling; Sliced mode handles the edges
        tex.wrapMode = TextureWrapMode.Clamp;
        return tex;
    }

    private static Sprite Finish(Texture2D tex, Color32[] px, float border)
    {
        tex.SetPixels32(px);
        // makeNoLongerReadable frees the CPU copy, so these textures cannot be read or edited
        // afterwards.
        tex.Apply(false, true);
        // The same border is set on all four sides, and it must not exceed half the texture size
        // (16 for the 32-pixel sprites) or the slices overlap.
        return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f),
            pixelsPerUnit: 100f, extrude: 0, SpriteMeshType.FullRect,
            border: new Vector4(border, border, border, border));
    }

    /// <summary>1 inside the rounded rect, 0 outside, with one pixel of softening at the edge.</summary>
    private static float RoundedCoverage(int x, int y, int size, float r)
    {
        // Clamping the pixel centre into [r, size-r] gives the nearest point on the inner
        // rectangle; only corner pixels end up a nonzero distance from it. Example: r=10, pixel
        // (0,0) has centre (0.5,0.5), nearest point (10,10), d≈13.4, coverage 0.
        float cx = Mathf.Clamp(x + 0.5f, r, size - r);
        float cy = Mathf.Clamp(y + 0.5f, r, size - r);
        float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(cx, cy));
        // The +0.5 puts the half-covered pixel exactly on the arc, so coverage fades over about
        // one pixel instead of stepping from 0 to 1.
        return Mathf.Clamp01(r - d + 0.5f);
    }

    /// <summary>Pixels from the rounded-rect edge toward the centre; large on flat runs, small in corners.</summary>
    private static float EdgeDepth(int x, int y, int size, float r)
    {
        float px = x + 0.5f, py = y + 0.5f;
        float cx = Mathf.Clamp(px, r, size - r);
        float cy = Mathf.Clamp(py, r, size - r);
        // Only when both axes were clamped is the pixel in a corner square; there depth is the
        // distance inward from the arc, and it goes negative outside the arc.
        if (cx != px && cy != py)
            return r - Vector2.Distance(new Vector2(px, py), new Vector2(cx, cy));
        // On the flat runs depth is the distance to the nearest side. Example: size 32, pixel
        // (15,1) has centre (15.5,1.5), depth 1.5.
        return Mathf.Min(Mathf.Min(px, size - px), Mathf.Min(py, size - py));
    }

    /// <summary>The mask every panel uses: white with the rounded corners baked into alpha, so even 9-slice stretching keeps them.</summary>
    private static Sprite MakeRounded()
    {
        const int s = 32;
        var tex = NewTexture("Rounded", s, s);
        var px = new Color32[s * s];
        for (int y = 0; y < s; y++)
            for (int x = 0; x < s; x++)
                px[y * s + x] = new Color32(255, 255, 255, (byte)(RoundedCoverage(x, y, s, 10f) * 255));
        // The 10-pixel border matches the 10-pixel radius, so Sliced stretching never scales the
        // corner arcs.
        return Finish(tex, px, 10f);
    }

    /// <summary>
    /// The carved groove that frames everything: a dark ring, a bronze band that brightens toward the
    /// top and darkens toward the bottom, then a soft contact shadow. The ring's inner pixels are
    /// alpha-0 so the fill behind shows through.
    /// </summary>
    private static Sprite MakeRim()
    {
        const int s = 32;
        const float r = 4f;                  // corner radius, in pixels
        const float band = 2f;               // bronze band width, inside below the dark groove
        const float groove = 1f;             // dark groove width, at the very edge

        var tex = NewTexture("Rim", s, s);
        var px = new Color32[s * s];
        var darkRecess = new Color(0.06f, 0.04f, 0.02f, 1f);
        var lit = new Color(0.90f, 0.73f, 0.43f, 1f);
        var shadow = new Color(0.47f, 0.33f, 0.16f, 1f);
        var bevel = new Color(0f, 0f, 0f, 0.55f);

        for (int y = 0; y < s; y++)
            for (int x = 0; x < s; x++)
            {
                // Shape coverage: 1 inside the rounded rect, 0 outside, with one pixel of softening.
                float cov = RoundedCoverage(x, y, s, r);

                // Depth in from the edge: on the flat runs this is the perpendicular distance;
                // in the corners it's the distance to the corner arc.
                float depth = EdgeDepth(x, y, s, r);

                Color c;
                if (depth < groove)
                {
                    c = darkRecess;                                 // the groove's dark floor
                }
                else if (depth < groove + band)
                {
                    // The band: shadow along the bottom, lit along the top.
                    c = Color.Lerp(shadow, lit, y / (s - 1f));
                    // A faint highlight over the first 0.8 pixel of the band, next to the groove.
                    if (depth < groove + 0.8f) c = Color.Lerp(c, Color.white, 0.12f); // <- inner under the lip
                }
                else if (depth < groove + band + 1.5f)
                {
                    // Fades from the bevel shadow to transparent over 1.5 pixels, so depth 3 to
                    // 4.5 is the contact shadow.
                    c = Color.Lerp(bevel, Color.clear, (depth - (groove + band)) / 1.5f); // contact bevel
                }
                else
                {
                    c = Color.clear;                                // the interior: the fill shows through
                }

                c.a *= cov;
                px[y * s + x] = c;
            }
        // The 6-pixel border covers the groove, band and bevel (1+2+1.5=4.5 pixels from the edge),
        // so stretching only scales the clear interior.
        return Finish(tex, px, 6f);
    }

    /// <summary>A horizontal tile of weathered wood. Darker at the edges so abutting panels read as separate.</summary>
    private static Sprite MakeWood()
    {
        const int s = 64;
        var tex = NewTexture("Wood", s, s);
        var px = new Color32[s * s];
        var dark = new Color(0.10f, 0.070f, 0.045f, 1f);
        var light = new Color(0.20f, 0.140f, 0.090f, 1f);
        for (int y = 0; y < s; y++)
            for (int x = 0; x < s; x++)
            {
                // The x frequency is low and the y frequency high, so the grain runs in long
                // horizontal streaks.
                float grain = Mathf.PerlinNoise(x * 0.035f + 3.1f, y * 0.42f + 7.7f);
                float grain2 = Mathf.PerlinNoise(x * 0.15f + 11f, y * 1.6f) * 0.25f;
                var c = Color.Lerp(dark, light, Mathf.Clamp01(grain * 0.85f + grain2));
                // Recess at the rim of each tile so adjacent panels don't blend into one slab.
                float depth = Mathf.Clamp01(EdgeDepth(x, y, s, 4f) / 10f);
                // Pixels at the edge are darkened to 65%, easing to full brightness 10 pixels in.
                c = Color.Lerp(c * 0.65f, c, depth);
                // And the whole tile is a panel: shape goes in alpha.
                c.a = RoundedCoverage(x, y, s, 4f);
                px[y * s + x] = c;
            }
        // The 8-pixel border keeps the darkened edge at a constant width when the panel is
        // stretched.
        return Finish(tex, px, 8f);
    }

    /// <summary>A vertical white gradient, brighter toward the top with a lit top rim. Tinted by the caller.</summary>
    private static Sprite MakeGradient()
    {
        const int w = 4, h = 32;
        var tex = NewTexture("Gradient", w, h);
        var px = new Color32[w * h];
        for (int y = 0; y < h; y++)
        {
            float t = y / (float)(h - 1);
            float bright = Mathf.Lerp(0.58f, 1f, Mathf.SmoothStep(0, 1, t));
            if (y >= h - 3) bright = 1f;                                   // lit top rim
            // Rows 18 to 28 get a small extra lift below the lit rim.
            if (y >= 17.6f && y < h - 3) bright = Mathf.Min(1f, bright + 0.05f);
            var c = new Color(bright, bright, bright, 1f);
            for (int x = 0; x < w; x++) px[y * w + x] = c;
        }
        // With no border, the whole gradient stretches evenly.
        return Finish(tex, px, 0);
    }

    /// <summary>A plain tile, for tint-only elements and tracks.</summary>
    private static Sprite MakeSolid()
    {
        var tex = NewTexture("Solid", 4, 4);
        var px = new Color32[16];
        for (int i = 0; i < px.Length; i++) px[i] = new Color32(255, 255, 255, 255);
        return Finish(tex, px, 0);
    }

    /// <summary>Disc behind the orb: dark wood with a dark engraved edge and a lit bronze band.</summary>
    private static Sprite MakeDisc()
    {
        const int s = 64;
        var tex = NewTexture("Disc", s, s);
        var px = new Color32[s * s];
        // The centre is 32,32 and the radius 31.5, so the disc fits inside the 64-pixel tile with
        // a half-pixel margin.
        var c = new Vector2(s / 2f, s / 2f);
        float rr = s / 2f - 0.5f;
        var wood = new Color(0.12f, 0.08f, 0.05f, 0.92f);        // aged wood
        var rim = new Color(0.92f, 0.75f, 0.45f, 1f);            // bronze
        var recess = new Color(0.45f, 0.31f, 0.15f, 1f);
        var bevel = new Color(0.05f, 0.03f, 0.02f, 1f);
        for (int y = 0; y < s; y++)
            for (int x = 0; x < s; x++)
            {
                float d = rr - Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), c);
                Color col;
                if (d < 0f) col = Color.clear;
                else if (d < 2f) col = bevel;                          // dark engraved edge
                else if (d < 6f) col = Color.Lerp(recess, rim, y / (s - 1f)); // lit rim band
                else if (d < 8f) col = Color.Lerp(new Color(0, 0, 0, .9f), wood, (d - 6f) / 2f);
                else col = wood;
                col.a *= Mathf.Clamp01(d + .5f);                              // anti-alias the outer edge
                px[y * s + x] = col;
            }
        // No border is set, so the disc should be drawn Simple: with Sliced mode a non-square rect
        // would distort it.
        return Finish(tex, px, 0);
    }
}
