/*
 * Loads the mod as a BepInEx plugin. Awake stores the logger, binds the settings and applies every
 * Harmony patch in the assembly; Update lets a key switch the clean HUD on and off; OnDestroy
 * restores the vanilla UI and removes the patches. Restyle is the shared undo log: each change
 * records how to reverse itself before it is made, and Undo replays those records newest first.
 */
using System;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace CleanHud
{
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    [BepInProcess("valheim.exe")]
    public class Plugin : BaseUnityPlugin
    {
        public const string ModGuid = "com.cleanhud.valheim";
        public const string ModName = "Clean HUD";
        public const string ModVersion = "0.1.0";

        internal static ManualLogSource Log;
        private Harmony _harmony;

        private void Awake()
        {
            Log = Logger;
            // The settings are bound before the patches are applied, so the entries exist by then.
            ModConfig.Bind(Config);
            _harmony = new Harmony(ModGuid);
            _harmony.PatchAll(typeof(Plugin).Assembly);
            Log.LogInfo($"{ModName} {ModVersion} loaded (client-side only).");
        }

        private void Update()
        {
            KeyCode key = ModConfig.ToggleKey.Value;
            if (key == KeyCode.None) return;
            // The key is ignored while chat, the console, the menu or a text input is open, so
            // typing it there does not flip the HUD.
            if (ZInput.GetKeyDown(key, false) && !UiBlocksInput())
                ModConfig.Enabled.Value = !ModConfig.Enabled.Value;
        }

        private void OnDestroy()
        {
            CleanHudUi.Destroy();
            HotbarStyle.UndoAll();
            MinimapStyle.Undo();
            _harmony?.UnpatchSelf();
        }

        private static bool UiBlocksInput()
        {
            return (Chat.instance != null && Chat.instance.HasFocus()) ||
                   Console.IsVisible() || Menu.IsVisible() || TextInput.IsVisible();
        }
    }

    /// <summary>Tracks the UI objects we create, restyle or hide so they can be restored.</summary>
    internal sealed class Restyle
    {
        /// <summary>
        /// Reverse actions are kept in the order the changes were made, so Undo walks from the end
        /// and reverses later changes first.
        /// </summary>
        private readonly System.Collections.Generic.List<Action> _undo = new System.Collections.Generic.List<Action>();

        public void Image(Image img, Sprite sprite, Color color,
            Image.Type type = UnityEngine.UI.Image.Type.Sliced, float ppu = 1f)
        {
            if (img == null) return;
            // The original values are captured before anything changes. The closure re-checks img
            // because Unity's null comparison reports true once the Image has been destroyed.
            Sprite s = img.sprite, o = img.overrideSprite;
            Image.Type t = img.type;
            Color c = img.color;
            float p = img.pixelsPerUnitMultiplier;
            _undo.Add(delegate
            {
                if (img == null) return;
                img.sprite = s; img.overrideSprite = o; img.type = t; img.color = c;
                img.pixelsPerUnitMultiplier = p;
            });
            // An Image draws overrideSprite in place of sprite when one is set, so it is cleared
            // to let the new sprite show; undo puts it back.
            img.overrideSprite = null;
            Theme.Style(img, sprite, color, type, ppu);
        }

        public void Hide(Behaviour b)
        {
            // Only a behaviour that is enabled now is recorded, so undo never turns on something
            // that was already off, and hiding the same one twice records it only once.
            if (b == null || !b.enabled) return;
            _undo.Add(delegate { if (b != null) b.enabled = true; });
            b.enabled = false;
        }

        public void Text(TMPro.TMP_Text t, bool title, float size, Color color)
        {
            if (t == null) return;
            TMPro.TMP_FontAsset f = t.font;
            Material m = t.fontSharedMaterial;
            float s = t.fontSize;
            Color c = t.color;
            _undo.Add(delegate
            {
                if (t == null) return;
                t.font = f; t.fontSharedMaterial = m; t.fontSize = s; t.color = c;
            });
            Theme.ApplyFont(t, title);
            if (size > 0f) t.fontSize = size;
            t.color = color;
        }

        /// <summary>
        /// apply runs before its undo is recorded, so if apply throws, nothing is added.
        /// </summary>
        public void Do(Action apply, Action undo) { apply(); _undo.Add(undo); }

        public T Track<T>(T created) where T : Component
        {
            // On undo, the whole GameObject holding the component is destroyed, not just the
            // component.
            if (created != null)
                _undo.Add(delegate { if (created != null) UnityEngine.Object.Destroy(created.gameObject); });
            return created;
        }

        public void Undo()
        {
            for (int i = _undo.Count - 1; i >= 0; i--)
            {
                // Each action is isolated, so one failure is logged and the rest still run;
                // clearing afterwards makes a second Undo do nothing.
                try { _undo[i](); }
                catch (Exception e) { Plugin.Log.LogWarning("Restyle undo failed: " + e.Message); }
            }
            _undo.Clear();
        }

        /// <summary>Logs a GameObject tree with component types and canvas sizes, so the
        /// restyle can be checked against what vanilla actually contains.</summary>
        public static void Dump(string title, Transform root, int maxDepth = 6)
        {
            if (root == null || !ModConfig.DumpUiHierarchy.Value) return;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("UI layout of ").Append(title).Append(":\n");
            DumpNode(sb, root, 0, maxDepth);
            Plugin.Log.LogInfo(sb.ToString());
        }

        private static void DumpNode(System.Text.StringBuilder sb, Transform t, int depth, int maxDepth)
        {
            sb.Append(' ', depth * 2).Append(t.name);
            if (!t.gameObject.activeSelf) sb.Append(" (inactive)");
            RectTransform rt = t as RectTransform;
            if (rt != null) sb.Append(" [").Append(rt.rect.width.ToString("0")).Append('x').Append(rt.rect.height.ToString("0")).Append(']');
            Component[] comps = t.GetComponents<Component>();
            for (int i = 0; i < comps.Length; i++)
            {
                // Null entries and the Transform itself are skipped; a RectTransform's size is
                // already printed above.
                if (comps[i] == null || comps[i] is Transform) continue;
                sb.Append(' ').Append(comps[i].GetType().Name);
                Image img = comps[i] as Image;
                if (img != null && img.sprite != null) sb.Append('(').Append(img.sprite.name).Append(')');
            }
            sb.Append('\n');
            // Nodes at maxDepth are printed but their children are not, so with maxDepth 5, as the
            // minimap uses, the root and five levels below it appear.
            if (depth >= maxDepth) return;
            foreach (Transform child in t) DumpNode(sb, child, depth + 1, maxDepth);
        }
    }
}
