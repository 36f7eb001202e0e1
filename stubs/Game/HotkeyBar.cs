// Stand-in for the game's hotbar (HotkeyBar) and its durability bar (GuiBar): eight slots built in
// code with the parts the game's slot has.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class HotkeyBar : MonoBehaviour
{
    public class ElementData
    {
        public GameObject m_go;
    }

    public readonly List<ElementData> m_elements = new List<ElementData>();

    private void Update()
    {
        Player player = Player.m_localPlayer;
        if (player != null) UpdateIcons(player);
    }

    /// <summary>The slots are made the first time the bar is drawn for a player.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateIcons(Player player)
    {
        if (m_elements.Count > 0) return;
        for (int i = 0; i < 8; i++) m_elements.Add(new ElementData { m_go = Slot(i) });
    }

    private GameObject Slot(int i)
    {
        Vector2 middle = new Vector2(0.5f, 0.5f);
        Image root = Ui.Image("ElementData", transform, new Vector2(0f, 1f), new Vector2(40f + i * 74f, -40f), new Vector2(70f, 70f));
        Transform t = root.transform;
        Ui.Image("slot_shadow", t, middle, Vector2.zero, new Vector2(74f, 74f));
        Ui.Text("binding", t, (i + 1).ToString());
        Ui.Image("icon", t, middle, Vector2.zero, new Vector2(56f, 56f));
        RectTransform durability = Ui.Rect("durability", t, new Vector2(0.5f, 0f), new Vector2(0f, 6f), new Vector2(60f, 6f));
        Ui.Image("bkg", durability, middle, Vector2.zero, new Vector2(60f, 6f));
        Image fill = Ui.Image("bar", durability, middle, Vector2.zero, new Vector2(60f, 6f));
        fill.color = new Color(0.2f, 0.8f, 0.2f, 1f);
        GuiBar bar = durability.gameObject.AddComponent<GuiBar>();
        bar.m_bar = fill.rectTransform;
        bar.m_originalColor = fill.color;
        Ui.Text("amount", t, "");
        Ui.Image("equiped", t, middle, Vector2.zero, new Vector2(70f, 70f));
        Ui.Image("queued", t, middle, Vector2.zero, new Vector2(70f, 70f));
        Ui.Image("selected", t, middle, Vector2.zero, new Vector2(70f, 70f));
        return root.gameObject;
    }
}

public class GuiBar : MonoBehaviour
{
    public RectTransform m_bar;
    public Color m_originalColor;

    /// <summary>The fill is drawn in the bar's own colour each frame.</summary>
    private void Update()
    {
        Image fill = m_bar != null ? m_bar.GetComponent<Image>() : null;
        if (fill != null) fill.color = m_originalColor;
    }
}
