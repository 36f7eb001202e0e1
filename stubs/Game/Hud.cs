// Stand-in for the game's Hud: the vanilla HUD that the plugin reads and hides, built in code under
// the canvas the Hud sits on, and its per-frame update of the vitals texts.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Hud : MonoBehaviour
{
    public GameObject m_rootObject;
    public RectTransform m_healthPanel;
    public TMP_Text m_healthText, m_staminaText, m_eitrText;
    public RectTransform m_foodBarRoot, m_foodBaseBar;
    public Image m_foodIcon;
    public TMP_Text m_foodText;
    public Image[] m_foodBars, m_foodIcons;
    public TMP_Text[] m_foodTime;
    public RectTransform m_statusEffectListRoot, m_gpRoot, m_staminaBar2Root, m_eitrBarRoot;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        // The HUD draws on the canvas it is placed under; outside one there is nothing to build on.
        if (GetComponentInParent<Canvas>() == null) return;
        // The game's Hud gets these objects from its prefab. Here Awake builds a bare hierarchy
        // holding only the fields assigned below.
        Transform root = Ui.Stretch("hudroot", transform);
        m_rootObject = root.gameObject;

        m_healthPanel = Ui.Rect("healthpanel", root, Vector2.zero, new Vector2(110f, 130f), new Vector2(140f, 140f));
        m_healthText = Ui.Text("HealthText", m_healthPanel, "");
        m_foodBarRoot = Ui.Rect("foodbars", m_healthPanel, Vector2.zero, new Vector2(70f, 70f), new Vector2(60f, 60f));
        m_foodBaseBar = Ui.Rect("basebar", m_foodBarRoot, Vector2.zero, Vector2.zero, new Vector2(60f, 60f));
        m_foodIcon = Ui.Image("foodicon", m_foodBaseBar, Vector2.zero, Vector2.zero, new Vector2(24f, 24f));
        m_foodText = Ui.Text("foodtext", m_foodBaseBar, "");
        m_foodBars = new Image[3];
        m_foodIcons = new Image[3];
        m_foodTime = new TMP_Text[3];
        for (int i = 0; i < 3; i++)
        {
            m_foodBars[i] = Ui.Image("food" + i, m_foodBarRoot, Vector2.zero, new Vector2(i * 20f, 0f), new Vector2(16f, 60f));
            m_foodIcons[i] = Ui.Image("foodicon", m_foodBars[i].transform, Vector2.zero, Vector2.zero, new Vector2(24f, 24f));
            m_foodTime[i] = Ui.Text("time", m_foodBars[i].transform, "");
        }

        m_staminaText = Ui.Text("StaminaText", Ui.Rect("staminapanel", root, Vector2.zero, new Vector2(260f, 60f), new Vector2(200f, 20f)), "");
        m_eitrText = Ui.Text("EitrText", Ui.Rect("eitrpanel", root, Vector2.zero, new Vector2(260f, 30f), new Vector2(200f, 20f)), "");
        m_gpRoot = Ui.Rect("GuardianPower", root, Vector2.zero, new Vector2(40f, 240f), new Vector2(60f, 60f));
        Ui.Image("gp_icon", m_gpRoot, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(48f, 48f));
        m_statusEffectListRoot = Ui.Rect("StatusIcons", root, Vector2.one, new Vector2(-240f, -40f), Vector2.zero);
        m_staminaBar2Root = Ui.Rect("staminabar2", root, new Vector2(0.5f, 0.5f), new Vector2(0f, -120f), new Vector2(200f, 12f));
        Ui.Image("bkg", m_staminaBar2Root, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(200f, 12f));
        Ui.Image("bar", m_staminaBar2Root, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(200f, 10f));
        m_eitrBarRoot = Ui.Rect("eitrbar2", root, new Vector2(0.5f, 0.5f), new Vector2(0f, -140f), new Vector2(200f, 12f));
        Ui.Image("bkg", m_eitrBarRoot, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(200f, 12f));
        Ui.Image("bar", m_eitrBarRoot, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(200f, 10f));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        Player player = Player.m_localPlayer;
        // Only the three vitals texts are refreshed, and dt goes unused. The game's Hud also
        // drives its bars, food, status effects and other parts each frame.
        if (m_rootObject == null || player == null) return;
        UpdateHealth(player);
        UpdateStamina(player, Time.deltaTime);
        UpdateEitr(player, Time.deltaTime);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateHealth(Player player) => m_healthText.text = Mathf.CeilToInt(player.GetHealth()).ToString();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateStamina(Player player, float dt) => m_staminaText.text = Mathf.CeilToInt(player.GetStamina()).ToString();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateEitr(Player player, float dt) => m_eitrText.text = Mathf.CeilToInt(player.GetEitr()).ToString();
}
