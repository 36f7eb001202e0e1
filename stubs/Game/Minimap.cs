// Stand-in for the game's minimap: the small map's parts built in code, the map's pins with their
// labels, and the big map's pointer-to-world mapping.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Minimap : MonoBehaviour
{
    public enum MapMode { None, Small, Large }
    public enum PinType { Icon0, Icon1, Icon2, Icon3, Icon4, Death, Boss, Hildir1, Hildir2, Hildir3 }

    public class PinNameData
    {
        public TMP_Text PinNameText;
    }

    public class PinData
    {
        public string m_name;
        public PinType m_type;
        public Vector3 m_pos;
        public bool m_checked;
        public Sprite m_icon;
        public PinNameData m_NamePinData;
    }

    public static Minimap instance;
    private static readonly Dictionary<PinType, Sprite> Icons = new Dictionary<PinType, Sprite>();

    public readonly List<PinData> m_pins = new List<PinData>();
    public MapMode m_mode = MapMode.Small;
    public bool m_pinUpdateRequired;
    /// <summary>Metres of world per pixel of the big map, which is centred on the world's origin.</summary>
    public float m_largeZoom = 2f;
    public TMP_InputField m_nameInput;
    public GameObject m_smallRoot;
    public RawImage m_mapImageSmall;
    public RectTransform m_pinRootSmall, m_pinNameRootSmall, m_smallMarker, m_smallShipMarker, m_windMarker;
    public TMP_Text m_biomeNameSmall;

    /// <summary>A pin within ten pixels of the pointer is the one under it.</summary>
    public float PinInteractRadius => 10f * m_largeZoom;

    private void Awake()
    {
        instance = this;
        Vector2 middle = new Vector2(0.5f, 0.5f), size = new Vector2(200f, 200f);
        Transform small = Ui.Rect("small", transform, Vector2.one, new Vector2(-130f, -130f), new Vector2(220f, 220f));
        m_smallRoot = small.gameObject;
        Ui.Image("frame", small, middle, Vector2.zero, new Vector2(230f, 230f));
        Ui.Image("frame_shadow", small, middle, new Vector2(0f, -4f), new Vector2(236f, 236f));
        Transform mask = Ui.Image("mask", small, middle, Vector2.zero, size).transform;
        mask.gameObject.AddComponent<Mask>();
        m_mapImageSmall = Ui.Rect("map", mask, middle, Vector2.zero, size).gameObject.AddComponent<RawImage>();
        m_pinRootSmall = Ui.Rect("pin_root", mask, middle, Vector2.zero, size);
        m_pinNameRootSmall = Ui.Rect("pin_name_root", mask, middle, Vector2.zero, size);
        m_smallMarker = Ui.Image("player_marker", mask, middle, Vector2.zero, new Vector2(16f, 16f)).rectTransform;
        m_smallShipMarker = Ui.Image("ship_marker", mask, middle, Vector2.zero, new Vector2(16f, 16f)).rectTransform;
        m_windMarker = Ui.Image("WindIndicator", small, Vector2.one, Vector2.zero, new Vector2(24f, 24f)).rectTransform;
        m_biomeNameSmall = Ui.Text("biome", small, "Meadows", Ui.TitleFont);
        m_nameInput = Ui.Rect("pin_name_input", transform, middle, Vector2.zero, size).gameObject.AddComponent<TMP_InputField>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (!m_pinUpdateRequired) return;
        m_pinUpdateRequired = false;
        foreach (PinData pin in m_pins)
            if (pin.m_NamePinData != null) pin.m_NamePinData.PinNameText.text = Localization.instance.Localize(pin.m_name);
    }

    public static bool IsOpen() => instance != null && instance.m_mode == MapMode.Large;

    /// <summary>A pin as the player places it, with its icon and, when it has a name, its label.</summary>
    public PinData AddPin(Vector3 pos, PinType type, string name, bool isChecked)
    {
        if (!Icons.TryGetValue(type, out Sprite icon) || icon == null) Icons[type] = icon = Ui.Blank("mapicon_" + type);
        PinData pin = new PinData { m_name = name, m_type = type, m_pos = pos, m_checked = isChecked, m_icon = icon };
        if (!string.IsNullOrEmpty(name))
            pin.m_NamePinData = new PinNameData { PinNameText = Ui.Text("pin_name", m_pinNameRootSmall, Localization.instance.Localize(name)) };
        m_pins.Add(pin);
        return pin;
    }

    public void RemovePin(PinData pin)
    {
        m_pins.Remove(pin);
        if (pin.m_NamePinData != null) Destroy(pin.m_NamePinData.PinNameText.gameObject);
        m_pinUpdateRequired = true;
    }

    public Vector3 ScreenToWorldPoint(Vector3 screen)
        => new Vector3((screen.x - Screen.width / 2f) * m_largeZoom, 0f, (screen.y - Screen.height / 2f) * m_largeZoom);

    /// <summary>The nearest pin within the radius, on the ground plane. Every pin is drawn on the big
    /// map here, so each one counts as visible.</summary>
    public PinData GetClosestPin(Vector3 pos, float radius, bool mustBeVisible = true)
    {
        PinData best = null;
        float bestDistance = radius;
        foreach (PinData pin in m_pins)
        {
            float d = new Vector2(pin.m_pos.x - pos.x, pin.m_pos.z - pos.z).magnitude;
            if (d > bestDistance) continue;
            best = pin;
            bestDistance = d;
        }
        return best;
    }
}
