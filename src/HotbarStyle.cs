using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CleanHud
{
    /// <summary>
    /// Walks the hotbar's own elements as they build and skins every one with the
    /// shared theme: gold for the equipped slot, wood for every slot, a rim on each.
    /// </summary>
    internal static class HotbarStyle
    {
        /// <summary>
        /// Child names the vanilla slot uses for its own parts; every other child image counts as
        /// background and is hidden.
        /// </summary>
        static readonly HashSet<string> Known = ["binding", "icon", "durability", "amount", "equiped", "queued", "selected"];
        /// <summary>
        /// Each slot is styled once; the Restyle stores what it changed so UndoAll can put it back.
        /// </summary>
        static readonly Dictionary<GameObject, Restyle> Styled = [];
        static readonly List<GameObject> Dead = [];
        static bool _dumped;

        /// <summary>Call from the vanilla hotbar refresh. The vanilla refresh stays in charge of icons, amounts and cooldowns.</summary>
        public static void Update(HotkeyBar bar)
        {
            if (!ModConfig.Enabled.Value || !ModConfig.RestyleHotbar.Value)
            {
                if (Styled.Count > 0) UndoAll();
                return;
            }
            foreach (HotkeyBar.ElementData element in bar.m_elements)
            {
                // Elements are recreated by the vanilla bar, so new objects get styled on the fly
                // and known ones are skipped.
                if (element.m_go == null || Styled.ContainsKey(element.m_go)) continue;
                if (!_dumped) { _dumped = true; Restyle.Dump("hotbar slot", element.m_go.transform, maxDepth: 6); }
                Styled[element.m_go] = Style(element.m_go);
            }
            // More entries than elements means some were destroyed; Unity-null keys are gathered
            // first because the dictionary cannot be changed while being enumerated.
            if (Styled.Count > bar.m_elements.Count)
            {
                Dead.Clear();
                foreach (GameObject go in Styled.Keys) if (go == null) Dead.Add(go);
                foreach (GameObject go in Dead) Styled.Remove(go);
            }
        }

        public static void UndoAll()
        {
            foreach (KeyValuePair<GameObject, Restyle> entry in Styled)
                if (entry.Key != null) entry.Value.Undo();
            Styled.Clear();
        }

        static Restyle Style(GameObject go)
        {
            // Held from the start, so an error part-way leaves UndoAll what was already changed.
            Restyle r = Styled[go] = new Restyle();
            Transform t = go.transform;

            // Hide every child image we don't know; covers vanilla "slot" backgrounds.
            foreach (Transform child in t)
            {
                if (Known.Contains(child.name)) continue;
                Image i = child.GetComponent<Image>();
                if (i != null) r.Hide(i);
            }

            // The element root draws the wood panel so the icon keeps its own rect.
            Image root = go.GetComponent<Image>();
            if (root != null) r.Image(root, Theme.WoodSprite, Theme.Wood, Image.Type.Sliced);
            else r.Track(Theme.WoodPanel("CleanWood", t)).transform.SetAsFirstSibling();

            Image rim = r.Track(Theme.RimOverlay(t, 0.8f));
            // Index 1 places the rim right after the background (first child) and under the icon
            // and labels.
            rim.transform.SetSiblingIndex(1);

            StyleImages(r, t.Find("equiped"), Theme.Rounded, new Color(1f, 0.76f, 0.32f, 0.32f), 1.6f);
            StyleImages(r, t.Find("queued"), Theme.Rounded, new Color(0.82f, 0.64f, 0.36f, 0.2f), 1.6f);
            StyleImages(r, t.Find("selected"), Theme.Rounded, new Color(1f, 0.95f, 0.8f, 0.3f), 1.6f);

            Transform dur = t.Find("durability");
            if (dur != null)
            {
                GuiBar gui = dur.GetComponent<GuiBar>();
                Image fill = gui != null && gui.m_bar != null ? gui.m_bar.GetComponent<Image>() : null;
                foreach (Image i in dur.GetComponentsInChildren<Image>(true))
                    if (i != fill) r.Image(i, null, Theme.Track);
                if (fill != null)
                {
                    r.Image(fill, Theme.Gradient, Theme.Durability);
                    Color original = gui.m_originalColor;
                    // The bar reapplies m_originalColor itself, so the fill colour is only kept by
                    // replacing that field too; undo restores the captured value if the bar still
                    // exists.
                    r.Do(() => gui.m_originalColor = Theme.Durability,
                         () => { if (gui != null) gui.m_originalColor = original; });
                }
            }

            r.Text(t.Find("binding")?.GetComponent<TMPro.TMP_Text>(), title: true, size: 0f, color: Theme.Bronze);
            r.Text(t.Find("amount")?.GetComponent<TMPro.TMP_Text>(), title: false, size: 0f, color: Theme.Text);
            return r;
        }

        static void StyleImages(Restyle r, Transform t, Sprite sprite, Color color, float ppu)
        {
            if (t == null) return;
            foreach (Image i in t.GetComponentsInChildren<Image>(true))
                r.Image(i, sprite, color, Image.Type.Sliced, ppu);
        }
    }
}
