/*
 * Harmony postfixes attach the clean HUD, the hotbar restyle and the minimap restyle to the game's
 * own Awake and Update calls, and append a percentage to the vanilla bar labels. Each hook that
 * builds or restyles runs inside try/catch. On failure it logs once and falls back to vanilla: the
 * HUD through Destroy, the hotbar and minimap by undoing their changes and switching their config
 * flag off.
 */
using BepInEx.Logging;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace CleanHud
{
    [HarmonyPatch(typeof(Hud))]
    internal static class HudPatches
    {
        /// <summary>
        /// Each flag limits its failure to one log entry; later exceptions on the same path return
        /// silently.
        /// </summary>
        static bool _refreshErrorLogged, _hotbarErrorLogged, _minimapErrorLogged;

        [HarmonyPostfix, HarmonyPatch("Awake")]
        static void AwakePostfix(Hud __instance)
        {
            try { CleanHudUi.Build(__instance); }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Could not build the clean HUD, vanilla HUD stays as is: " + e);
                // Removes the partly built container and resets the collected vanilla groups.
                CleanHudUi.Destroy();
            }
        }

        [HarmonyPostfix, HarmonyPatch("Update")]
        static void UpdatePostfix()
        {
            try { CleanHudUi.Refresh(Time.deltaTime); }
            catch (System.Exception e)
            {
                if (_refreshErrorLogged) return;
                _refreshErrorLogged = true;
                Plugin.Log.LogError("Clean HUD refresh failed, switching back to vanilla: " + e);
                CleanHudUi.Destroy();
            }
        }

        [HarmonyPostfix, HarmonyPatch("UpdateStamina")]
        static void StaminaPostfix(Hud __instance, Player player)
        {
            if (!PercentOn() || __instance.m_staminaText == null) return;
            __instance.m_staminaText.text = WithPercent(player.GetStamina(), player.GetMaxStamina(), " ");
        }

        [HarmonyPostfix, HarmonyPatch("UpdateEitr")]
        static void EitrPostfix(Hud __instance, Player player)
        {
            if (!PercentOn() || __instance.m_eitrText == null || player.GetMaxEitr() <= 0f) return;
            __instance.m_eitrText.text = WithPercent(player.GetEitr(), player.GetMaxEitr(), " ");
        }

        [HarmonyPostfix, HarmonyPatch("UpdateHealth")]
        static void HealthPostfix(Hud __instance, Player player)
        {
            // Health text is left alone when the replacement vitals have hidden the vanilla ones.
            if (!PercentOn() || CleanHudUi.VanillaVitalsHidden || __instance.m_healthText == null) return;
            __instance.m_healthText.text = WithPercent(player.GetHealth(), player.GetMaxHealth(), "\n");
        }

        [HarmonyPostfix, HarmonyPatch(typeof(HotkeyBar), "UpdateIcons")]
        static void HotbarPostfix(HotkeyBar __instance)
        {
            try { HotbarStyle.Update(__instance); }
            catch (System.Exception e)
            {
                if (_hotbarErrorLogged) return;
                _hotbarErrorLogged = true;
                Plugin.Log.LogError("Hotbar restyle failed, leaving it vanilla: " + e);
                HotbarStyle.UndoAll();
                // With the flag off, the next Update takes its disabled branch instead of
                // restyling again.
                ModConfig.RestyleHotbar.Value = false;
            }
        }

        [HarmonyPostfix, HarmonyPatch(typeof(Minimap), "Update")]
        static void MinimapPostfix(Minimap __instance)
        {
            try { Waypoints.HandleMapInput(__instance); }
            catch (System.Exception e) { Plugin.Log.LogError("Persistent pin toggle failed: " + e); }
            try { MinimapStyle.Update(__instance); }
            catch (System.Exception e)
            {
                if (_minimapErrorLogged) return;
                _minimapErrorLogged = true;
                Plugin.Log.LogError("Minimap restyle failed, leaving it vanilla: " + e);
                MinimapStyle.Undo();
                ModConfig.RestyleMinimap.Value = false;
            }
        }

        static bool PercentOn() => ModConfig.Enabled.Value && ModConfig.PercentOnVanillaBars.Value;

        static string WithPercent(float cur, float max, string separator)
            => Mathf.CeilToInt(cur) + separator + "<size=65%><alpha=#B0>" + Bar.Percent(cur, max) + "%";
    }
}
