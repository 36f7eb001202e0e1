// Plays the loader's and the game's part: the loader adds the plugin to its manager object, the game
// builds its scene and runs frames, and what a player would see on the HUD is printed.
using System.Text.RegularExpressions;
using CleanHud;
using TMPro;
using UnityEngine;

GameObject manager = new GameObject("BepInEx_Manager");
manager.AddComponent<Plugin>();

Sprite Icon() => Sprite.Create(new Texture2D(4, 4, TextureFormat.RGBA32, false), new Rect(0, 0, 4, 4), Vector2.zero, 100f, 0, SpriteMeshType.FullRect, new Vector4(0, 0, 0, 0));
T Spawn<T>(string name, Transform parent = null) where T : Component
{
    // Each object covers its parent, as the game's full-screen UI objects do.
    RectTransform rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
    rt.SetParent(parent, false);
    rt.anchorMin = Vector2.zero;
    rt.anchorMax = Vector2.one;
    rt.sizeDelta = Vector2.zero;
    return rt.gameObject.AddComponent<T>();
}

Spawn<ZNet>("ZNet").m_worldUID = 4242;
Spawn<EnvMan>("EnvMan").m_totalSeconds = 3.3 * 1200;
Spawn<MessageHud>("MessageHud");
Camera cam = Spawn<Camera>("Main Camera");
cam.transform.position = new Vector3(0f, 1.8f, 0f);
Player player = Spawn<Player>("Player");
player.m_health = 75f;
player.m_stamina = 40f;
player.m_maxStamina = 80f;
foreach (float left in new[] { 1500f, 45f })
{
    ItemDrop.ItemData item = new ItemDrop.ItemData();
    item.m_shared.m_foodBurnTime = 1800f;
    item.m_shared.m_icons = new[] { Icon() };
    player.m_foods.Add(new Player.Food { m_item = item, m_time = left, m_health = 30f, m_stamina = 20f });
}
player.m_guardianSE = new StatusEffect { m_name = "$se_eikthyr", m_icon = Icon(), m_cooldown = 1200f };
player.m_guardianPowerCooldown = 300f;
player.GetSEMan().m_statusEffects.Add(new StatusEffect { m_name = "$se_rested", m_icon = Icon(), m_ttl = 600f });
player.GetSEMan().m_statusEffects.Add(new StatusEffect { m_name = "$se_wet", m_icon = Icon(), m_stacks = 3 });

Canvas gui = Spawn<Canvas>("GUI");
Spawn<Hud>("hud", gui.transform);
Spawn<HotkeyBar>("HotKeyBar", gui.transform);
Minimap map = Spawn<Minimap>("Minimap", gui.transform);
map.AddPin(new Vector3(20f, 0f, 120f), Minimap.PinType.Icon0, "Camp", false);
map.AddPin(new Vector3(-400f, 0f, 1800f), Minimap.PinType.Icon1, "*Base", false);

for (int i = 0; i < 120; i++) EngineLoop.Step();

// What a player sees: every text that is drawn (active, enabled, not faded out by a CanvasGroup).
foreach (TMP_Text text in gui.GetComponentsInChildren<TMP_Text>(false))
{
    bool shown = text.enabled && text.text.Length > 0;
    string path = "";
    for (Transform t = text.transform; t != gui.transform; t = t.parent)
    {
        CanvasGroup group = t.GetComponent<CanvasGroup>();
        if (group != null && group.alpha <= 0f) shown = false;
        path = t.name + (path.Length > 0 ? "/" : "") + path;
    }
    if (shown) System.Console.WriteLine($"{path}: {Regex.Replace(text.text, "<.*?>", "")}");
}

Object.Destroy(manager);
System.Console.WriteLine("Unloaded; clean HUD objects left: " + System.Array.FindAll(Resources.FindObjectsOfTypeAll<RectTransform>(), t => t.name == "CleanHud").Length);
