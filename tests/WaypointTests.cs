/*
 * Checks the on-screen markers made from minimap pins: placement from the camera, hiding, the cap,
 * and what reaching a pin does. Start builds ZNet with a world id, MessageHud, the player, a
 * camera at height 1.8 and the Minimap, then the Hud. Markers keys each active marker by its
 * distance text. Reached death pins are written per world to ReachedFile and stay hidden in later
 * sessions of that world.
 */
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace CleanHud.Tests
{
    public class WaypointTests : GameTest
    {
        private Minimap _map;
        private Player _player;
        private Hud _hud;

        private void Start(long world = 7)
        {
            Load();
            Spawn<ZNet>("ZNet").m_worldUID = world;
            Spawn<MessageHud>("MessageHud");
            _player = SpawnPlayer();
            Spawn<Camera>("Main Camera").transform.position = new Vector3(0f, 1.8f, 0f);
            _map = Spawn<Minimap>("Minimap");
            _hud = SpawnHud();
        }

        private Minimap.PinData Pin(float x, float z, string name, Minimap.PinType type = Minimap.PinType.Icon0)
            => _map.AddPin(new Vector3(x, 0f, z), type, name, false);

        private void WalkTo(float z)
        {
            _player.transform.position = new Vector3(0f, 0f, z);
            Frames();
        }

        /// <summary>The markers drawn now, by their distance text.</summary>
        private Dictionary<string, RectTransform> Markers()
        {
            Dictionary<string, RectTransform> markers = new Dictionary<string, RectTransform>();
            // Only active markers count, and two markers at the same rounded distance would share
            // a key, so the tests keep their distances distinct.
            foreach (Transform m in Find(_hud.m_rootObject.transform, "CleanHud/Waypoints"))
                if (m.gameObject.activeInHierarchy) markers[Text(m, "Distance").text] = (RectTransform)m;
            return markers;
        }

        private static TMP_Text Text(Transform marker, string part) => marker.Find(part).GetComponent<TMP_Text>();

        [Fact]
        public void Markers_ArePlacedFromTheCamera()
        {
            // MaxShown 10 keeps the cap from dropping any of these pins.
            Setting("8 - Waypoints", "MaxShown", "10");
            Start();
            // Distances from the origin: Far (60, 294) is 300 m, Distant is 2.0 km, Side is 316 m,
            // the death pin is 57 m and Boss is 124 m. FarBoss at 250 m gets no marker while Far
            // at 300 m does, and of the two only Far's type is in the default FarPinTypes. The
            // checked Done pin gets no marker either.
            Pin(0f, 100f, "Near");
            Pin(60f, 294f, "Far");
            Pin(-300f, 1977f, "Distant", Minimap.PinType.Icon1);
            Pin(0f, -150f, "Behind");
            Pin(300f, 100f, "Side", Minimap.PinType.Icon2);
            Pin(40f, 40f, "", Minimap.PinType.Death);
            Pin(30f, 120f, "Boss", Minimap.PinType.Boss);
            Pin(0f, 250f, "FarBoss", Minimap.PinType.Boss);
            _map.AddPin(new Vector3(10f, 0f, 50f), Minimap.PinType.Icon0, "Done", true);
            Frames();

            Dictionary<string, RectTransform> markers = Markers();
            Assert.Equal(new SortedSet<string> { "100 m", "300 m", "2.0 km", "150 m", "316 m", "57 m", "124 m" }, new SortedSet<string>(markers.Keys));
            Assert.Equal("Near", Text(markers["100 m"], "Name").text);
            // Near lies dead ahead of the camera, so its marker drops to AimedOpacity, which is
            // 0.08 by default.
            Assert.Equal(0.08f, markers["100 m"].GetComponent<CanvasGroup>().alpha, 3);
            Assert.Equal("Distant", Text(markers["2.0 km"], "Name").text);
            Assert.Equal("Boss", Text(markers["124 m"], "Name").text);
            // An on-screen marker sits at the screen point of the pin raised to 1.6, less half the
            // screen, 960 by 540.
            Vector3 screen = Utils.GetMainCamera().WorldToScreenPoint(new Vector3(60f, 1.6f, 294f));
            Assert.Equal(screen.x - 960f, markers["300 m"].anchoredPosition.x, 3);
            Assert.Equal(screen.y - 540f, markers["300 m"].anchoredPosition.y, 3);
            // Behind and off to the side: at the screen edge, without a name.
            Assert.Equal(new Vector2(0f, -494f), markers["150 m"].anchoredPosition);
            Assert.Equal("", Text(markers["150 m"], "Name").text);
            // Edge markers sit 46 inside the half-screen: 540 − 46 = 494 for the pin behind and
            // 960 − 46 = 914 for the pin to the right.
            Assert.Equal(914f, markers["316 m"].anchoredPosition.x, 3);

            // The rock on static_solid stands halfway along the line from the camera to Boss at
            // (30, 120), so Boss loses its marker.
            BoxCollider rock = Spawn<BoxCollider>("Rock");
            rock.gameObject.layer = LayerMask.NameToLayer("static_solid");
            rock.transform.position = new Vector3(15f, 1.7f, 60f);
            rock.size = new Vector3(4f, 4f, 4f);
            Frames();
            Assert.False(Markers().ContainsKey("124 m"));
        }

        [Theory]
        [InlineData("map")]
        [InlineData("inventory")]
        [InlineData("show")]
        [InlineData("enabled")]
        public void Markers_HideWhile(string state)
        {
            Start();
            Pin(0f, 100f, "Near");
            Frames();
            Assert.Single(Markers());
            // The large map, an open inventory, or either flag turned off must each remove every
            // marker.
            if (state == "map") _map.m_mode = Minimap.MapMode.Large;
            else if (state == "inventory") InventoryGui.m_visible = true;
            else (state == "show" ? ModConfig.ShowWaypoints : ModConfig.Enabled).Value = false;
            Frames();
            Assert.Empty(Markers());
        }

        [Fact]
        public void Cap_KeepsTheNearestAndEveryDeathMarker()
        {
            // The cap keeps the two nearest normal pins, A and B, even though C was added before
            // B. Both death pins are shown on top of the cap.
            Setting("8 - Waypoints", "MaxShown", "2");
            Start();
            Pin(0f, 30f, "A");
            Pin(0f, 70f, "C");
            Pin(0f, 50f, "B");
            Pin(0f, 80f, "", Minimap.PinType.Death);
            Pin(0f, 90f, "", Minimap.PinType.Death);
            Frames();
            Assert.Equal(new SortedSet<string> { "30 m", "50 m", "80 m", "90 m" }, new SortedSet<string>(Markers().Keys));
        }

        [Fact]
        public void Reaching_RemovesANormalPinOnceArmed()
        {
            Start();
            Minimap.PinData camp = Pin(0f, 50f, "Camp");
            Minimap.PinData here = Pin(0f, 0f, "Here");
            // Here starts under the player and is not taken. Walking to 46 takes Camp, now 4 m
            // away, and leaves Here, so coming back within 2 m takes Here.
            Frames(2);
            Assert.Contains(here, _map.m_pins);

            WalkTo(46f);
            Assert.DoesNotContain(camp, _map.m_pins);
            Assert.Contains("Reached Camp", MessageHud.instance.m_shown);
            Assert.Contains(here, _map.m_pins);

            WalkTo(2f);
            Assert.DoesNotContain(here, _map.m_pins);
            Assert.Contains("Reached Here", MessageHud.instance.m_shown);
        }

        [Fact]
        public void Reaching_RemembersDeathPinsPerWorld()
        {
            // A death pin reached from 5 m away stays on the map but loses its marker. The file
            // gets the world id and a tab, then the type, x and z joined by |.
            Start(world: 7);
            Minimap.PinData death = Pin(0f, 40f, "", Minimap.PinType.Death);
            Frames();
            WalkTo(35f);
            Assert.Contains(death, _map.m_pins);
            Assert.Empty(Markers());
            Assert.Equal("7\t" + (int)Minimap.PinType.Death + "|0|40|\n", File.ReadAllText(ReachedFile));

            // Each run unloads the scene, starts a new session and rebuilds, and the same pin
            // stays hidden in world 7 but shows in world 8.
            foreach (long world in new long[] { 7, 8 })
            {
                EngineLoop.UnloadScene();
                NewSession();
                Start(world);
                Pin(0f, 40f, "", Minimap.PinType.Death);
                Frames();
                Assert.Equal(world == 8, Markers().ContainsKey("40 m"));
            }
        }

        [Fact]
        public void RememberReachedOff_WritesNothing()
        {
            // With RememberReached off, the reached pin still hides, but no file is written.
            Setting("8 - Waypoints", "RememberReached", "false");
            Start();
            Pin(0f, 40f, "", Minimap.PinType.Death);
            Frames();
            WalkTo(35f);
            Assert.Empty(Markers());
            Assert.False(File.Exists(ReachedFile));
        }

        [Fact]
        public void PersistentPin_HidesOnlyWhileStandingOnIt()
        {
            Start();
            // The * prefix makes the pin persistent. Its name shows without the prefix in Bronze,
            // and the marker hides within 2 m and returns at 20 m, but the pin is never removed.
            Minimap.PinData home = Pin(0f, 30f, "*Base");
            Frames();
            TMP_Text name = Text(Markers()["30 m"], "Name");
            Assert.Equal("Base", name.text);
            Assert.Equal(Theme.Bronze, name.color);

            WalkTo(28f);
            Assert.Empty(Markers());
            WalkTo(10f);
            Assert.Single(Markers());
            Assert.Contains(home, _map.m_pins);
        }

        private Minimap.PinData OpenMapOverCamp()
        {
            Start();
            Spawn<Chat>("Chat");
            Minimap.PinData camp = Pin(40f, 60f, "Camp");
            _map.m_mode = Minimap.MapMode.Large;
            // The pointer goes to the screen centre plus half the pin's x and z, which is where
            // the test expects Camp to be hovered on the large map.
            ZInput.pointerPosition = new Vector3(960f + 40f / 2f, 540f + 60f / 2f, 0f);
            return camp;
        }

        [Fact]
        public void PersistentToggle_RenamesTheHoveredPin()
        {
            Minimap.PinData camp = OpenMapOverCamp();
            // P adds the prefix to both the hovered pin's name and its label, and a second press
            // takes it off again.
            ZInput.Press(KeyCode.P);
            Frames();
            Assert.Equal("*Camp", camp.m_name);
            Assert.Equal("*Camp", camp.m_NamePinData.PinNameText.text);
            Assert.Contains("Camp: persistent", MessageHud.instance.m_shown);

            ZInput.Press(KeyCode.P);
            Frames();
            Assert.Equal("Camp", camp.m_name);
            Assert.Contains("Camp: normal (removed when reached)", MessageHud.instance.m_shown);
        }

        [Theory]
        [InlineData("input")]
        [InlineData("chat")]
        [InlineData("small")]
        public void PersistentToggle_IsIgnoredWhile(string state)
        {
            Minimap.PinData camp = OpenMapOverCamp();
            // P is ignored while a pin name or chat is being typed, or while the map is small.
            if (state == "input") _map.m_nameInput.ActivateInputField();
            else if (state == "chat") Chat.instance.m_input.ActivateInputField();
            else _map.m_mode = Minimap.MapMode.Small;
            ZInput.Press(KeyCode.P);
            Frames();
            Assert.Equal("Camp", camp.m_name);
        }

        [Fact]
        public void PinTypeLists_IgnoreCaseAndUnknownNamesAndFollowChanges()
        {
            // Entries are trimmed and matched without regard to case, and unknown or empty ones
            // are dropped. A new value applies at once without a reload.
            Setting("8 - Waypoints", "FarPinTypes", " icon0, DEATH ,bogus,,");
            Load();
            Assert.True(ModConfig.IsFarPin(Minimap.PinType.Icon0));
            Assert.True(ModConfig.IsFarPin(Minimap.PinType.Death));
            Assert.False(ModConfig.IsFarPin(Minimap.PinType.Icon1));
            ModConfig.FarPinTypes.Value = "Icon1";
            Assert.False(ModConfig.IsFarPin(Minimap.PinType.Icon0));
            Assert.True(ModConfig.IsFarPin(Minimap.PinType.Icon1));
        }

        /// <summary>
        /// Leading spaces and spaces after the prefix are trimmed, and a prefix at the end of the
        /// name does not count. A $ token is shown as its text (Wet), and an empty prefix marks no
        /// pin.
        /// </summary>
        [Theory]
        [InlineData("*", "*Base", true, "Base")]
        [InlineData("*", "  * Base", true, "Base")]
        [InlineData("*", "Base*", false, "Base*")]
        [InlineData("*", "*$se_wet", true, "Wet")]
        [InlineData("", "*Base", false, "*Base")]
        public void PersistentPrefix_MarksAndIsStrippedFromTheName(string prefix, string name, bool persistent, string display)
        {
            Load();
            ModConfig.PersistentPrefix.Value = prefix;
            Minimap.PinData pin = new Minimap.PinData { m_name = name };
            Assert.Equal(persistent, Waypoints.IsPersistent(pin));
            Assert.Equal(display, Waypoints.DisplayName(pin));
        }
    }
}
