/*
 * Builds a replacement HUD under the game's HUD root and fills it every frame from the local
 * player, hiding the matching vanilla pieces by setting their CanvasGroup alpha. Build creates the
 * container, the vitals block (food row, power slot, health, stamina and eitr bars) and the
 * status-effect root, then gathers the vanilla groups it may hide. Destroy makes those groups
 * visible again and tears everything down. Refresh decides from config and player presence what
 * shows, then fills vitals and status tiles. Layout is redone only when a packed key of layout
 * inputs changes, and a vitals relayout clears the status key because status placement depends on
 * the vitals height.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace CleanHud
{
    /// <summary>Owns the whole replacement HUD: build it once, fill it every frame.</summary>
    internal static class CleanHudUi
    {
        const float BarGap = 9f;
        const float FoodGap = 10f;
        const float StatusGapX = 10f;
        const float StatusGapY = 6f;

        static RectTransform _container, _vitals, _foodRow, _statusRoot;
        static Bar _health, _stamina, _eitr;
        const float PowerGap = 18f;
        static PowerSlot _power;
        /// <summary>
        /// Always three slots; foods past the third are not shown, and slots without a food are set
        /// to null.
        /// </summary>
        static readonly FoodSlot[] Food = new FoodSlot[3];
        /// <summary>
        /// Grows to the largest effect count seen and only shrinks in Destroy; unused tiles are
        /// deactivated instead of removed.
        /// </summary>
        static readonly List<StatusTile> Tiles = [];
        /// <summary>
        /// Reused buffer, cleared before every status refresh.
        /// </summary>
        static readonly List<StatusEffect> Effects = [];

        /// <summary>
        /// Kept as the anchor reference for the default status placement, separate from the
        /// CanvasGroup used to hide it.
        /// </summary>
        static RectTransform _vanillaStatusRoot;
        static CanvasGroup _vanillaStatus, _vanillaPower;
        static readonly List<CanvasGroup> VanillaVitals = [], CenterStamina = [], CenterEitr = [];
        static float _vitalsHeight;
        /// <summary>
        /// -1 marks "not laid out yet", so the first refresh after Build or Destroy runs a full
        /// layout.
        /// </summary>
        static int _vitalsLayoutKey = -1, _statusLayoutKey = -1;

        /// <summary>True whenever the replacement vitals block carries the information.</summary>
        public static bool VanillaVitalsHidden { get; private set; }

        public static void Build(Hud hud)
        {
            // Tears down any earlier build first, so a second Build does not stack containers and
            // vanilla groups start visible.
            Destroy();
            Theme.LoadFonts(hud);

            _container = Theme.Rect("CleanHud", hud.m_rootObject.transform);
            Theme.Stretch(_container);
            // Last sibling draws on top of the vanilla HUD elements under the same root.
            _container.SetAsLastSibling();

            Waypoints.Build(_container);

            _vitals = Theme.Rect("Vitals", _container);
            _foodRow = Theme.Rect("FoodRow", _vitals);
            for (int i = 0; i < Food.Length; i++) Food[i] = new FoodSlot(_foodRow, i);
            _power = new PowerSlot(_foodRow);
            _health = new Bar(_vitals, "Health", Theme.Health, 16f, true);
            _stamina = new Bar(_vitals, "Stamina", Theme.Stamina, 11f, false);
            _eitr = new Bar(_vitals, "Eitr", Theme.Eitr, 11f, false);
            _vanillaStatusRoot = hud.m_statusEffectListRoot;
            _statusRoot = Theme.Rect("StatusEffects", _container);

            CollectVanillaVitals(hud);
            // GetGroup adds a CanvasGroup when the object has none, so hiding works on any vanilla
            // element.
            _vanillaStatus = hud.m_statusEffectListRoot != null ? GetGroup(hud.m_statusEffectListRoot.gameObject) : null;
            _vanillaPower = hud.m_gpRoot != null ? GetGroup(hud.m_gpRoot.gameObject) : null;
            // Each child of the center bar roots gets its own group rather than the root itself.
            CollectChildren(hud.m_staminaBar2Root, CenterStamina);
            CollectChildren(hud.m_eitrBarRoot, CenterEitr);

            if (hud.m_healthPanel != null) Restyle.Dump("vanilla health panel", hud.m_healthPanel, maxDepth: 3);
            Plugin.Log.LogInfo($"Clean HUD built under '{hud.m_rootObject.name}' (rect: {_container.rect.size}).");
        }

        public static void Destroy()
        {
            // Visibility is restored before the lists are cleared; clearing first would leave
            // vanilla elements stuck at alpha 0.
            SetVanillaVisible(VanillaVitals, true);
            if (_vanillaStatus != null) SetVanillaVisible(_vanillaStatus, true);
            if (_vanillaPower != null) SetVanillaVisible(_vanillaPower, true);
            SetVanillaVisible(CenterStamina, true);
            SetVanillaVisible(CenterEitr, true);
            CenterStamina.Clear();
            CenterEitr.Clear();
            VanillaVitals.Clear();
            _vanillaStatus = _vanillaPower = null;
            VanillaVitalsHidden = false;
            Waypoints.Destroy();
            // The status root is destroyed on its own because PlaceAtVanillaStatus may have moved
            // it under the vanilla parent, outside the container.
            if (_statusRoot != null) Object.Destroy(_statusRoot.gameObject);
            if (_container != null) Object.Destroy(_container.gameObject);
            _statusRoot = null;
            _container = null;
            Tiles.Clear();
            // Forces both layouts to run again after the next Build.
            _vitalsLayoutKey = _statusLayoutKey = -1;
        }

        public static void Refresh(float dt)
        {
            // Nothing to fill until Build has succeeded, or after Destroy.
            if (_container == null) return;
            Player player = Player.m_localPlayer;
            bool alive = ModConfig.Enabled.Value && player != null;
            bool vitals = alive && ModConfig.ShowVitals.Value;
            bool status = alive && ModConfig.ShowStatusBar.Value;
            // For example, ShowVitals and HideVanillaVitals both on, with a player present, hide
            // the vanilla bars; with no player everything vanilla stays visible.
            VanillaVitalsHidden = vitals && ModConfig.HideVanillaVitals.Value;

            SetVanillaVisible(VanillaVitals, !VanillaVitalsHidden);
            if (_vanillaStatus != null) SetVanillaVisible(_vanillaStatus, !status || !ModConfig.HideVanillaStatus.Value);
            // The vanilla power icon is hidden only when the vanilla vitals are hidden and the
            // replacement shows the power.
            if (_vanillaPower != null) SetVanillaVisible(_vanillaPower, !VanillaVitalsHidden || !ModConfig.ShowForsakenPower.Value);
            SetVanillaVisible(CenterStamina, !alive || !ModConfig.HideCenterStamina.Value);
            SetVanillaVisible(CenterEitr, !alive || !ModConfig.HideCenterEitr.Value);

            SetActive(_container, alive);
            // The status root is toggled separately because it may be parented outside the
            // container, where the container's active state does not reach it.
            SetActive(_statusRoot, status);
            if (!alive) return;

            SetActive(_vitals, vitals);
            if (vitals) RefreshVitals(player, dt);
            if (status) RefreshStatus(player);
            Waypoints.Refresh(player);
        }

        static void RefreshVitals(Player player, float dt)
        {
            float maxEitr = player.GetMaxEitr();
            bool hasEitr = maxEitr > 0f;
            bool showFood = ModConfig.ShowFood.Value, showStats = ModConfig.ShowFoodStats.Value;
            float width = ModConfig.VitalsWidth.Value;
            StatusEffect power = null;
            float powerTtl = 0f;
            if (ModConfig.ShowForsakenPower.Value) player.GetGuardianPowerHUD(out power, out powerTtl);
            bool showPower = power != null;

            // Flags in bits 0-3, rounded width from bit 4. For example, eitr, food, power and no
            // stats at width 300 give 1|2|8|(300<<4) = 4811.
            int key = (hasEitr ? 1 : 0) | (showFood ? 2 : 0) | (showStats ? 4 : 0) | (showPower ? 8 : 0) | Mathf.RoundToInt(width) << 4;
            if (key != _vitalsLayoutKey)
            {
                _vitalsLayoutKey = key;
                LayoutVitals(width, hasEitr, showFood, showStats, showPower);
            }
            if (showPower) _power.Set(power, powerTtl);

            float scale = ModConfig.Scale.Value;
            // Scale and offset are not in the key, so they are applied every frame and take effect
            // without a relayout.
            _vitals.localScale = new Vector3(scale, scale, 1f);
            _vitals.anchoredPosition = ModConfig.VitalsOffset.Value;

            _health.Set(player.GetHealth(), player.GetMaxHealth(), dt);
            _stamina.Set(player.GetStamina(), player.GetMaxStamina(), dt);
            if (hasEitr) _eitr.Set(player.GetEitr(), maxEitr, dt);

            if (!showFood) return;
            List<Player.Food> foods = player.GetFoods();
            for (int i = 0; i < Food.Length; i++)
                Food[i].Set(i < foods.Count ? foods[i] : null);
        }

        static void LayoutVitals(float width, bool eitr, bool food, bool stats, bool power)
        {
            // Rows stack downward from the top-left corner; y falls by each row's height plus its
            // gap.
            float y = 0f;
            void Row(RectTransform rt, float h, float gapAfter)
            {
                Theme.Place(rt, new Vector2(0, 1), new Vector2(0, 1), new Vector2(0, y), new Vector2(width, h));
                y -= h + gapAfter;
            }
            bool foodRow = food || power;
            SetActive(_foodRow, foodRow);
            if (foodRow)
            {
                // Height of the text under the food icons, plus the stats line when stats are
                // shown.
                float textLine = IconTile.TimeHeight + (stats ? IconTile.SubHeight : 0f) + 4f;
                Row(_foodRow, FoodSlot.Size, textLine + 6f);
                for (int i = 0; i < Food.Length; i++)
                {
                    SetActive(Food[i].Root, food);
                    Theme.Place(Food[i].Root, new Vector2(0, 1), new Vector2(0, 1), new Vector2(i * (FoodSlot.Size + FoodGap), 0f), new Vector2(FoodSlot.Size, FoodSlot.Size));
                }
                // The power slot follows the last food slot with a wider gap: 3 × (Size + 10) − 10
                // + 18 = 3 × Size + 38. Without food it moves to x = 0.
                float powerX = food ? Food.Length * (FoodSlot.Size + FoodGap) - FoodGap + PowerGap : 0f;
                Theme.Place(_power.Root, new Vector2(0, 1), new Vector2(0, 1), new Vector2(powerX, 0f), new Vector2(FoodSlot.Size, FoodSlot.Size));
            }
            SetActive(_power.Root, power);
            Row(_health.Root, _health.Height, BarGap);
            Row(_stamina.Root, _stamina.Height, BarGap);
            SetActive(_eitr.Root, eitr);
            if (eitr) Row(_eitr.Root, _eitr.Height, BarGap);
            // The running drop minus the trailing gap after the last bar gives the block height.
            _vitalsHeight = -y - BarGap;
            // Anchored bottom-left at the offset; extra width makes room for the bars' value text.
            Theme.Place(_vitals, Vector2.zero, Vector2.zero, ModConfig.VitalsOffset.Value, new Vector2(width + Bar.ValueWidth, _vitalsHeight));
            // Status placed above the vitals depends on _vitalsHeight, so the status layout must
            // run again.
            _statusLayoutKey = -1;
        }

        static void RefreshStatus(Player player)
        {
            Effects.Clear();
            player.GetSEMan().GetHUDStatusEffects(Effects);
            while (Tiles.Count < Effects.Count) Tiles.Add(new StatusTile(_statusRoot));
            for (int i = 0; i < Tiles.Count; i++)
            {
                bool used = i < Effects.Count;
                SetActive(Tiles[i].Root, used);
                if (used) Tiles[i].Set(Effects[i]);
            }

            StatusPlacement placement = ModConfig.StatusPosition.Value;
            // At least 1, because LayoutStatus divides by it.
            int perRow = Mathf.Max(1, ModConfig.StatusPerRow.Value);
            bool names = ModConfig.StatusShowNames.Value;
            // Count in bits 0-7, per-row in 8-15, placement from 16, names at 20, vitals at 21 and
            // the clock's shift of the vanilla column at 22; counts of 256 or more spill into the
            // per-row bits.
            int key = Effects.Count | perRow << 8 | (int)placement << 16 | (names ? 1 : 0) << 20
                | (ModConfig.ShowVitals.Value ? 1 : 0) << 21
                | (ModConfig.ShowClock.Value && ModConfig.RestyleMinimap.Value ? 1 : 0) << 22;
            if (key != _statusLayoutKey)
            {
                _statusLayoutKey = key;
                LayoutStatus(placement, perRow, names);
            }

            float scale = ModConfig.Scale.Value;
            _statusRoot.localScale = new Vector3(scale, scale, 1f);
            // Scale and vitals offset are not in the key, so the above-vitals position is
            // recomputed every frame.
            if (placement == StatusPlacement.AboveVitals) _statusRoot.anchoredPosition = AboveVitalsPosition();
        }

        static void LayoutStatus(StatusPlacement placement, int perRow, bool names)
        {
            const float Cell = StatusTile.Size + StatusGapX;
            float linesH = IconTile.TimeHeight + (names ? IconTile.SubHeight : 0f);
            float rowH = StatusTile.Size + linesH + StatusGapY;
            int count = Effects.Count;
            Vector2 pivot;
            switch (placement)
            {
                case StatusPlacement.TopCenter:
                    pivot = new Vector2(0.5f, 1f);
                    // Moves the root back from the vanilla parent when an earlier layout used the
                    // default placement.
                    if (_statusRoot.parent != _container) _statusRoot.SetParent(_container, false);
                    Theme.Place(_statusRoot, new Vector2(0.5f, 1f), pivot, new Vector2(0f, -24f), Vector2.zero);
                    break;
                case StatusPlacement.AboveVitals:
                    pivot = Vector2.zero;
                    if (_statusRoot.parent != _container) _statusRoot.SetParent(_container, false);
                    Theme.Place(_statusRoot, Vector2.zero, pivot, AboveVitalsPosition(), Vector2.zero);
                    break;
                default:
                    pivot = Vector2.one;
                    PlaceAtVanillaStatus();
                    break;
            }

            // Ceiling division with a floor of one row. For example, 5 effects at 3 per row give
            // (5 + 2) / 3 = 2 rows.
            int rows = Mathf.Max(1, (count + perRow - 1) / perRow);
            for (int i = 0; i < count; i++)
            {
                int row = i / perRow, col = i % perRow;
                Vector2 pos;
                switch (placement)
                {
                    case StatusPlacement.TopCenter:
                        // Centers each row on its own width. With 5 effects at 3 per row, row 1
                        // holds min(3, 5 − 3) = 2 tiles, so 2 × Cell − StatusGapX.
                        float rowW = Mathf.Min(perRow, count - row * perRow) * Cell - StatusGapX;
                        pos = new Vector2(-rowW * 0.5f + col * Cell + 20f, -row * rowH);
                        break;
                    case StatusPlacement.AboveVitals:
                        // Rows fill upward, so row 0 sits highest. Adding linesH keeps the text
                        // under the lowest row above the anchor.
                        pos = new Vector2(col * Cell, (rows - 1 - row) * rowH + linesH);
                        break;
                    default:
                        // Default columns grow leftward from the right-anchored root.
                        pos = new Vector2(-col * Cell, -row * rowH);
                        break;
                }
                Theme.Place(Tiles[i].Root, Vector2.zero, pivot, pos, new Vector2(StatusTile.Size, StatusTile.Size));
            }
        }

        static Vector2 AboveVitalsPosition()
        {
            Vector2 pos = ModConfig.VitalsOffset.Value;
            // _vitalsHeight is in unscaled units while the vitals block is scaled, so the height
            // plus a 14-unit margin is multiplied by Scale.
            if (ModConfig.ShowVitals.Value) pos += new Vector2(0f, (_vitalsHeight + 14f) * ModConfig.Scale.Value);
            return pos;
        }

        /// <summary>Anchors to the vanilla status column, shifted down when the clock is shown.</summary>
        static void PlaceAtVanillaStatus()
        {
            RectTransform vanilla = _vanillaStatusRoot;
            // Without a vanilla status root, falls back to a fixed spot near the container's
            // top-right corner.
            if (vanilla == null)
            {
                if (_statusRoot.parent != _container) _statusRoot.SetParent(_container, false);
                Theme.Place(_statusRoot, Vector2.one, Vector2.one, new Vector2(-24f, -260f), Vector2.zero);
                return;
            }
            if (_statusRoot.parent != vanilla.parent) _statusRoot.SetParent(vanilla.parent, false);
            // Placed directly after the vanilla column so it draws above it.
            _statusRoot.SetSiblingIndex(vanilla.GetSiblingIndex() + 1);
            _statusRoot.anchorMin = vanilla.anchorMin;
            _statusRoot.anchorMax = vanilla.anchorMax;
            _statusRoot.pivot = new Vector2(1f, 1f);
            // The -18 shift applies only when the clock and minimap restyle are both on, matching
            // bit 22 of the status key.
            _statusRoot.anchoredPosition = vanilla.anchoredPosition + new Vector2(-4f, ModConfig.ShowClock.Value && ModConfig.RestyleMinimap.Value ? -18f : 0f);
            _statusRoot.sizeDelta = Vector2.zero;
        }

        /// <summary>Every image and text of the vanilla bars and food, hidden as one block.</summary>
        static void CollectVanillaVitals(Hud hud)
        {
            // Null components are skipped, so missing vanilla fields add nothing to the list.
            void Add(Component c) { if (c != null) VanillaVitals.Add(GetGroup(c.gameObject)); }
            Add(hud.m_healthPanel);
            Add(hud.m_foodBarRoot);
            Add(hud.m_foodBaseBar);
            Add(hud.m_foodIcon);
            Add(hud.m_foodText);
            if (hud.m_foodBars != null) foreach (var i in hud.m_foodBars) Add(i);
            if (hud.m_foodIcons != null) foreach (var i in hud.m_foodIcons) Add(i);
            if (hud.m_foodTime != null) foreach (var i in hud.m_foodTime) Add(i);
        }

        static void CollectChildren(RectTransform root, List<CanvasGroup> into)
        {
            if (root == null) return;
            foreach (Transform child in root) into.Add(GetGroup(child.gameObject));
        }

        static CanvasGroup GetGroup(GameObject go)
        {
            CanvasGroup g = go.GetComponent<CanvasGroup>();
            // Reuses an existing group so repeated Builds do not pile up CanvasGroups.
            return g != null ? g : go.AddComponent<CanvasGroup>();
        }

        static void SetVanillaVisible(List<CanvasGroup> groups, bool visible)
        {
            foreach (CanvasGroup g in groups) SetVanillaVisible(g, visible);
        }

        /// <summary>Hides through alpha and raycast blocking; the object itself stays active.</summary>
        static void SetVanillaVisible(CanvasGroup g, bool visible)
        {
            if (g == null) return;
            float alpha = visible ? 1f : 0f;
            // Returns early when the alpha already matches, so per-frame calls write nothing.
            // blocksRaycasts changes only together with alpha.
            if (g.alpha == alpha) return;
            g.alpha = alpha;
            g.blocksRaycasts = visible;
        }

        static void SetActive(Component c, bool active)
        {
            // Calls SetActive only when the state differs, since this runs every frame.
            if (c.gameObject.activeSelf != active) c.gameObject.SetActive(active);
        }
    }
}
