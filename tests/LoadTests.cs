/*
 * Checks what loading the plugin does: the startup log line, the settings file, the Hud patch, the
 * toggle key, and the teardown when Manager is destroyed. Key tests press through ZInput and run a
 * frame. They then read ModConfig.Enabled and the file on disk, which must agree.
 */
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace CleanHud.Tests
{
    public class LoadTests : GameTest
    {
        [Fact]
        public void Load_WritesEverySettingPatchesTheHudAndLogs()
        {
            Load();
            Hud hud = SpawnHud();

            Assert.Contains("[Info   :Clean HUD] Clean HUD 0.1.0 loaded (client-side only).", Log);
            string settings = File.ReadAllText(SettingsFile);
            // Each setting gets one line starting with "## ", so 41 matches means 41 settings
            // across all sections.
            Assert.Equal(41, Regex.Matches(settings, "^## ", RegexOptions.Multiline).Count);
            Assert.Contains("[1 - General]", settings);
            Assert.Contains("Enabled = true", settings);
            Assert.Contains("ToggleKey = F8", settings);
            Assert.Contains("Offset = 32, 32", settings);
            Assert.Contains("FarPinTypes = Icon0,Icon1,Icon2,Icon3,Icon4,Death", settings);
            Assert.Contains("AimedOpacity = 0.08", settings);
            // The game's Hud.Awake reached the plugin's postfix.
            Assert.NotNull(hud.m_rootObject.transform.Find("CleanHud"));
        }

        [Fact]
        public void F8_FlipsEnabledInTheSettingsFile()
        {
            Load();
            ZInput.Press(KeyCode.F8);
            Frames();
            Assert.False(ModConfig.Enabled.Value);
            Assert.Contains("Enabled = false", File.ReadAllText(SettingsFile));

            // A frame with no new press changes nothing, since the key flips the setting once per
            // press.
            Frames();
            Assert.False(ModConfig.Enabled.Value);
            ZInput.Press(KeyCode.F8);
            Frames();
            Assert.Contains("Enabled = true", File.ReadAllText(SettingsFile));
        }

        [Theory]
        [InlineData("chat")]
        [InlineData("console")]
        [InlineData("menu")]
        [InlineData("textinput")]
        public void F8_IsIgnoredWhileTyping(string focus)
        {
            Load();
            Chat chat = Spawn<Chat>("Chat");
            // Each case hands the keyboard to chat, the console, the menu or a text input, and the
            // F8 press must then be ignored.
            switch (focus)
            {
                case "chat": chat.m_input.ActivateInputField(); break;
                case "console": Console.m_visible = true; break;
                case "menu": Menu.m_visible = true; break;
                default: TextInput.m_visible = true; break;
            }
            ZInput.Press(KeyCode.F8);
            Frames();
            Assert.True(ModConfig.Enabled.Value);
        }

        [Fact]
        public void ToggleKeyNone_TurnsTheKeyOff()
        {
            // None turns the toggle key off, and the file keeps it exactly as written.
            Setting("1 - General", "ToggleKey", "None");
            Load();
            ZInput.Press(KeyCode.F8);
            Frames();
            Assert.True(ModConfig.Enabled.Value);
            Assert.Contains("ToggleKey = None", File.ReadAllText(SettingsFile));
        }

        [Fact]
        public void Unload_RemovesTheCleanHudAndUnpatches()
        {
            Load();
            Hud hud = SpawnHud();
            SpawnPlayer();
            HotkeyBar bar = Spawn<HotkeyBar>("HotKeyBar");
            Minimap map = Spawn<Minimap>("Minimap");
            Frames();
            Assert.Contains("%", hud.m_staminaText.text);
            Transform clean = hud.m_rootObject.transform.Find("CleanHud");

            // Destroying Manager unloads the plugin, and every change must be reverted: the
            // CleanHud tree, stamina text, panel alpha, hotbar sprite, minimap frame and map wood.
            Object.Destroy(Manager);
            Frames();

            // This compares with == because a destroyed Unity object equals null while the C#
            // reference itself stays set, which Assert.Null would not detect.
            Assert.True(clean == null);
            Assert.Null(hud.m_rootObject.transform.Find("CleanHud"));
            Assert.Equal("40", hud.m_staminaText.text);
            Assert.Equal(1f, hud.m_healthPanel.GetComponent<CanvasGroup>().alpha);
            Assert.Equal("ElementData", bar.m_elements[0].m_go.GetComponent<UnityEngine.UI.Image>().sprite.name);
            Assert.True(map.m_smallRoot.transform.Find("frame").GetComponent<UnityEngine.UI.Image>().enabled);
            Assert.Null(map.m_mapImageSmall.transform.parent.Find("CleanMapWood"));
        }
    }
}
