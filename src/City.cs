/*
 * Tracks the city's health, its wood and meat stock, its living NPCs and its level, and exposes
 * the player actions that spend those resources. Every purchase goes through TryCost, which
 * deducts a Price only when the whole Price is affordable. LevelUp charges the current level's
 * UpgradePrice, advances Level and starts LevelUpRoutine. That routine upgrades buildings, clears
 * nearby trees and animates the radius and camera size. It then applies the new level's limits,
 * spawns the granted NPCs and refills health. Start runs the same routine instantly for level 0 so
 * the first config is applied, and Update mirrors the health ratio onto the slider.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class City : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so if several City components exist, the last one to wake is the one that
    /// NPC and other scripts reach through City.main.
    /// </summary>
    public static City main;

    [SerializeField]
    private SphereCollider m_sphereCollider;

    [SerializeField]
    private UnityEngine.AI.NavMeshObstacle m_obstacle;

    [SerializeField]
    private Transform m_boundsTransform;

    [SerializeField]
    private float m_radiusGrowSpeed;

    [SerializeField]
    private SpriteSlider m_healthSlider;

    /// <summary>
    /// Health is normally written through HealthRatio, which caps it at MaxHealth.
    /// </summary>
    public int Health;
    public int MaxHealth;
    public float CityRadius;
    public int MaxNPCCount;

    /// <summary>
    /// Filled by SpawnNPC and emptied by ReportNPCDie; its Count is what PurchaseNPC compares
    /// against MaxNPCCount.
    /// </summary>
    public HashSet<PlayerMovement> NPCs = new();

    public int Woods;
    public int Meats;

    public GameObject NPCPrefab;
    public Price NPCPrice;
    public Price FixPrice;

    [SerializeField]
    private float m_npcSpawnMul = 0.5f;

    public float FixHealthRatio;
    public int Level;
    public List<LevelConfig> LevelConfigs;

    private bool m_gameFinished;
    public bool GameFinished => m_gameFinished;


    private bool m_isDead;
    public bool IsDead { get => m_isDead; set => m_isDead = value; }

    /// <summary>
    /// With 3 configs, Level 2 is the last one, so LevelUp returns early from then on.
    /// </summary>
    public bool IsMaxLevel => Level >= LevelConfigs.Count - 1;

    /// <summary>
    /// Level indexes LevelConfigs directly, so it must stay within the list's range.
    /// </summary>
    public LevelConfig CurrentLevelConfig => LevelConfigs[Level];

    public bool IsInsideCity(Vector3 pos)
    {
        // The comparison is strict, so a point exactly on the radius counts as outside.
        return Vector3.Distance(pos, transform.position) < CityRadius;
    }

    public void ReportNPCDie(PlayerMovement player)
    {
        NPCs.Remove(player);
    }

    /// <summary>
    /// Setting this keeps CityRadius, the trigger collider, the nav obstacle and the x/z scale of
    /// the bounds visual in step; assigning CityRadius alone would leave physics, navigation and
    /// visuals at the old size.
    /// </summary>
    private float Radius
    {
        get => CityRadius;
        set
        {
            CityRadius = value;
            m_sphereCollider.radius = value;
            m_obstacle.radius = value;
            var scale = m_boundsTransform.localScale;
            scale.x = value;
            scale.z = value;
            m_boundsTransform.localScale = scale;
        }
    }

    private float HealthRatio
    {
        // The cast avoids integer division: 7 / 10 gives 0.7 rather than 0.
        get => (float)Health / MaxHealth;
        set
        {
            // The value rounds up and is capped above: with MaxHealth 10, 0.75 gives 8, and 1.2
            // gives 12, which is clamped to 10.
            var newHealth = Mathf.CeilToInt(MaxHealth * value);
            newHealth = newHealth > MaxHealth ? MaxHealth : newHealth;
            Health = newHealth;
        }
    }

    /// <summary>
    /// Each frame of the grow loop yields once. With quick set, nothing yields and the whole
    /// routine runs inside the StartCoroutine call.
    /// </summary>
    private System.Collections.IEnumerator LevelUpRoutine(int currentLevel, int targetLevel, bool quick = false)
    {
        foreach (var b in FindObjectsByType<UpgradableBuilding>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            b.UpdateBuilding(targetLevel);
        }

        var startConfig = LevelConfigs[currentLevel];
        var endConfig = LevelConfigs[targetLevel];
        var startHealthRatio = HealthRatio;
        
        foreach (var tree in FindObjectsByType<Tree>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            // Trees within 1.2 times the new radius are removed, so a radius of 10 clears trees up
            // to 12 units away. The 1-second scale tween and the 1-second Destroy delay are the
            // same length, so each tree disappears as its shrink ends.
            if (Vector3.Distance(tree.transform.position, this.transform.position) < endConfig.Radius * 1.2f)
            {
                tree.transform.DOScale(0, 1f).SetEase(Ease.OutBack);
                Destroy(tree.gameObject, 1f);
            }
        }

        if (!quick)
        {
            var ratio = 0f;
            // Starting from the old radius ensures the lerp begins at the previous level's size.
            Radius = startConfig.Radius;
            
            while (ratio < 1f)
            {
                // The ratio grows by m_radiusGrowSpeed per second, so a speed of 0.5 takes 2
                // seconds. The clamp makes the last frame land exactly on the end values.
                ratio += m_radiusGrowSpeed * Time.deltaTime;
                if (ratio > 1f)
                {
                    ratio = 1f;
                }
                Radius = Mathf.Lerp(startConfig.Radius, endConfig.Radius, ratio);
                Camera.main.orthographicSize = Mathf.Lerp(startConfig.CameraSize, endConfig.CameraSize, ratio);
                yield return null;
            }
        }

        // These final assignments also cover the quick path, which skips the animation entirely.
        Radius = endConfig.Radius;
        Camera.main.orthographicSize = endConfig.CameraSize;
        // The new limits apply only after the animation finishes, so the old MaxNPCCount and
        // MaxHealth hold while the city grows.
        this.MaxNPCCount = endConfig.MaxNPCCount;
        this.MaxHealth = endConfig.MaxHealth;
        for (int i = 0; i < endConfig.GiveNPCCount; i++)
        {
            SpawnNPC();
        }
        if (endConfig.IsWinLevel)
        {
            m_gameFinished = true;
        }
        // This refill comes after MaxHealth is updated, so health is restored to the new maximum.
        HealthRatio = 1f;
    }

    public void Die()
    {
        // The guard makes repeated calls do nothing, so the slider is hidden and the loss is
        // logged only once.
        if (IsDead)
        {
            return;
        }
        m_healthSlider.gameObject.SetActive(false);
        IsDead = true;
        m_gameFinished = true;
        Debug.Log("Lose");
    }

    /// <summary>
    /// Payment is all or nothing: neither resource is reduced unless Affordable accepts the current
    /// stock.
    /// </summary>
    private bool TryCost(Price price)
    {
        if (!price.Affordable(Woods, Meats))
        {
            return false;
        }
        Woods -= price.Woods;
        Meats -= price.Meats;
        return true;
    }

    public void FixCity()
    {
        // Returning at full health before TryCost means no resources are spent on a repair that
        // would do nothing.
        if (HealthRatio >= 1f)
        {
            return;
        }
        if (!TryCost(FixPrice))
        {
            return;
        }
        // With MaxHealth 10, Health 6 and FixHealthRatio 0.5, the new ratio is 1.1; that gives 11,
        // which is capped to 10.
        HealthRatio += FixHealthRatio;
    }

    public void PurchaseNPC()
    {
        // The capacity check runs before payment, so a full city does not charge for an NPC it
        // cannot add.
        if (NPCs.Count >= MaxNPCCount)
        {
            return;
        }
        if (!TryCost(NPCPrice))
        {
            return;
        }
        SpawnNPC();
    }

    /// <summary>
    /// This skips both price and capacity checks; PurchaseNPC and level grants both call it. The
    /// NPC faces -dir, back toward the city centre.
    /// </summary>
    private void SpawnNPC()
    {
        // Create NPC
        var dir = new Vector3(Random.Range(-1f, 1f), 0f, Random.Range(-1f, 1f)).normalized;
        var pos = transform.position + dir * Radius * m_npcSpawnMul;
        var npc = Instantiate(NPCPrefab, pos, Quaternion.LookRotation(-dir)).GetComponent<PlayerMovement>();
        NPCs.Add(npc);
    }

    private void Awake()
    {
        main = this;
    }

    public void LevelUp()
    {
        // The old level is captured before the increment so the routine animates from the previous
        // config.
        var currentLevel = Level;
        if (IsMaxLevel) return;
        // The cost of the next level is stored on the current level's config.
        var upgradePrice = LevelConfigs[Level].UpgradePrice;
        if (!TryCost(upgradePrice))
        {
            return;
        }
        var newLevel = currentLevel + 1;
        Level = newLevel;
        StartCoroutine(LevelUpRoutine(currentLevel, newLevel));
    }

    private void Start()
    {
        // Because quick mode never yields, level 0's radius, camera size, limits and granted NPCs
        // are all in place by the end of Start.
        StartCoroutine(LevelUpRoutine(0, 0, true));
        HealthRatio = 1f;
        Application.targetFrameRate = 60;
    }

    void Update()
    {
        m_healthSlider.Value = HealthRatio;
    }
}
