/*
 * Replaces the small minimap's frame with a wood panel and rim, restyles the biome label and can
 * add a day-and-time plaque, then puts it all back when styling is no longer wanted. Update
 * decides each call: it undoes when styling is off or the Minimap instance has changed, and runs
 * Apply once per map. The static fields hold that one styling session, and Undo clears them
 * together. UpdateClock rewrites the label only when the in-game minute changes.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CleanHud
{
    internal static class MinimapStyle
    {
        private static Restyle _style;
        private static Minimap _styledFor;
        private static TMP_Text _clock;
        private static RectTransform _plaque;
        /// <summary>
        /// Set on the first Apply and never cleared, so the layout dump is attempted at most once
        /// while this class lives, even across Undo.
        /// </summary>
        private static bool _dumped;

        public static void Update(Minimap map)
        {
            // A different Minimap instance triggers Undo before restyling, so controls added to an
            // old map never stay beside a new one; with nothing applied, Undo only resets fields.
            bool wanted = ModConfig.Enabled.Value && ModConfig.RestyleMinimap.Value && map.m_mapImageSmall != null;
            if (!wanted || _styledFor != map)
                Undo();
            if (!wanted)
                return;
            if (_style == null)
            {
                if (!_dumped)
                {
                    _dumped = true;
                    Restyle.Dump("small minimap", map.m_smallRoot != null ? map.m_smallRoot.transform : null, 5);
                }
                _style = Apply(map);
                _styledFor = map;
            }
            UpdateClock();
        }

        public static void Undo()
        {
            _style?.Undo();
            _style = null;
            _styledFor = null;
            _clock = null;
            _plaque = null;
            // -1 is a value the minute calculation cannot produce, so the next clock update always
            // writes its text.
            _lastMinute = -1;
        }

        private static Restyle Apply(Minimap map)
        {
            // Held from the start, so an error part-way leaves Undo what was already changed.
            Restyle restyle = _style = new Restyle();
            RectTransform mapRect = map.m_mapImageSmall.rectTransform;
            Transform parent = mapRect.parent;
            List<Transform> roots = new List<Transform>()
            {
                mapRect,
                map.m_pinRootSmall,
                map.m_pinNameRootSmall,
                map.m_smallMarker,
                map.m_smallShipMarker,
                map.m_windMarker
            };
            if (map.m_biomeNameSmall != null)
                roots.Add(map.m_biomeNameSmall.transform);
            // Images inside the kept roots stay visible, as do Images that carry a Mask, because a
            // Mask whose Image is disabled stops clipping its children.
            foreach (Image image in map.m_smallRoot.GetComponentsInChildren<Image>(true))
            {
                if (!IsUnderAny(image.transform, roots) && image.GetComponent<Mask>() == null)
                    restyle.Hide(image);
            }
            // Inserting the wood at the map's old index shifts the map up by one, so the wood
            // draws behind it; the rim goes just after the map. With the map at index 2: wood 2,
            // map 3, rim 4, and the overlay 5.
            int siblingIndex = mapRect.GetSiblingIndex();
            Image wood = restyle.Track(Theme.Image("CleanMapWood", parent, Theme.WoodSprite, Theme.Wood, Image.Type.Sliced, 1f));
            Theme.Match(wood.rectTransform, mapRect, 7f);
            wood.rectTransform.SetSiblingIndex(siblingIndex);
            Image rim = restyle.Track(Theme.Image("CleanMapRim", parent, Theme.Rim, Color.white, Image.Type.Sliced, 0.8f));
            Theme.Match(rim.rectTransform, mapRect, 7f);
            rim.rectTransform.SetSiblingIndex(mapRect.GetSiblingIndex() + 1);
            if (map.m_biomeNameSmall != null)
                restyle.Text(map.m_biomeNameSmall, true, 0f, Theme.Text);
            if (ModConfig.ShowClock.Value)
            {
                RectTransform overlay = restyle.Track(Theme.Rect("CleanMapOverlay", parent));
                Theme.Match(overlay, mapRect, 7f);
                overlay.SetSiblingIndex(rim.rectTransform.GetSiblingIndex() + 1);
                _plaque = Theme.Rect("Plaque", overlay);
                Theme.Place(_plaque, new Vector2(0.5f, 0f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(150f, 24f));
                Theme.WoodPanel("Wood", _plaque);
                Theme.RimOverlay(_plaque, 0.6f, 0f);
                _clock = Theme.Label("Clock", _plaque, 15f, TextAlignmentOptions.Center, Theme.Text, true);
                Theme.Stretch(_clock.rectTransform, 6f, 6f, 0f, 1f);
            }
            return restyle;
        }

        private static void UpdateClock()
        {
            if (_clock == null)
                return;
            EnvMan env = EnvMan.instance;
            if (env == null)
                return;
            // The day fraction times 1440 gives minutes since midnight, and the modulo folds a
            // fraction of 1.0 back to 0; a fraction of 0.75 gives 1080, shown as 18:00.
            int minute = Mathf.FloorToInt(env.GetDayFraction() * 24f * 60f) % 1440;
            if (minute == _lastMinute)
                return;
            _lastMinute = minute;
            _clock.text = "Day " + env.GetDay() + "  <color=#c9a46a>·</color>  " + (minute / 60).ToString("00") + ":" + (minute % 60).ToString("00");
        }

        private static bool IsUnderAny(Transform t, List<Transform> roots)
        {
            foreach (Transform root in roots)
            {
                if (root != null && (t == root || t.IsChildOf(root)))
                    return true;
            }
            return false;
        }

        private static int _lastMinute = -1;
    }
}
