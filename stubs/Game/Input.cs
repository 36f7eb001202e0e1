// Stand-in for the game's input and the UI that holds it: the keys pressed in a frame and the
// pointer (ZInput), chat focus, the console, menu, text box and inventory, and text localization.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

public static class ZInput
{
    private static readonly Dictionary<KeyCode, int> Pressed = new Dictionary<KeyCode, int>();

    /// <summary>The mouse position on the screen, in pixels.</summary>
    public static Vector3 pointerPosition;

    /// <summary>The keyboard's part: the key goes down in the next frame.</summary>
    public static void Press(KeyCode key) => Pressed[key] = Time.frameCount + 1;

    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => Pressed.TryGetValue(key, out int frame) && frame == Time.frameCount;
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public TMP_InputField m_input;

    private void Awake()
    {
        instance = this;
        m_input = gameObject.AddComponent<TMP_InputField>();
    }

    public bool HasFocus() => m_input.isFocused;
}

public static class Console
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public static class Menu
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public static class TextInput
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public static class InventoryGui
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class Localization
{
    public static Localization instance { get; } = new Localization();

    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>
    {
        ["hud_ready"] = "Ready",
        ["se_rested"] = "Rested",
        ["se_wet"] = "Wet",
        ["se_eikthyr"] = "Eikthyr",
    };

    /// <summary>Each $token it knows becomes its text; the rest stays as it is.</summary>
    public string Localize(string text)
        => Regex.Replace(text, @"\$(\w+)", m => m_translations.TryGetValue(m.Groups[1].Value, out string s) ? s : m.Value);
}
