/*
 * Checks the clean HUD built over the game's Hud, both the tree under CleanHud and the vanilla
 * panels it hides by CanvasGroup alpha. Tests call Start (load, then player, then hud) and then
 * Frames, and read text, anchors and alphas by path. A change to config or player stats shows only
 * after another Frames call. Setting calls come before Start.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace CleanHud.Tests
{
    public class HudTests : GameTest
    {
        private Hud _hud;
        private Player _player;

        private void Start()
        {
            Load();
            _player = SpawnPlayer();
            _hud = SpawnHud();
        }

        /// <summary>
        /// A path such as "Vitals/Health/Value" resolves to CleanHud/Vitals/Health/Value under the
        /// hud's root object.
        /// </summary>
        private Transform Clean(string path) => Find(_hud.m_rootObject.transform, "CleanHud/" + path);
        private TMP_Text Text(string path) => Clean(path).GetComponent<TMP_Text>();
        private static float Alpha(Component c) => c.GetComponent<CanvasGroup>().alpha;

        /// <summary>
        /// Called with no icons, it gives an empty icon array, which the refresh-error test uses to
        /// make a refresh fail.
        /// </summary>
        private static ItemDrop.ItemData Meal(params Sprite[] icons)
        {
            ItemDrop.ItemData item = new ItemDrop.ItemData();
            item.m_shared.m_foodBurnTime = 1800f;
            item.m_shared.m_icons = icons;
            return item;
        }

        [Fact]
        public void Vitals_ShowBarsAndHideTheVanillaPanel()
        {
            // The spawned player has 75 of 100 health and 40 of 80 stamina. That is why the fills
            // end at anchorMax.x 0.75 and 0.5, and why the text shows the value, a dimmed maximum
            // and the percent.
            Start();
            Frames();
            Assert.Equal("75<alpha=#88> / 100  <alpha=#BB><size=80%>75%", Text("Vitals/Health/Value").text);
            Assert.Equal("40<alpha=#88> / 80  <alpha=#BB><size=80%>50%", Text("Vitals/Stamina/Value").text);
            Assert.Equal(0.75f, ((RectTransform)Clean("Vitals/Health/Inner/Fill")).anchorMax.x);
            Assert.Equal(0.5f, ((RectTransform)Clean("Vitals/Stamina/Inner/Fill")).anchorMax.x);
            Assert.False(Clean("Vitals/Eitr").gameObject.activeSelf);
            Assert.Equal(0f, Alpha(_hud.m_healthPanel));
            Assert.Equal(0f, Alpha(_hud.m_foodBars[0]));

            _player.m_maxEitr = 50f;
            Frames();
            Assert.True(Clean("Vitals/Eitr").gameObject.activeSelf);
        }

        [Theory]
        [InlineData("show")]
        [InlineData("enabled")]
        [InlineData("player")]
        public void VanillaVitals_ComeBackWithoutTheCleanBars(string off)
        {
            Start();
            Frames();
            // Each way of turning the vitals off must bring the vanilla panels back to alpha 1:
            // the vitals' own flag, the master flag, or losing the player.
            if (off == "show") ModConfig.ShowVitals.Value = false;
            else if (off == "enabled") ModConfig.Enabled.Value = false;
            else Object.Destroy(_player.gameObject);
            Frames();
            Assert.Equal(1f, Alpha(_hud.m_healthPanel));
            Assert.Equal(1f, Alpha(_hud.m_foodText));
        }

        [Theory]
        [InlineData("Percent", "75%")]
        [InlineData("Value", "75<alpha=#88> / 100")]
        public void Vitals_TextMode(string mode, string expected)
        {
            // Percent keeps only "75%", and Value keeps only the value and the dimmed maximum; the
            // default shows both.
            Setting("2 - Vitals", "TextMode", mode);
            Start();
            Frames();
            Assert.Equal(expected, Text("Vitals/Health/Value").text);
        }

        [Fact]
        public void Vitals_FollowOffsetWidthAndScale()
        {
            // Width stays 300 under a 1.5 scale, because the scale lands on localScale (z left at
            // 1) and does not resize the rect.
            Setting("2 - Vitals", "Offset", "100, 50");
            Setting("2 - Vitals", "Width", "300");
            Setting("1 - General", "Scale", "1.5");
            Start();
            Frames();
            RectTransform vitals = (RectTransform)Clean("Vitals");
            Assert.Equal(new Vector2(100f, 50f), vitals.anchoredPosition);
            Assert.Equal(new Vector3(1.5f, 1.5f, 1f), vitals.localScale);
            Assert.Equal(300f, ((RectTransform)Clean("Vitals/Health")).rect.width);
        }

        [Fact]
        public void FoodAndPower_CountDown()
        {
            Start();
            // The first meal has 1500 s left and reads 25:00; the second has 45 s and reads 45s,
            // in a colour other than Theme.Text. The empty third slot hides its icon and dims its
            // wood to 0.45, and the 2 s power cooldown reads 2s.
            _player.m_foods.Add(new Player.Food { m_item = Meal(Icon()), m_time = 1500f, m_health = 30f, m_stamina = 20f });
            _player.m_foods.Add(new Player.Food { m_item = Meal(Icon()), m_time = 45f });
            _player.m_guardianSE = new StatusEffect { m_name = "$se_eikthyr", m_icon = Icon(), m_cooldown = 1200f };
            _player.m_guardianPowerCooldown = 2f;
            Frames();

            TMP_Text first = Text("Vitals/FoodRow/Food0/Time"), second = Text("Vitals/FoodRow/Food1/Time");
            Assert.Equal("25:00", first.text);
            Assert.Equal("45s", second.text);
            Assert.Equal(Theme.Text, first.color);
            Assert.NotEqual(Theme.Text, second.color);
            Assert.False(Clean("Vitals/FoodRow/Food2/Icon").GetComponent<Image>().enabled);
            Assert.Equal(0.45f, Clean("Vitals/FoodRow/Food2/Wood").GetComponent<Image>().canvasRenderer.GetAlpha());
            Assert.Equal("", Text("Vitals/FoodRow/Food0/Sub").text);
            Assert.Equal("2s", Text("Vitals/FoodRow/ForsakenPower/Time").text);
            Assert.Equal(0f, Alpha(_hud.m_gpRoot));

            // 120 frames take two seconds off, so the first meal reads 24:58 and the power reads
            // Ready. Food stats show health 30 and stamina 20, each in its own colour.
            ModConfig.ShowFoodStats.Value = true;
            Frames(120);
            Assert.Equal("24:58", first.text);
            Assert.Equal("<color=#e2705e>30</color> <color=#f2c45a>20</color>", Text("Vitals/FoodRow/Food0/Sub").text);
            Assert.Equal("Ready", Text("Vitals/FoodRow/ForsakenPower/Time").text);
        }

        /// <summary>
        /// The arrays hold x, y pairs for tiles 0 to 2, and with two per row the third tile wraps.
        /// TopRight steps leftward by 50 and drops each row by 76, and TopCenter centres a row at
        /// -25 and 25. AboveVitals puts the first row at y 106 and the next at 30.
        /// </summary>
        [Theory]
        [InlineData("TopRight", new[] { 0f, 0f, -50f, 0f, 0f, -76f })]
        [InlineData("TopCenter", new[] { -25f, 0f, 25f, 0f, 0f, -76f })]
        [InlineData("AboveVitals", new[] { 0f, 106f, 50f, 106f, 0f, 30f })]
        public void StatusBar_PlacesAndWrapsItsTiles(string placement, float[] positions)
        {
            Setting("4 - Status Effects", "Placement", placement);
            Setting("4 - Status Effects", "PerRow", "2");
            Setting("4 - Status Effects", "ShowNames", "true");
            Start();
            List<StatusEffect> effects = _player.GetSEMan().m_statusEffects;
            effects.Add(new StatusEffect { m_name = "$se_rested", m_icon = Icon(), m_ttl = 600f });
            effects.Add(new StatusEffect { m_name = "Poison", m_icon = Icon(), m_ttl = 30f });
            effects.Add(new StatusEffect { m_name = "$se_wet", m_icon = Icon(), m_stacks = 3 });
            Frames();

            RectTransform vanilla = _hud.m_statusEffectListRoot;
            Transform root = placement == "TopRight" ? vanilla.parent.Find("StatusEffects") : Clean("StatusEffects");
            Assert.Equal(0f, Alpha(vanilla));
            // A 600 s ttl reads 10:00, and an effect with stacks but no ttl shows its stack count
            // instead of a time.
            string[] texts = { "10:00", "30s", "3" };
            for (int i = 0; i < 3; i++)
            {
                RectTransform tile = (RectTransform)root.GetChild(i);
                Assert.Equal(new Vector2(positions[2 * i], positions[2 * i + 1]), tile.anchoredPosition);
                Assert.Equal(texts[i], tile.Find("Time").GetComponent<TMP_Text>().text);
            }
            Assert.Equal("Rested", root.GetChild(0).Find("Sub").GetComponent<TMP_Text>().text);
            if (placement == "TopRight")
                Assert.Equal(vanilla.GetSiblingIndex() + 1, root.GetSiblingIndex());
        }

        [Fact]
        public void VanillaBars_GainAPercentage()
        {
            Start();
            Frames(2);
            // Stamina gains a small, faded percent after a space. Eitr with a max of 0 stays a
            // bare 0, and health stays a bare 75 while HideVanillaVitals is on.
            Assert.Equal("40 <size=65%><alpha=#B0>50%", _hud.m_staminaText.text);
            Assert.Equal("0", _hud.m_eitrText.text);
            Assert.Equal("75", _hud.m_healthText.text);
            Assert.Equal(0f, Alpha(_hud.m_staminaBar2Root.GetChild(0)));
            Assert.Equal(1f, Alpha(_hud.m_eitrBarRoot.GetChild(0)));

            // With the vanilla vitals shown, health puts its percent on a new line. 25 of 50 eitr
            // reads 50%, and HideCenterEitr hides the second child of the eitr root.
            ModConfig.HideVanillaVitals.Value = false;
            ModConfig.HideCenterEitr.Value = true;
            _player.m_maxEitr = 50f;
            _player.m_eitr = 25f;
            Frames(2);
            Assert.Equal("75\n<size=65%><alpha=#B0>75%", _hud.m_healthText.text);
            Assert.Equal("25 <size=65%><alpha=#B0>50%", _hud.m_eitrText.text);
            Assert.Equal(0f, Alpha(_hud.m_eitrBarRoot.GetChild(1)));
        }

        [Fact]
        public void BuildError_LeavesTheVanillaHud()
        {
            Load();
            SpawnPlayer();
            // A hud made by Spawn rather than SpawnHud makes the build fail: the failure is
            // logged, m_rootObject stays null, and no refresh is attempted.
            Hud outside = Spawn<Hud>("hud");
            Frames();
            Assert.Contains("Could not build the clean HUD, vanilla HUD stays as is: ", Log);
            Assert.Null(outside.m_rootObject);
            Assert.DoesNotContain("refresh failed", Log);
        }

        [Fact]
        public void RefreshError_SwitchesBackToVanillaOnce()
        {
            Start();
            Frames();
            Assert.Equal(0f, Alpha(_hud.m_healthPanel));
            // A meal whose item has no icon.
            _player.m_foods.Add(new Player.Food { m_item = Meal(), m_time = 100f });
            // Three frames still give one log line, because the failed refresh removes CleanHud
            // and restores vanilla, and no further refresh runs.
            Frames(3);
            Assert.Equal(1, Count("Clean HUD refresh failed, switching back to vanilla: "));
            Assert.Equal(1f, Alpha(_hud.m_healthPanel));
            Assert.Null(_hud.m_rootObject.transform.Find("CleanHud"));
        }

        /// <summary>
        /// Percent floors cur/max except at the two ends. Any amount above 0 reads at least 1 (0.3
        /// of 100 gives 1), anything short of max reads at most 99 (99.9 gives 99), and a max of 0
        /// gives 0.
        /// </summary>
        [Theory]
        [InlineData(0.3f, 100f, 1)]
        [InlineData(0f, 100f, 0)]
        [InlineData(99.9f, 100f, 99)]
        [InlineData(100f, 100f, 100)]
        [InlineData(5f, 0f, 0)]
        public void Percent_NeverReadsEmptyOrFullWrongly(float cur, float max, int expected)
            => Assert.Equal(expected, Bar.Percent(cur, max));

        /// <summary>
        /// Times under a minute round up to whole seconds (0.2 gives 1s), and negatives read 0s;
        /// 125 s gives 2:05 and 3725 s gives 1:02:05.
        /// </summary>
        [Theory]
        [InlineData(0.2f, "1s")]
        [InlineData(-3f, "0s")]
        [InlineData(125f, "2:05")]
        [InlineData(3725f, "1:02:05")]
        public void Time_HasThreeForms(float seconds, string expected) => Assert.Equal(expected, Theme.Time(seconds));
    }
}
