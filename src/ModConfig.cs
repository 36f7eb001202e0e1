/*
 * Declares every user setting as a BepInEx ConfigEntry and binds them in Bind, which has to run
 * before any entry's Value is read, since the fields stay null until then. Bind returns the value
 * stored in the config file when one exists and the given default otherwise. Two string settings
 * hold comma-separated pin type names. IsFarPin and IsSightPin look a pin type up in them through
 * a small cache that splits and parses a string again only after its value has changed.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace CleanHud
{
    internal static class ModConfig
    {
        /// <summary>
        /// Plugin.Update flips this with ToggleKey, and MinimapStyle.Update undoes its restyle
        /// whenever it is false.
        /// </summary>
        public static ConfigEntry<bool> Enabled;
        /// <summary>
        /// KeyCode.None turns the in-game toggle off, because Plugin.Update returns early on it.
        /// </summary>
        public static ConfigEntry<KeyCode> ToggleKey;
        public static ConfigEntry<float> Scale;
        /// <summary>
        /// Restyle.Dump reads this at dump time, so the layout is only logged while it is on.
        /// </summary>
        public static ConfigEntry<bool> DumpUiHierarchy;

        public static ConfigEntry<bool> ShowVitals;
        public static ConfigEntry<bool> HideVanillaVitals;
        public static ConfigEntry<VitalsText> TextMode;
        public static ConfigEntry<Vector2> VitalsOffset;
        public static ConfigEntry<float> VitalsWidth;

        public static ConfigEntry<bool> ShowFood;
        public static ConfigEntry<bool> ShowFoodStats;
        public static ConfigEntry<float> FoodWarnSeconds;
        public static ConfigEntry<bool> ShowForsakenPower;

        public static ConfigEntry<bool> ShowStatusBar;
        public static ConfigEntry<bool> HideVanillaStatus;
        public static ConfigEntry<StatusPlacement> StatusPosition;
        public static ConfigEntry<int> StatusPerRow;
        public static ConfigEntry<bool> StatusShowNames;

        public static ConfigEntry<bool> PercentOnVanillaBars;
        public static ConfigEntry<bool> HideCenterStamina;
        public static ConfigEntry<bool> HideCenterEitr;

        public static ConfigEntry<bool> RestyleHotbar;

        public static ConfigEntry<bool> RestyleMinimap;
        public static ConfigEntry<bool> ShowClock;

        public static ConfigEntry<bool> ShowWaypoints;
        /// <summary>
        /// Both pin type lists are comma-separated enum names, parsed on demand by the PinTypeList
        /// caches below.
        /// </summary>
        public static ConfigEntry<string> FarPinTypes;
        public static ConfigEntry<string> SightPinTypes;
        public static ConfigEntry<float> SightMaxDistance;
        public static ConfigEntry<float> ReachedDistance;
        public static ConfigEntry<bool> RememberReached;
        public static ConfigEntry<int> WaypointMaxShown;
        public static ConfigEntry<bool> RemoveReachedPins;
        public static ConfigEntry<string> PersistentPrefix;
        public static ConfigEntry<KeyCode> PersistentToggleKey;
        public static ConfigEntry<float> PersistentHideRadius;
        public static ConfigEntry<bool> WaypointNames;
        public static ConfigEntry<bool> WaypointDistance;
        public static ConfigEntry<bool> WaypointHideChecked;
        public static ConfigEntry<bool> WaypointEdge;
        public static ConfigEntry<float> WaypointAimedAlpha;
        public static ConfigEntry<float> WaypointOpacity;

        public static void Bind(ConfigFile cfg)
        {
            // Keys such as Show and HideVanilla repeat across sections, which works because
            // BepInEx identifies an entry by its section and key together.
            Enabled = cfg.Bind("1 - General", "Enabled", true, "Use the clean HUD. Off = plain vanilla HUD.");
            ToggleKey = cfg.Bind("1 - General", "ToggleKey", KeyCode.F8, "Switch between the clean HUD and vanilla in-game.");
            // An AcceptableValueRange makes BepInEx clamp an out-of-range value, so a Scale of 3
            // in the file is read as 2.
            Scale = cfg.Bind("1 - General", "Scale", 1f,
                new ConfigDescription("Size of every clean HUD element.", new AcceptableValueRange<float>(0.5f, 2f)));
            DumpUiHierarchy = cfg.Bind("1 - General", "DumpUiHierarchy", true,
                "Write the vanilla hotbar / minimap / health panel layout to LogOutput.log once per session (helps tune the restyle).");

            ShowVitals = cfg.Bind("2 - Vitals", "Show", true, "Show the health / stamina / eitr bars.");
            // The stamina bar near the crosshair is handled by a separate setting,
            // HideCenterStamina in section 5.
            HideVanillaVitals = cfg.Bind("2 - Vitals", "HideVanilla", true,
                "Hide the vanilla health circle and food bars while the clean bars are shown. The stamina bar near the crosshair stays.");
            TextMode = cfg.Bind("2 - Vitals", "TextMode", VitalsText.ValueAndPercent, "What to print next to each bar.");
            VitalsOffset = cfg.Bind("2 - Vitals", "Offset", new Vector2(32f, 32f), "Distance from the bottom-left corner, in HUD pixels.");
            VitalsWidth = cfg.Bind("2 - Vitals", "Width", 240f,
                new ConfigDescription("Length of the bars (the numbers sit to the right of them).", new AcceptableValueRange<float>(140f, 480f)));

            ShowFood = cfg.Bind("3 - Food", "Show", true, "Show food tiles with countdown timers above the bars.");
            ShowFoodStats = cfg.Bind("3 - Food", "ShowStats", false, "Show the health / stamina / eitr each food gives under its timer.");
            FoodWarnSeconds = cfg.Bind("3 - Food", "WarnSeconds", 60f,
                new ConfigDescription("Timer turns red below this many seconds.", new AcceptableValueRange<float>(0f, 600f)));
            ShowForsakenPower = cfg.Bind("3 - Food", "ShowForsakenPower", true,
                "Show your forsaken power as a tile after the food (cooldown or Ready). The vanilla power panel is hidden while the clean vitals are on.");

            ShowStatusBar = cfg.Bind("4 - Status Effects", "Show", true, "Show the clean status effect bar.");
            HideVanillaStatus = cfg.Bind("4 - Status Effects", "HideVanilla", true, "Hide the vanilla status effect icons while the clean bar is shown.");
            StatusPosition = cfg.Bind("4 - Status Effects", "Placement", StatusPlacement.TopRight, "Where the status effect bar goes.");
            // The integer range keeps at least one icon per row, so a PerRow of 0 in the file
            // becomes 1.
            StatusPerRow = cfg.Bind("4 - Status Effects", "PerRow", 8,
                new ConfigDescription("Icons per row before wrapping.", new AcceptableValueRange<int>(1, 20)));
            StatusShowNames = cfg.Bind("4 - Status Effects", "ShowNames", false, "Print each effect's name under its timer.");

            PercentOnVanillaBars = cfg.Bind("5 - Vanilla", "PercentOnBars", true, "Add a percentage to the vanilla stamina and eitr bars (and the health circle when it is visible).");
            HideCenterStamina = cfg.Bind("5 - Vanilla", "HideCenterStamina", true,
                "Hide the small stamina bar that pops up in the middle of the screen while running or attacking (the clean bar shows stamina).");
            HideCenterEitr = cfg.Bind("5 - Vanilla", "HideCenterEitr", false, "Hide the small eitr bar that pops up in the middle of the screen while casting.");

            RestyleHotbar = cfg.Bind("6 - Hotbar", "Restyle", true, "Give the hotbar slots the clean look.");

            RestyleMinimap = cfg.Bind("7 - Minimap", "Restyle", true, "Replace the minimap's frame with the clean look.");
            ShowClock = cfg.Bind("7 - Minimap", "ShowClock", true, "Show the day number and time of day on the minimap.");

            ShowWaypoints = cfg.Bind("8 - Waypoints", "Show", true, "Show map pins as markers in the world.");
            // The default names must match Minimap.PinType members. Matching ignores case and
            // spaces around the commas, and a name that does not parse is dropped without any
            // warning.
            FarPinTypes = cfg.Bind("8 - Waypoints", "FarPinTypes", "Icon0,Icon1,Icon2,Icon3,Icon4,Death",
                "Pin types shown at any distance. Icon0-Icon4 are the pins you place. Each one disappears once you reach it or remove the pin.");
            SightPinTypes = cfg.Bind("8 - Waypoints", "LineOfSightPinTypes", "Boss,Hildir1,Hildir2,Hildir3",
                "Pin types shown only while you have a clear line of sight to them (bosses, Hildir's chests).");
            SightMaxDistance = cfg.Bind("8 - Waypoints", "LineOfSightMaxDistance", 200f,
                new ConfigDescription("Line-of-sight pins farther than this are hidden (meters). Terrain beyond ~200 m isn't loaded, so sight can't be checked there.",
                    new AcceptableValueRange<float>(20f, 500f)));
            // Distances are in meters, and a value outside each range is clamped in the same way
            // as Scale.
            ReachedDistance = cfg.Bind("8 - Waypoints", "ReachedDistance", 10f,
                new ConfigDescription("Walking this close to a normal pin counts as reaching it (meters).", new AcceptableValueRange<float>(2f, 50f)));
            RemoveReachedPins = cfg.Bind("8 - Waypoints", "RemoveReachedPins", true,
                "Delete a normal (non-persistent) pin from the map when you reach it. Off = only its marker goes away.");
            PersistentPrefix = cfg.Bind("8 - Waypoints", "PersistentPrefix", "*",
                "Pins whose name starts with this are persistent: never removed, their marker only hides while you stand on them.");
            PersistentToggleKey = cfg.Bind("8 - Waypoints", "PersistentToggleKey", KeyCode.P,
                "On the big map, hover a pin and press this to make it persistent (or normal again).");
            PersistentHideRadius = cfg.Bind("8 - Waypoints", "PersistentHideRadius", 3f,
                new ConfigDescription("A persistent pin's marker hides while you're this close, and comes back when you walk away (meters).",
                    new AcceptableValueRange<float>(1f, 20f)));
            RememberReached = cfg.Bind("8 - Waypoints", "RememberReached", true, "Remember reached pins between sessions (per world), so their markers stay gone.");
            // The lower bound of 1 means MaxShown can never be set to 0 from the file.
            WaypointMaxShown = cfg.Bind("8 - Waypoints", "MaxShown", 5,
                new ConfigDescription("At most this many markers on screen at once; the nearest ones win. Death markers don't count toward this and always show. Permanent pins (bed, players, events) never show.",
                    new AcceptableValueRange<int>(1, 30)));
            WaypointNames = cfg.Bind("8 - Waypoints", "ShowNames", true, "Show the pin's name.");
            WaypointDistance = cfg.Bind("8 - Waypoints", "ShowDistance", true, "Show how far away the pin is.");
            WaypointHideChecked = cfg.Bind("8 - Waypoints", "HideChecked", true, "Don't show pins you crossed out on the map.");
            WaypointEdge = cfg.Bind("8 - Waypoints", "EdgeIndicators", true, "Keep off-screen pins pinned to the screen edge so you know which way to turn.");
            WaypointAimedAlpha = cfg.Bind("8 - Waypoints", "AimedOpacity", 0.08f,
                new ConfigDescription("Opacity of a marker when you look straight at it.", new AcceptableValueRange<float>(0f, 1f)));
            WaypointOpacity = cfg.Bind("8 - Waypoints", "Opacity", 0.9f,
                new ConfigDescription("Opacity of markers you are not looking at.", new AcceptableValueRange<float>(0.1f, 1f)));
        }

        /// <summary>
        /// Each lookup passes the current config string, so an edit to FarPinTypes takes effect on
        /// the next call without binding again.
        /// </summary>
        public static bool IsFarPin(Minimap.PinType type) { return FarTypes.Contains(FarPinTypes.Value, type); }
        public static bool IsSightPin(Minimap.PinType type) { return SightTypes.Contains(SightPinTypes.Value, type); }

        /// <summary>
        /// There is one instance per setting, so each keeps its own cached string and set; a shared
        /// cache would parse again every time calls switched between the two lists.
        /// </summary>
        private static readonly PinTypeList FarTypes = new PinTypeList();
        private static readonly PinTypeList SightTypes = new PinTypeList();

        // Parsed config string, kept until the string changes, so the string is not
        // split and parsed again on every call.
        private sealed class PinTypeList
        {
            /// <summary>
            /// Starts as null, so the first call with a non-null string parses it.
            /// </summary>
            private string _parsed;
            private readonly HashSet<Minimap.PinType> _types = new HashSet<Minimap.PinType>();

            public bool Contains(string raw, Minimap.PinType type)
            {
                // String inequality compares values, so an equal string read again is not parsed
                // again, even when it is a different object.
                if (raw != _parsed)
                {
                    _parsed = raw;
                    // The set is rebuilt from scratch, so a name removed from the setting also
                    // leaves the set.
                    _types.Clear();
                    foreach (string token in raw.Split(','))
                    {
                        // Enum.Parse with ignoreCase accepts names in any case. An empty token,
                        // such as one left by a trailing comma, or an unknown name throws
                        // ArgumentException and is skipped, so "icon0, Boss,Foo," yields Icon0 and
                        // Boss.
                        try { _types.Add((Minimap.PinType)Enum.Parse(typeof(Minimap.PinType), token.Trim(), true)); }
                        catch (ArgumentException) { }
                    }
                }
                // Duplicate names collapse into one entry, and an empty setting parses to an empty
                // set, so every type returns false.
                return _types.Contains(type);
            }
        }
    }
}
