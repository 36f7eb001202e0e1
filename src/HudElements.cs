/*
 * Builds and updates the HUD widgets with Unity UI and TextMeshPro: a horizontal vitals bar, and
 * an icon tile that the food, power and status slots each wrap. Each widget creates its child
 * objects once in its constructor through the Theme helpers. After that, repeated Set calls write
 * fill sizes, colours and text. Text is rewritten only when the rounded values it shows change.
 * The last shown values are cached per widget and reset whenever the tile starts showing a
 * different item or effect.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CleanHud;

/// Vitals bar: dark track, delayed-damage trail, gradient fill and a value label off its
/// right end.
internal sealed class Bar
{
    public readonly RectTransform Root;
    public readonly float Height;
    private readonly RectTransform _fill, _trail;
    private readonly Image _fillImage;
    private readonly TMP_Text _value;
    private readonly Color _color;
    private readonly bool _lowWarning;
    /// <summary>
    /// Cached label inputs; the -1 starts make the first Set with non-negative values write the
    /// label.
    /// </summary>
    private VitalsText _lastMode;
    /// <summary>
    /// Starts full to match the SetFrac(_trail, 1f) done in the constructor.
    /// </summary>
    private float _trailFrac = 1f;
    private int _lastCur = -1, _lastMax = -1;

    public Bar(Transform parent, string name, Color color, float height, bool lowWarning)
    {
        Height = height;
        _color = color;
        _lowWarning = lowWarning;
        Root = Theme.Rect(name, parent);
        var inner = Theme.Rect("Inner", Root);
        Theme.Stretch(inner, 2, 2, 2, 2);
        var track = Theme.Flat("Track", inner, Theme.Track);
        Theme.Stretch(track.rectTransform, 0, 0, 0, 0);
        _trail = Theme.Flat("Trail", inner, Theme.Trail).rectTransform;
        _fillImage = Theme.Image("Fill", inner, Theme.Gradient, color, Image.Type.Simple, 1f);
        _fill = _fillImage.rectTransform;
        SetFrac(_trail, 1f);
        SetFrac(_fill, 1f);
        // Taller bars (14 px or more) get a stronger rim and a larger value font.
        Theme.RimOverlay(Root, height >= 14f ? 0.7f : 0.55f);

        // Value label just past the bar's right end.
        float font = height >= 14f ? 17f : 14f;
        // The label colour lies 70% of the way from the bar colour to Theme.Text, so it is mostly
        // text colour with a tint.
        _value = Theme.Label("Value", Root, font, TextAlignmentOptions.MidlineLeft, Color.Lerp(color, Theme.Text, 0.7f), title: true);
        Theme.Place(_value.rectTransform, new Vector2(1f, 0.5f), new Vector2(0f, 0.5f), new Vector2(10f, 1f), new Vector2(ValueWidth, 22f));
    }

    public const float ValueWidth = 140f; // width of the value label

    public void Set(float cur, float max, float dt)
    {
        // A non-positive max gives an empty bar rather than dividing by zero.
        float frac = max > 0f ? Mathf.Clamp01(cur / max) : 0f;
        SetFrac(_fill, frac);
        // A rising value moves the trail up at once; a falling one moves it at 0.6 of the bar's
        // width per second. For example, a drop from 1.0 to 0.4 takes the trail one second to
        // catch up.
        _trailFrac = frac >= _trailFrac ? frac : Mathf.MoveTowards(_trailFrac, frac, dt * 0.6f); // ghost slides down after the snap
        SetFrac(_trail, _trailFrac);
        // Below 25% a low-warning bar blends toward a warm orange by half of Theme.Pulse(7f);
        // other bars keep their base colour.
        _fillImage.color = _lowWarning && frac < 0.25f ? Color.Lerp(_color, new Color(1f, 0.55f, 0.4f), Theme.Pulse(7f) * 0.5f) : _color;

        // Ceiling rounding means 0.2 health shows as 1, never 0, which matches Percent's rule.
        int c = Mathf.CeilToInt(cur), m = Mathf.CeilToInt(max);
        var mode = ModConfig.TextMode.Value;
        // The fill above still updates on every call; only the string building is skipped when
        // nothing shown has changed.
        if (c == _lastCur && m == _lastMax && mode == _lastMode) return;
        _lastCur = c; _lastMax = m; _lastMode = mode;
        int pct = Percent(cur, max);
        switch (mode)
        {
            case VitalsText.Percent: _value.text = pct + "%"; break;
            case VitalsText.Value: _value.text = c + "<alpha=#88> / " + m; break;
            // Any mode other than Percent or Value shows both. The TMP rich-text tags dim the
            // separator and the max, and set the percentage smaller.
            default: _value.text = c + "<alpha=#88> / " + m + "  <alpha=#BB><size=80%>" + pct + "%"; break;
        }
    }

    /// Conservative rounding: 1% only above zero and 100% only at full, so a low bar never reads
    /// as empty while it still has health (or as full while it does not).
    public static int Percent(float cur, float max)
    {
        if (max <= 0f) return 0;
        if (cur >= max) return 100;
        // Example: cur 0.3 of 100 floors to 0 and is raised to 1; cur 99.9 floors to 99; a
        // negative cur gets a lower bound of 0.
        return Mathf.Clamp(Mathf.FloorToInt(cur / max * 100f), cur > 0f ? 1 : 0, 99);
    }

    /// <summary>
    /// Sizes the rect as the left fraction f of its parent by anchors alone, with zero offsets; f =
    /// 0 collapses it to nothing at the left edge.
    /// </summary>
    private static void SetFrac(RectTransform rt, float f)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = new Vector2(f, 1f);
        rt.pivot = new Vector2(0f, 0.5f);
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
    }
}

/// Wood-framed icon with a clock sweep, time text under it and an optional second line.
internal sealed class IconTile
{
    public readonly RectTransform Root;
    public readonly float Size;
    public const float TimeHeight = 17f; // time strip under the frame
    public const float SubHeight = 13f;  // optional second line under that
    public readonly Image Glow, Icon, Sweep;
    public readonly TMP_Text Time, Sub;
    /// <summary>
    /// The sentinel makes the next SetSeconds always write the text.
    /// </summary>
    private int _lastSecond = int.MinValue;

    public IconTile(Transform parent, string name, float size)
    {
        Size = size;
        Root = Theme.Rect(name, parent);
        Root.sizeDelta = new Vector2(size, size);

        // Created first, so Unity draws it beneath the wood, icon and sweep added after it.
        Glow = Theme.Image("Glow", Root, Theme.Rounded, Color.clear, Image.Type.Sliced, 1.4f);
        Theme.Stretch(Glow.rectTransform, -5, -5, -5, -5);
        Theme.WoodPanel("Wood", Root);
        Icon = Theme.Image("Icon", Root, null, Color.white);
        Icon.preserveAspect = true;
        // The icon inset is 13% of the tile; for a 44 px tile that is round(5.72) = 6 px.
        float inset = Mathf.Round(size * 0.13f);
        Theme.Stretch(Icon.rectTransform, inset, inset, inset, inset);
        // Drawn above the icon. With fillAmount 0 nothing is shaded.
        Sweep = Theme.Image("Sweep", Root, Theme.Solid, Theme.Shade, Image.Type.Filled);
        Sweep.fillMethod = Image.FillMethod.Radial360; // spent time shades the tile
        Sweep.fillOrigin = (int)Image.Origin360.Top;
        Sweep.fillClockwise = true;
        Sweep.fillAmount = 0f;
        Theme.Stretch(Sweep.rectTransform, 3, 3, 3, 3);
        Theme.RimOverlay(Root, 0.75f);

        // Time hangs just under the frame, the second line under that.
        Time = Theme.Label("Time", Root, 15f, TextAlignmentOptions.Top, Theme.Text, title: true);
        // The labels are wider than the tile so longer text is not cut at the frame.
        Theme.Place(Time.rectTransform, new Vector2(0.5f, 0f), new Vector2(0.5f, 1f), new Vector2(0f, -2f), new Vector2(size + 24f, TimeHeight));
        Sub = Theme.Label("Sub", Root, 11f, TextAlignmentOptions.Top, Theme.TextDim, title: false);
        // The offset of -19 equals the Time offset of -2 minus TimeHeight (17), so this line sits
        // just under the time strip.
        Theme.Place(Sub.rectTransform, new Vector2(0.5f, 0f), new Vector2(0.5f, 1f), new Vector2(0f, -19f), new Vector2(size + 28f, SubHeight));
    }

    public void SetSeconds(float seconds)
    {
        // Rounds up to whole seconds and rebuilds the text only when that number changes. For
        // example, 12.4 and 12.1 both give 13 and cause one write.
        int s = Mathf.CeilToInt(seconds);
        if (s == _lastSecond) return;
        _lastSecond = s;
        Time.text = Theme.Time(seconds);
    }

    /// <summary>
    /// Call this when the tile switches to other content, so the next SetSeconds cannot be skipped
    /// by a stale cached second.
    /// </summary>
    public void ResetSeconds() => _lastSecond = int.MinValue;

    public void SetGlow(Color c, float alpha)
    {
        // The alpha argument replaces c's own alpha; an alpha of 0 hides the glow.
        c.a = alpha;
        Glow.color = c;
    }
}

/// Food meter: draining green sweep + seconds (+ optional stats line).
internal sealed class FoodSlot
{
    public const float Size = 44f;
    public RectTransform Root => _tile.Root;
    private readonly IconTile _tile;
    private bool _wasEmpty;

    public FoodSlot(Transform parent, int index)
    {
        _tile = new IconTile(parent, "Food" + index, Size);
        ShowEmpty(true);
    }

    public void Set(Player.Food food)
    {
        // Missing food or item shows the empty state once; repeated empty calls do nothing
        // further.
        if (food == null || food.m_item == null) { if (!_wasEmpty) ShowEmpty(true); return; }
        if (_wasEmpty) ShowEmpty(false);

        var sprite = food.m_item.GetIcon();
        if (_tile.Icon.sprite != sprite) _tile.Icon.sprite = sprite;

        // The remaining seconds divide m_time by Game.m_foodRate, floored at 0.0001 to avoid
        // dividing by zero.
        float left = food.m_time / Mathf.Max(0.0001f, Game.m_foodRate);
        float full = food.m_item.m_shared.m_foodBurnTime;
        bool canEat = food.CanEatAgain();
        bool warn = left <= ModConfig.FoodWarnSeconds.Value;

        // The shaded share is 1 - m_time / burn time; for example, 900 of 1800 shades half the
        // tile. A zero burn time shades nothing.
        _tile.Sweep.fillAmount = full > 0f ? Mathf.Clamp01(1f - food.m_time / full) : 0f;
        // Colour priority: the warning pulse between Danger and Text, then Warn when the food can
        // be eaten again, else plain Text.
        _tile.Time.color = warn ? Color.Lerp(Theme.Danger, Theme.Text, Theme.Pulse(6f) * 0.6f) : (canEat ? Theme.Warn : Theme.Text);
        _tile.SetSeconds(left);
        // The glow shows only while the food can be eaten again; it turns Danger-coloured once the
        // warning threshold is reached.
        _tile.SetGlow(warn ? Theme.Danger : Theme.Warn, canEat ? 0.25f + 0.4f * Theme.Pulse(4f) : 0f);

        // the stat numbers can jump every frame (regen, other meals), so text churn is gated
        bool showStats = ModConfig.ShowFoodStats.Value;
        int h = Mathf.RoundToInt(food.m_health), st = Mathf.RoundToInt(food.m_stamina), e = Mathf.RoundToInt(food.m_eitr);
        // Packs the three rounded stats into one int. For example, h 50, st 30, e 0 gives
        // 50030000. Hidden stats use -2, so a toggle writes one empty string.
        int key = showStats ? (h * 1000 + st) * 1000 + e : -2;
        if (key == _lastStatsKey) return;
        _lastStatsKey = key;
        _tile.Sub.text = showStats
            ? "<color=#e2705e>" + h + "</color> <color=#f2c45a>" + st + "</color>" + (e > 0 ? " <color=#8e9cff>" + e + "</color>" : "")
            : "";
    }

    /// <summary>
    /// The start value of -1 differs from the hidden-stats key -2, and ShowEmpty resets it so the
    /// next filled Set rewrites Sub.
    /// </summary>
    private int _lastStatsKey = -1;

    /// Empty slot: icon and texts hidden, frame dimmed.
    private void ShowEmpty(bool empty)
    {
        _wasEmpty = empty;
        _tile.Icon.enabled = !empty;
        _tile.Time.enabled = !empty;
        _tile.Sub.enabled = !empty;
        _tile.Sweep.fillAmount = 0f;
        _tile.SetGlow(Color.clear, 0f);
        _tile.ResetSeconds();
        _lastStatsKey = -1;
        // The includeInactive flag also collects disabled children; the list is static and shared
        // by every FoodSlot to avoid a new list per call.
        _tile.Root.GetComponentsInChildren(true, Graphics);
        foreach (var g in Graphics)
            if (g != _tile.Icon && g != _tile.Glow) g.canvasRenderer.SetAlpha(empty ? 0.45f : 1f);
    }
    private static readonly List<Graphic> Graphics = new();
}

/// Cooldown readout for Forsaken Powers.
internal sealed class PowerSlot
{
    public RectTransform Root => _tile.Root;
    private readonly IconTile _tile;
    private StatusEffect _last;
    private bool _wasReady;

    public PowerSlot(Transform parent)
    {
        // Uses FoodSlot.Size so the power tile matches the food tiles.
        _tile = new IconTile(parent, "ForsakenPower", FoodSlot.Size);
    }

    public void Set(StatusEffect power, float cooldown)
    {
        // The power is dereferenced, so it must be non-null. Clearing _wasReady makes a power that
        // is already ready write its ready text.
        if (power != _last)
        {
            _last = power;
            _tile.Icon.sprite = power.m_icon;
            _tile.Sub.text = Localization.instance != null ? Localization.instance.Localize(power.m_name) : power.m_name;
            _tile.ResetSeconds();
            _wasReady = false;
        }
        // The name line follows the food-stats setting.
        _tile.Sub.enabled = ModConfig.ShowFoodStats.Value;

        bool ready = cooldown <= 0f;
        if (ready)
        {
            // The ready text is written once per transition. ResetSeconds makes the next
            // cooldown's first SetSeconds write its time over it.
            if (!_wasReady) { _tile.Time.text = Localization.instance != null ? Localization.instance.Localize("$hud_ready") : "Ready"; _tile.ResetSeconds(); }
            _tile.Sweep.fillAmount = 0f;
            _tile.Icon.color = Color.white;
            _tile.Time.color = Theme.Warn;
            _tile.SetGlow(Theme.Warn, 0.22f + 0.12f * Theme.Pulse(2f));
        }
        else
        {
            // Taking the larger value keeps the fraction at or below 1. For example, 300 s left of
            // a 1200 s cooldown shades a quarter, and the shaded part shrinks as time runs.
            float total = Mathf.Max(cooldown, power.m_cooldown);
            _tile.Sweep.fillAmount = total > 0f ? Mathf.Clamp01(cooldown / total) : 0f;
            _tile.Icon.color = new Color(0.8f, 0.8f, 0.8f, 0.7f);
            _tile.Time.color = Theme.TextDim;
            _tile.SetGlow(Color.clear, 0f);
            _tile.SetSeconds(cooldown);
        }
        _wasReady = ready;
    }
}

/// Potion/effect tile (same visual language as food).
internal sealed class StatusTile
{
    public const float Size = 40f;
    public RectTransform Root => _tile.Root;
    private readonly IconTile _tile;
    private StatusEffect _last;
    private string _lastIconText;

    public StatusTile(Transform parent)
    {
        _tile = new IconTile(parent, "Effect", Size);
    }

    public void Set(StatusEffect se)
    {
        // The effect is dereferenced, so it must be non-null.
        if (se != _last)
        {
            _last = se;
            _tile.Icon.sprite = se.m_icon;
            _tile.Sub.text = Localization.instance != null ? Localization.instance.Localize(se.m_name) : se.m_name;
            _tile.ResetSeconds();
            // Null makes the next non-null badge text write.
            _lastIconText = null;
        }
        _tile.Sub.enabled = ModConfig.StatusShowNames.Value;
        _tile.Icon.color = se.m_cooldownIcon ? new Color(0.75f, 0.75f, 0.75f, 0.55f) : Color.white;
        _tile.SetGlow(Theme.Danger, se.m_flashIcon ? 0.3f + 0.5f * Theme.Pulse(10f) : 0f);

        // Only timed effects (m_ttl > 0) get a sweep and a countdown. For example, ttl 60 with 15
        // s left shades 0.75, and under 10 s the time turns Warn unless it is a cooldown icon.
        if (se.m_ttl > 0f)
        {
            float left = Mathf.Max(0f, se.GetRemaningTime());
            _tile.Sweep.fillAmount = Mathf.Clamp01(1f - left / se.m_ttl);
            _tile.Time.color = left <= 10f && !se.m_cooldownIcon ? Theme.Warn : Theme.Text;
            _tile.SetSeconds(left);
        }
        else
        {
            _tile.Sweep.fillAmount = 0f;
            _tile.Time.color = Theme.Text;
            string t = se.GetIconText(); // badge text, set only when it changes
            if (t != _lastIconText) { _lastIconText = t; _tile.Time.text = t; }
        }
    }
}
