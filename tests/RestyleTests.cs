/*
 * Covers the hotbar and minimap restyles and the Restyle undo stack beneath them. Turning off a
 * restyle's own flag or the master Enabled flag must put back the vanilla sprites, colours, fonts
 * and enabled states. Turning it on again must reapply the style. A failing restyle is logged
 * once, has its flag switched off, and leaves the rest of the HUD running. The last test drives
 * Restyle directly.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace CleanHud.Tests
{
    public class RestyleTests : GameTest
    {
        /// <summary>
        /// This is the vanilla durability colour, which the checks below expect back on both the
        /// bar and GuiBar after undo.
        /// </summary>
        private static readonly Color Green = new Color(0.2f, 0.8f, 0.2f, 1f);

        private HotkeyBar StartHotbar()
        {
            Load();
            SpawnPlayer();
            return Spawn<HotkeyBar>("HotKeyBar");
        }

        private static Image Image(Transform slot, string child) => slot.Find(child).GetComponent<Image>();
        private static TMP_Text Label(Transform slot, string child) => slot.Find(child).GetComponent<TMP_Text>();

        /// <summary>
        /// A styled slot has a wood sprite on its root, a Rim child at sibling index 1, the shadow
        /// off and a translucent amber equip tint. Theme.Durability is on both the bar image and
        /// GuiBar.m_originalColor, and the labels use Bronze and Theme.Text.
        /// </summary>
        private static void AssertStyled(Transform slot)
        {
            Assert.Same(Theme.WoodSprite, slot.GetComponent<Image>().sprite);
            Assert.Equal(1, slot.Find("Rim").GetSiblingIndex());
            Assert.False(Image(slot, "slot_shadow").enabled);
            Assert.Equal(new Color(1f, 0.76f, 0.32f, 0.32f), Image(slot, "equiped").color);
            Assert.Equal(Theme.Durability, Image(slot.Find("durability"), "bar").color);
            Assert.Equal(Theme.Durability, slot.Find("durability").GetComponent<GuiBar>().m_originalColor);
            Assert.Equal(Theme.Bronze, Label(slot, "binding").color);
            Assert.Equal(Theme.Text, Label(slot, "amount").color);
        }

        [Theory]
        [InlineData("Restyle")]
        [InlineData("Enabled")]
        public void Hotbar_IsRestyledAndPutBack(string off)
        {
            HotkeyBar bar = StartHotbar();
            Frames(2);
            Assert.Equal(8, bar.m_elements.Count);
            foreach (HotkeyBar.ElementData e in bar.m_elements) AssertStyled(e.m_go.transform);

            (off == "Restyle" ? ModConfig.RestyleHotbar : ModConfig.Enabled).Value = false;
            Frames(2);
            // Either flag turned off must give the same vanilla result: the original sprite, no
            // Rim, the shadow back, a white tint, green durability and the vanilla font on the
            // binding label.
            foreach (HotkeyBar.ElementData e in bar.m_elements)
            {
                Transform slot = e.m_go.transform;
                Assert.Equal("ElementData", slot.GetComponent<Image>().sprite.name);
                Assert.Null(slot.Find("Rim"));
                Assert.True(Image(slot, "slot_shadow").enabled);
                Assert.Equal(Color.white, Image(slot, "equiped").color);
                Assert.Equal(Green, Image(slot.Find("durability"), "bar").color);
                Assert.Equal(Green, slot.Find("durability").GetComponent<GuiBar>().m_originalColor);
                Assert.Equal(Color.white, Label(slot, "binding").color);
                Assert.Equal("AveriaSerifLibre-Bold SDF", Label(slot, "binding").font.name);
            }

            (off == "Restyle" ? ModConfig.RestyleHotbar : ModConfig.Enabled).Value = true;
            Frames();
            // Turning the flag back on reapplies the full style within a single frame.
            foreach (HotkeyBar.ElementData e in bar.m_elements) AssertStyled(e.m_go.transform);
        }

        [Fact]
        public void Hotbar_StylesRecreatedSlots()
        {
            HotkeyBar bar = StartHotbar();
            Frames();
            // Destroying every slot and clearing the list leads to eight new slots, and the
            // restyle must catch those as well, not only the first set.
            foreach (HotkeyBar.ElementData e in bar.m_elements) Object.Destroy(e.m_go);
            bar.m_elements.Clear();
            Frames();
            Assert.Equal(8, bar.m_elements.Count);
            foreach (HotkeyBar.ElementData e in bar.m_elements) AssertStyled(e.m_go.transform);
        }

        [Fact]
        public void Hotbar_SlotWithoutRootImage_GetsAVisibleWoodPanel()
        {
            HotkeyBar bar = StartHotbar();
            // A slot with only a RectTransform has no root Image to swap. It gets a CleanWood
            // image child at sibling index 0, so every other child draws over it.
            GameObject slot = new GameObject("ElementData", typeof(RectTransform));
            bar.m_elements.Add(new HotkeyBar.ElementData { m_go = slot });
            Frames();
            Image wood = slot.transform.Find("CleanWood").GetComponent<Image>();
            Assert.True(wood.enabled);
            Assert.Equal(0, wood.transform.GetSiblingIndex());
        }

        private Minimap StartMinimap()
        {
            Load();
            // A 1440 s day and 3.25 days elapsed give day 3, a quarter of the way in, which reads
            // 06:00. A game minute then lasts one second, which the 60 frames below advance to
            // 06:01.
            EnvMan env = Spawn<EnvMan>("EnvMan");
            env.m_dayLengthSec = 1440f;
            env.m_totalSeconds = 3.25 * 1440;
            return Spawn<Minimap>("Minimap");
        }

        [Theory]
        [InlineData("Restyle")]
        [InlineData("Enabled")]
        public void Minimap_IsRestyledWithAClockAndPutBack(string off)
        {
            Minimap map = StartMinimap();
            Frames();
            Transform small = map.m_smallRoot.transform, mapImage = map.m_mapImageSmall.transform;
            Assert.False(Image(small, "frame").enabled);
            Assert.False(Image(small, "frame_shadow").enabled);
            Assert.True(Image(small, "mask").enabled);
            Assert.True(map.m_mapImageSmall.enabled);
            Assert.True(map.m_smallMarker.GetComponent<Image>().enabled);
            // The wood sits directly beneath the map image and the rim directly above it, judged
            // by sibling index, while the frame and its shadow are turned off.
            Assert.Equal(mapImage.GetSiblingIndex() - 1, mapImage.parent.Find("CleanMapWood").GetSiblingIndex());
            Assert.Equal(mapImage.GetSiblingIndex() + 1, mapImage.parent.Find("CleanMapRim").GetSiblingIndex());
            TMP_Text clock = Find(mapImage.parent, "CleanMapOverlay/Plaque/Clock").GetComponent<TMP_Text>();
            Assert.Equal("Day 3  <color=#c9a46a>·</color>  06:00", clock.text);
            Frames(60);
            Assert.Equal("Day 3  <color=#c9a46a>·</color>  06:01", clock.text);

            (off == "Restyle" ? ModConfig.RestyleMinimap : ModConfig.Enabled).Value = false;
            Frames();
            Assert.True(Image(small, "frame").enabled);
            Assert.Null(mapImage.parent.Find("CleanMapWood"));
            Assert.Null(mapImage.parent.Find("CleanMapOverlay"));
        }

        [Fact]
        public void MinimapClockOff_GivesNoPlaque()
        {
            // With the clock off the rim is still built, but no overlay or plaque is made.
            Setting("7 - Minimap", "ShowClock", "false");
            Minimap map = StartMinimap();
            Frames();
            Assert.NotNull(map.m_mapImageSmall.transform.parent.Find("CleanMapRim"));
            Assert.Null(map.m_mapImageSmall.transform.parent.Find("CleanMapOverlay"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LayoutDump_OnceASessionWhenOn(bool on)
        {
            // Each layout is logged at most once per session. Switching Enabled off and on in the
            // middle reapplies every restyle but must not log the layouts again.
            Setting("1 - General", "DumpUiHierarchy", on ? "true" : "false");
            StartHotbar();
            SpawnHud();
            Spawn<Minimap>("Minimap");
            Frames(2);
            ModConfig.Enabled.Value = false;
            Frames();
            ModConfig.Enabled.Value = true;
            Frames();
            int once = on ? 1 : 0;
            Assert.Equal(once, Count("UI layout of vanilla health panel:\nhealthpanel"));
            Assert.Equal(once, Count("UI layout of hotbar slot:\nElementData"));
            Assert.Equal(once, Count("UI layout of small minimap:\nsmall"));
        }

        [Fact]
        public void HotbarError_LeavesItVanillaOnce()
        {
            HotkeyBar bar = StartHotbar();
            Hud hud = SpawnHud();
            Frames();
            AssertStyled(bar.m_elements[0].m_go.transform);
            // A null element makes the hotbar restyle fail. Over three frames that failure is
            // logged once, the slots are put back and RestyleHotbar is switched off, while the
            // vitals keep updating.
            bar.m_elements.Add(null);
            Frames(3);
            Assert.Equal(1, Count("Hotbar restyle failed, leaving it vanilla: "));
            Assert.Equal("ElementData", bar.m_elements[0].m_go.GetComponent<Image>().sprite.name);
            Assert.False(ModConfig.RestyleHotbar.Value);
            // The rest of the HUD goes on.
            Assert.EndsWith("75%", Find(hud.m_rootObject.transform, "CleanHud/Vitals/Health/Value").GetComponent<TMP_Text>().text);
        }

        [Fact]
        public void MinimapError_LeavesItVanillaOnce()
        {
            Minimap map = StartMinimap();
            // A small map image outside the small map's tree.
            map.m_mapImageSmall.transform.SetParent(null, false);
            Frames(3);
            Assert.Equal(1, Count("Minimap restyle failed, leaving it vanilla: "));
            Assert.True(Image(map.m_smallRoot.transform, "frame").enabled);
            Assert.False(ModConfig.RestyleMinimap.Value);
        }

        [Fact]
        public void Undo_RunsNewestFirstAndSkipsDestroyedObjects()
        {
            Load();
            List<int> order = new List<int>();
            Image kept = Spawn<Image>("kept"), hidden = Spawn<Image>("hidden"), made = Spawn<Image>("made");
            // Do runs its first action at once and keeps the second for Undo, and Hide and Track
            // record their objects too. Undo runs the entries newest first, so -2 comes before -1,
            // and it skips destroyed objects without logging and re-enables kept. A second Undo
            // finds nothing left to run.
            Restyle r = new Restyle();
            r.Do(() => order.Add(1), () => order.Add(-1));
            r.Hide(kept);
            r.Hide(hidden);
            r.Track(made);
            r.Do(() => order.Add(2), () => order.Add(-2));
            Object.Destroy(hidden.gameObject);
            Object.Destroy(made.gameObject);

            r.Undo();
            r.Undo();
            Assert.Equal(new[] { 1, 2, -2, -1 }, order);
            Assert.True(kept.enabled);
            Assert.DoesNotContain("Restyle undo failed", Log);
        }
    }
}
