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
        private static bool _dumped;

        public static void Update(Minimap map)
        {
            // The restyle needs the enabled switch, the minimap option and a small map image. If
            // any is missing, whatever was applied is undone and nothing is drawn.
            bool flag = ModConfig.Enabled.Value && ModConfig.RestyleMinimap.Value && (Object)map.m_mapImageSmall != (Object)null;
            // A different Minimap instance means the old styling belongs to objects that may be
            // gone, so it is undone before restyling the new one.
            if (!flag || (Object)MinimapStyle._styledFor != (Object)map)
                MinimapStyle.Undo();
            if (!flag)
                return;
            if (MinimapStyle._style == null)
            {
                // The layout dump runs once per session, not once per restyle, so toggling the HUD
                // does not flood the log.
                if (!MinimapStyle._dumped)
                {
                    MinimapStyle._dumped = true;
                    Restyle.Dump("small minimap", (Object)map.m_smallRoot != (Object)null ? map.m_smallRoot.transform : (Transform)null, 5);
                }
                MinimapStyle._style = MinimapStyle.Apply(map);
                MinimapStyle._styledFor = map;
            }
            // Runs every frame while styled, but UpdateClock only rewrites the text when the
            // minute changes.
            MinimapStyle.UpdateClock();
        }

        public static void Undo()
        {
            MinimapStyle._style?.Undo();
            MinimapStyle._style = null;
            MinimapStyle._styledFor = null;
            MinimapStyle._clock = (TMP_Text)null;
            MinimapStyle._plaque = (RectTransform)null;
            // Resetting to -1 forces the next clock update to write text, because a real minute is
            // never negative.
            MinimapStyle._lastMinute = -1;
        }

        /// <summary>
        /// Hides the stock frame images around the small map, then adds a wood backing behind the
        /// map and a rim in front of it. It can also add a plaque with the clock. Everything
        /// created is tracked so Undo can remove it.
        /// </summary>
        private static Restyle Apply(Minimap map)
        {
            // Held from the start, so an error part-way leaves Undo what was already changed.
            Restyle restyle = MinimapStyle._style = new Restyle();
            RectTransform transform = ((Graphic)map.m_mapImageSmall).rectTransform;
            Transform parent = transform.parent;
            System.Collections.Generic.List<Transform> roots = new System.Collections.Generic.List<Transform>()
      {
        (Transform) transform,
        (Transform) map.m_pinRootSmall,
        (Transform) map.m_pinNameRootSmall,
        (Transform) map.m_smallMarker,
        (Transform) map.m_smallShipMarker,
        (Transform) map.m_windMarker
      };
            if ((Object)map.m_biomeNameSmall != (Object)null)
                roots.Add((Transform)map.m_biomeNameSmall.transform);
            // Images under the map, pins, markers or biome name are kept. Any image carrying a
            // Mask is also kept, because disabling it would stop the map from being clipped.
            foreach (Image image in map.m_smallRoot.GetComponentsInChildren<Image>(true))
            {
                if (!MinimapStyle.IsUnderAny(((Component)image).transform, roots) && !((Object)((Component)image).GetComponent<Mask>() != (Object)null))
                    restyle.Hide((Behaviour)image);
            }
            // The map's index is read before the wood is inserted. Giving that index to the wood
            // pushes the map up one place, so the wood draws behind it.
            int siblingIndex = ((Transform)transform).GetSiblingIndex();
            Image wood = restyle.Track<Image>(Theme.Image("CleanMapWood", parent, Theme.WoodSprite, Theme.Wood, Image.Type.Sliced, 1f));
            Theme.Match(((Graphic)wood).rectTransform, transform, 7f);
            ((Transform)wood.rectTransform).SetSiblingIndex(siblingIndex);
            Image rim = restyle.Track<Image>(Theme.Image("CleanMapRim", parent, Theme.Rim, Color.white, Image.Type.Sliced, 0.8f));
            Theme.Match(((Graphic)rim).rectTransform, transform, 7f);
            ((Transform)rim.rectTransform).SetSiblingIndex(((Transform)transform).GetSiblingIndex() + 1);
            if ((Object)map.m_biomeNameSmall != (Object)null)
                restyle.Text(map.m_biomeNameSmall, true, 0.0f, Theme.Text);
            if (ModConfig.ShowClock.Value)
            {
                RectTransform overlay = restyle.Track<RectTransform>(Theme.Rect("CleanMapOverlay", parent));
                Theme.Match(overlay, transform, 7f);
                ((Transform)overlay).SetSiblingIndex(((Transform)rim.rectTransform).GetSiblingIndex() + 1);
                MinimapStyle._plaque = Theme.Rect("Plaque", overlay);
                Theme.Place(MinimapStyle._plaque, new Vector2(0.5f, 0.0f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(150f, 24f));
                Theme.WoodPanel("Wood", MinimapStyle._plaque);
                Theme.RimOverlay(MinimapStyle._plaque, 0.6f, 0.0f);
                MinimapStyle._clock = Theme.Label("Clock", MinimapStyle._plaque, 15f, TextAlignmentOptions.Center, Theme.Text, true);
                Theme.Stretch(MinimapStyle._clock.rectTransform, 6f, 6f, 0.0f, 1f);
            }
            return restyle;
        }

        private static void UpdateClock()
        {
            if ((Object)MinimapStyle._clock == (Object)null)
                return;
            EnvMan instance = EnvMan.instance;
            if ((Object)instance == (Object)null)
                return;
            // The day fraction is turned into a minute of the day. For example, 0.5 gives 720,
            // which shows as 12:00. The % 1440 folds a fraction of exactly 1 back to minute 0.
            int minute = Mathf.FloorToInt(instance.GetDayFraction() * 24f * 60f) % 1440;
            if (minute == MinimapStyle._lastMinute)
                return;
            MinimapStyle._lastMinute = minute;
            MinimapStyle._clock.text = "Day " + instance.GetDay().ToString() + "  <color=#c9a46a>·</color>  " + (minute / 60).ToString("00") + ":" + (minute % 60).ToString("00");
        }

        private static bool IsUnderAny(Transform t, System.Collections.Generic.List<Transform> roots)
        {
            foreach (Transform transform in roots)
            {
                // Null roots are skipped, since some markers may not exist on a given map. The
                // root itself counts as a match, as well as its children.
                if ((Object)transform != (Object)null && ((Object)t == (Object)transform || t.IsChildOf(transform)))
                    return true;
            }
            return false;
        }

        private static int _lastMinute = -1;
    }
}
