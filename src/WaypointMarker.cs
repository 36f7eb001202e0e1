/*
 * Builds and updates one on-screen waypoint marker: a disc holding the pin's icon, with a name
 * label above it and a distance label below it. The constructor builds the UI objects under the
 * given parent. Set is meant to be called repeatedly with the current pin and distance. It caches
 * the last sprite, name and rounded metres so that the sprite and text are only reassigned when
 * they actually change.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace CleanHud
{
    internal sealed class WaypointMarker
    {
        public const float Size = 30f;

        public readonly RectTransform Root;
        public readonly CanvasGroup Group;

        private readonly Image _icon;
        private readonly TMP_Text _name;
        private readonly TMP_Text _distance;

        private Sprite _lastSprite;
        private string _lastName;
        /// <summary>
        /// Starts at -1 so that a first distance rounding to 0 still writes its text.
        /// </summary>
        private int _lastMeters = -1;

        public WaypointMarker(Transform parent)
        {
            Root = Theme.Rect("Waypoint", parent);
            Theme.Place(Root, new Vector2(.5f, .5f), new Vector2(.5f, .5f), Vector2.zero, new Vector2(Size, Size));
            Group = Root.gameObject.AddComponent<CanvasGroup>();
            // The marker never takes pointer input, so clicks pass through to whatever lies
            // beneath.
            Group.blocksRaycasts = false;
            Group.interactable = false;

            var ring = Theme.Image("Disc", Root, Theme.Disc, Color.white);
            Theme.Stretch(ring.rectTransform, 0f, 0f, 0f, 0f);

            _icon = Theme.Image("Icon", Root, null, Theme.Text);
            _icon.preserveAspect = true;
            Theme.Stretch(_icon.rectTransform, 7f, 7f, 7f, 7f);

            // Name sits above the disc, the distance below it.
            _name = Theme.Label("Name", Root, 15f, TextAlignmentOptions.Bottom, Theme.Text, true);
            Theme.Place(_name.rectTransform, new Vector2(.5f, 1f), new Vector2(.5f, 0f), new Vector2(0f, 3f), new Vector2(240f, 20f));
            _distance = Theme.Label("Distance", Root, 12f, TextAlignmentOptions.Top, Theme.TextDim, false);
            Theme.Place(_distance.rectTransform, new Vector2(.5f, 0f), new Vector2(.5f, 1f), new Vector2(0f, -2f), new Vector2(120f, 16f));
        }

        public void Set(Minimap.PinData pin, string displayName, bool persistent, float meters, bool atEdge)
        {
            if (pin.m_icon != _lastSprite)
            {
                _lastSprite = pin.m_icon;
                _icon.sprite = pin.m_icon;
            }

            // An empty string clears the name when the option is off or the marker sits at the
            // screen edge.
            var text = ModConfig.WaypointNames.Value && !atEdge ? displayName : "";
            if (text != _lastName)
            {
                _lastName = text;
                _name.text = text;
            }
            _name.color = persistent ? Theme.Bronze : Theme.Text;

            var show = ModConfig.WaypointDistance.Value;
            _distance.enabled = show;
            var rounded = Mathf.RoundToInt(meters);
            // The cache only advances while the label is shown, so the text kept while hidden
            // still matches _lastMeters.
            if (show && rounded != _lastMeters)
            {
                _lastMeters = rounded;
                // For example, 850 gives "850 m" and 1234 gives "1.2 km", formatted with the
                // current culture's decimal separator.
                _distance.text = rounded < 1000 ? rounded + " m" : (rounded / 1000f).ToString("0.0") + " km";
            }
        }
    }
}
