// Stand-in for the game's player and what the HUD shows of it: vitals, eaten food (ItemDrop's item
// data), the forsaken power, status effects (SEMan, StatusEffect) and the food rate (Game).
using System.Collections.Generic;
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    public float m_health = 100f, m_maxHealth = 100f, m_stamina = 100f, m_maxStamina = 100f, m_eitr, m_maxEitr;
    public readonly List<Food> m_foods = new List<Food>();
    public StatusEffect m_guardianSE;
    public float m_guardianPowerCooldown;
    private readonly SEMan m_seman = new SEMan();

    private void Awake() { m_localPlayer = this; }

    private void Update()
    {
        float dt = Time.deltaTime;
        // A meal burns down at the game's food rate and is gone when its time runs out.
        foreach (Food food in m_foods) food.m_time -= dt * Game.m_foodRate;
        m_foods.RemoveAll(f => f.m_time <= 0f);
        m_guardianPowerCooldown = Mathf.Max(0f, m_guardianPowerCooldown - dt);
        m_seman.Update(dt);
    }

    public float GetHealth() => m_health;
    public float GetMaxHealth() => m_maxHealth;
    public float GetStamina() => m_stamina;
    public float GetMaxStamina() => m_maxStamina;
    public float GetEitr() => m_eitr;
    public float GetMaxEitr() => m_maxEitr;
    public List<Food> GetFoods() => m_foods;
    public SEMan GetSEMan() => m_seman;

    public void GetGuardianPowerHUD(out StatusEffect se, out float cooldown)
    {
        se = m_guardianSE;
        cooldown = m_guardianPowerCooldown;
    }

    public class Food
    {
        public ItemDrop.ItemData m_item;
        public float m_time, m_health, m_stamina, m_eitr;

        /// <summary>Once half the meal is gone.</summary>
        public bool CanEatAgain() => m_time < m_item.m_shared.m_foodBurnTime / 2f;
    }
}

public class ItemDrop
{
    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_variant;

        public Sprite GetIcon() => m_shared.m_icons[m_variant];

        public class SharedData
        {
            public float m_foodBurnTime;
            public Sprite[] m_icons = new Sprite[0];
        }
    }
}

public class SEMan
{
    public readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    /// <summary>The effects that have an icon to show.</summary>
    public void GetHUDStatusEffects(List<StatusEffect> effects)
    {
        foreach (StatusEffect se in m_statusEffects)
            if (se.m_icon != null) effects.Add(se);
    }

    internal void Update(float dt)
    {
        foreach (StatusEffect se in m_statusEffects) se.m_time += dt;
        m_statusEffects.RemoveAll(se => se.m_ttl > 0f && se.m_time >= se.m_ttl);
    }
}

public class StatusEffect : Object
{
    public string m_name = "";
    public Sprite m_icon;
    public float m_ttl, m_cooldown, m_time;
    public bool m_cooldownIcon, m_flashIcon;
    public int m_stacks;

    public float GetRemaningTime() => m_ttl - m_time;

    /// <summary>The stack count, when there is more than one.</summary>
    public string GetIconText() => m_stacks > 1 ? m_stacks.ToString() : "";
}

public static class Game
{
    public static float m_foodRate = 1f;
}
