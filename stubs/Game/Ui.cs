// Stand-in helper for the game's stand-ins: the game lays its UI out in scenes; here it is built
// in code, with the game's two font assets and blank placeholder art.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal static class Ui
{
    internal static readonly TMP_FontAsset BodyFont = new TMP_FontAsset { name = "AveriaSerifLibre-Bold SDF" };
    internal static readonly TMP_FontAsset TitleFont = new TMP_FontAsset { name = "Norse-Bold SDF" };

    internal static RectTransform Rect(string name, Transform parent, Vector2 anchor, Vector2 pos, Vector2 size)
    {
        RectTransform rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rt.SetParent(parent, false);
        rt.anchorMin = anchor;
        rt.anchorMax = anchor;
        rt.anchoredPosition = pos;
        rt.sizeDelta = size;
        return rt;
    }

    internal static RectTransform Stretch(string name, Transform parent)
    {
        RectTransform rt = Rect(name, parent, Vector2.zero, Vector2.zero, Vector2.zero);
        rt.anchorMax = Vector2.one;
        return rt;
    }

    internal static Image Image(string name, Transform parent, Vector2 anchor, Vector2 pos, Vector2 size)
    {
        Image img = Rect(name, parent, anchor, pos, size).gameObject.AddComponent<Image>();
        img.sprite = Blank(name);
        return img;
    }

    internal static TMP_Text Text(string name, Transform parent, string text, TMP_FontAsset font = null)
    {
        TMP_Text t = Rect(name, parent, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(120f, 24f)).gameObject.AddComponent<TextMeshProUGUI>();
        t.font = font ?? BodyFont;
        t.fontSize = 18f;
        t.text = text;
        return t;
    }

    /// <summary>Missing art: a blank sprite under the art's name.</summary>
    internal static Sprite Blank(string name)
    {
        Sprite s = Sprite.Create(new Texture2D(4, 4, TextureFormat.RGBA32, false), new UnityEngine.Rect(0f, 0f, 4f, 4f),
            new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(0f, 0f, 0f, 0f));
        s.name = name;
        return s;
    }
}
