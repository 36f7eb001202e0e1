// Stand-in for the game's world services: the day cycle (EnvMan), the loaded world's id (ZNet),
// a flat ground (ZoneSystem, WorldGenerator), the main camera (Utils) and on-screen messages (MessageHud).
using System.Collections.Generic;
using UnityEngine;

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    public float m_dayLengthSec = 1200f;
    /// <summary>Seconds since the world's first day began.</summary>
    public double m_totalSeconds;

    private void Awake() { instance = this; }
    private void Update() { m_totalSeconds += Time.deltaTime; }

    public float GetDayFraction() => (float)(m_totalSeconds % m_dayLengthSec / m_dayLengthSec);
    public int GetDay() => (int)(m_totalSeconds / m_dayLengthSec);
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public long m_worldUID;

    private void Awake() { instance = this; }

    public long GetWorldUID() => m_worldUID;
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;

    private void Awake() { instance = this; }

    /// <summary>The loaded ground, which is the generated one.</summary>
    public bool GetGroundHeight(Vector3 p, out float height)
    {
        height = WorldGenerator.instance.GetHeight(p.x, p.z);
        return true;
    }
}

public class WorldGenerator
{
    public static WorldGenerator instance;
    public float m_groundHeight;

    public float GetHeight(float x, float z) => m_groundHeight;
}

public static class Utils
{
    public static Camera GetMainCamera() => Camera.main;
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static MessageHud instance;
    public readonly List<string> m_shown = new List<string>();

    private void Awake() { instance = this; }

    public void ShowMessage(MessageType type, string text)
    {
        m_shown.Add(text);
        System.Console.WriteLine("[" + type + "] " + text);
    }
}
