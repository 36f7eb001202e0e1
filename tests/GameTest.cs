using System;
using System.IO;
using System.Reflection;
using BepInEx;
using CleanHud;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The plugin's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CleanHud.Tests
{
    /// <summary>
    /// One game session a test: its own settings folder and log, the loader's part (the manager object
    /// that gets Plugin) and the game's scene, all unloaded afterwards.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "cleanhud-tests-" + Guid.NewGuid().ToString("N"));
        private readonly StringWriter _log = new StringWriter();
        private readonly TextWriter _console = System.Console.Out;
        protected GameObject Manager;

        protected GameTest()
        {
            Paths.ConfigPath = _dir;
            System.Console.SetOut(_log);
            NewSession();
        }

        protected string Log => _log.ToString();
        protected string SettingsFile => Path.Combine(_dir, "com.cleanhud.valheim.cfg");
        protected string ReachedFile => Path.Combine(_dir, "com.cleanhud.valheim.reached.txt");

        protected int Count(string text) => Log.Split(text).Length - 1;

        /// <summary>Written before the plugin loads, as a user edits the settings file.</summary>
        protected void Setting(string section, string key, string value)
        {
            Directory.CreateDirectory(_dir);
            File.AppendAllText(SettingsFile, $"[{section}]\n{key} = {value}\n");
        }

        /// <summary>The loader adds the plugin to its manager object.</summary>
        protected void Load()
        {
            Manager = new GameObject("BepInEx_Manager");
            Manager.AddComponent<Plugin>();
        }

        /// <summary>The state a new game process starts with (what the plugin keeps once a session).</summary>
        protected static void NewSession()
        {
            foreach (Type type in new[] { typeof(HudPatches), typeof(HotbarStyle), typeof(MinimapStyle), typeof(Waypoints) })
                foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                {
                    if (f.FieldType == typeof(bool)) f.SetValue(null, false);
                    if (f.Name == "_world") f.SetValue(null, long.MinValue);
                }
        }

        protected static void Frames(int count = 1)
        {
            for (int i = 0; i < count; i++) EngineLoop.Step();
        }

        /// <summary>A scene object that covers its parent, as the game's full-screen UI objects do.</summary>
        protected static T Spawn<T>(string name, Transform parent = null) where T : Component
        {
            RectTransform rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rt.SetParent(parent, false);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = Vector2.zero;
            return rt.gameObject.AddComponent<T>();
        }

        protected static Hud SpawnHud() => Spawn<Hud>("hud", Spawn<Canvas>("GUI").transform);

        protected static Player SpawnPlayer(float health = 75f, float stamina = 40f, float maxStamina = 80f)
        {
            Player player = Spawn<Player>("Player");
            player.m_health = health;
            player.m_stamina = stamina;
            player.m_maxStamina = maxStamina;
            return player;
        }

        protected static Sprite Icon() => Sprite.Create(new Texture2D(4, 4, TextureFormat.RGBA32, false), new Rect(0, 0, 4, 4),
            Vector2.zero, 100f, 0, SpriteMeshType.FullRect, new Vector4(0, 0, 0, 0));

        /// <summary>A child by path, such as "CleanHud/Vitals/Health".</summary>
        protected static Transform Find(Transform root, string path)
        {
            foreach (string part in path.Split('/')) root = root?.Find(part);
            return root;
        }

        public void Dispose()
        {
            EngineLoop.UnloadScene();
            Console.m_visible = Menu.m_visible = TextInput.m_visible = InventoryGui.m_visible = false;
            System.Console.SetOut(_console);
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }
    }
}
