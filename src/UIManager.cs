/*
 * Copies City.main onto the HUD every frame: head count, wood and meat totals, the price text and
 * enabled state of the NPC, fix and upgrade buttons, and the end panel. Button texts come from
 * templates in which {0} is replaced by the wood price and {1} by the meat price. ContinueGame
 * removes the end panel for good, and ResetGame reloads m_levelName.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UIManager : MonoBehaviour
{
    [SerializeField] private TMP_Text m_headCountText;

    [SerializeField] private TMP_Text m_woodCountText;
    [SerializeField] private TMP_Text m_meatCountText;

    [SerializeField] private Button m_npcButton;
    [SerializeField] private TMP_Text m_npcButtonText;
    [SerializeField, TextArea] private string m_npcPurchaseText;

    [SerializeField] private Button m_fixButton;
    [SerializeField] private TMP_Text m_fixButtonText;
    [SerializeField, TextArea] private string m_fixText;

    [SerializeField] private Button m_upgradeButton;
    [SerializeField] private TMP_Text m_upgradeButtonText;
    [SerializeField, TextArea] private string m_upgradeText;

    [SerializeField] private Button m_continueGameButton;

    [SerializeField] private GameObject m_endPanel;
    [SerializeField] private string m_levelName;

    [SerializeField] private TMP_Text m_finishText;
    [SerializeField] private string m_lostText;
    [SerializeField] private string m_winText;
    [SerializeField] private string m_maxLevelText;

    void Update()
    {
        m_headCountText.text = $"{City.main.NPCs.Count} / {City.main.MaxNPCCount}";

        m_woodCountText.text = City.main.Woods.ToString();
        m_meatCountText.text = City.main.Meats.ToString();

        m_npcButton.interactable = City.main.NPCPrice.Affordable(City.main.Woods, City.main.Meats);

        var npcPrice = City.main.NPCPrice;
        m_npcButtonText.text = StringUtils.ReplacePlaceholders(m_npcPurchaseText, npcPrice.Woods, npcPrice.Meats);

        m_fixButton.interactable = City.main.FixPrice.Affordable(City.main.Woods, City.main.Meats);

        var fixPrice = City.main.FixPrice;
        m_fixButtonText.text = StringUtils.ReplacePlaceholders(m_fixText, fixPrice.Woods, fixPrice.Meats);


        // The upgrade price is read from the current Level's config. At max level the button stays
        // disabled and its text is replaced whatever the price is.
        var levelPrice = City.main.LevelConfigs[City.main.Level].UpgradePrice;
        m_upgradeButton.interactable = levelPrice.Affordable(City.main.Woods, City.main.Meats) && !City.main.IsMaxLevel;

        if (City.main.IsMaxLevel)
        {
            m_upgradeButtonText.text = m_maxLevelText;
        }
        else
        {
            m_upgradeButtonText.text = StringUtils.ReplacePlaceholders(m_upgradeText, levelPrice.Woods, levelPrice.Meats);
        }

        if (m_continueGameButton != null)
        {
            m_continueGameButton.interactable = !City.main.IsDead;
        }

        if (m_endPanel != null)
        {
            m_endPanel.SetActive(City.main.GameFinished);
            // A loss is decided only by City.main.IsDead. Any other finish shows the win text.
            m_finishText.text = City.main.IsDead ? m_lostText : m_winText;
        }
    }

    public void ContinueGame()
    {
        // Once destroyed, m_endPanel compares equal to null in Unity, so the guard in Update stops
        // showing the panel again and play can go on.
        if (m_endPanel != null)
        {
            Destroy(m_endPanel);
        }
    }

    public void ResetGame()
    {
        SceneManager.LoadScene(m_levelName);
    }
}
