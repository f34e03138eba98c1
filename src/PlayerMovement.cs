/*
 * Runs one unit's movement, fighting and pickups on each physics step. FixedUpdate first refreshes
 * the health bar. Then, while the unit is alive, it calls Update_Move, Update_Chop and
 * Update_Collect in that order. Movement steers the NavMeshAgent toward m_currentAttackTarget
 * until that target is within chopRange, and chopping then hits a tree, another unit or a city on
 * a cooldown. Damage goes straight into the victim's Health, and a victim at zero or below has its
 * Die called. Collecting hands every nearby Item to Item.CollectTo, and CanCollectItem and
 * CollectItem are the public checks for taking one.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

public class PlayerMovement : MonoBehaviour
{
    [SerializeField] private TeamTypes m_teamType;
    [SerializeField] private int m_health;
    [SerializeField] private int m_maxHealth;
    [SerializeField] private int m_attack;
    [SerializeField] private float m_dieDuration = 2f;
    [SerializeField] private AudioClip m_chopSound;
    [SerializeField] private AudioClip m_dieSound;

    public TeamTypes TeamType
    {
        get => m_teamType;
        set => m_teamType = value;
    }

    public int Health
    {
        get => m_health;
        set => m_health = value;
    }

    public int MaxHealth
    {
        get => m_maxHealth;
        set => m_maxHealth = value;
    }

    public int Attack
    {
        get => m_attack;
        set => m_attack = value;
    }

    public float speed = 5;
    public float chopRange = 2;
    public float chopInterval = 1;
    /// <summary>
    /// Seconds until the next strike. Update_Chop counts it down and sets it back to chopInterval
    /// after each hit, and CanChopTarget refuses any strike while it is above zero.
    /// </summary>
    private float chopTimer;

    public WoodStacker m_woodStacker;
    /// <summary>
    /// Meat uses the same WoodStacker type, so CollectItem adds meat through AddWood on this
    /// stacker.
    /// </summary>
    public WoodStacker m_meatStacker;

    protected Animator m_animator;
    protected Rigidbody m_rb;
    [SerializeField] protected NavMeshAgent m_navMeshAgent;
    [SerializeField] private float m_collectRadius = 4f;

    /// <summary>
    /// Shared by Update_Move and Update_Chop. While it is null, the unit stands still and never
    /// chops.
    /// </summary>
    protected GameObject m_currentAttackTarget;

    [SerializeField] private bool m_canChop;
    [SerializeField] private bool m_canMove;
    [SerializeField] private bool m_canCollect;

    [SerializeField] private Weapon m_startWeapon;
    [SerializeField] private Weapon m_currentWeapon;
    [SerializeField] private Transform m_weaponParent;

    [SerializeField] private SpriteSlider m_healthSlider;

    public bool CanCollect
    {
        get => m_canCollect;
        set => m_canCollect = value;
    }

    bool m_isDead;

    public bool IsDead => m_isDead;

    public bool CanChop
    {
        get => m_canChop;
        set => m_canChop = value;
    }


    /// <summary>
    /// Health is filled only after the start weapon is equipped, and it always starts at
    /// m_maxHealth whatever m_health was serialized as. EquipWeapon ignores a null m_startWeapon.
    /// </summary>
    void Start()
    {
        m_animator = GetComponent<Animator>();
        m_rb = GetComponent<Rigidbody>();

        EquipWeapon(m_startWeapon);

        m_health = m_maxHealth;
    }

    protected virtual Vector3 GetVelocity()
    {
        float hor = Input.GetAxis("Horizontal");
        float ver = Input.GetAxis("Vertical");
        return new Vector3(hor, 0, ver);
    }

    /// <summary>
    /// The weapon is rejected only when the current one is strictly better. A weapon with equal
    /// ChopBoost still replaces it: with current 2 and offered 2, BetterThan is false, so this
    /// returns true.
    /// </summary>
    public bool ShouldEquip(Weapon weapon)
    {
        if (m_currentWeapon == null) return true;

        return !m_currentWeapon.BetterThan(weapon);
    }

    /// <summary>
    /// The old weapon's GameObject is destroyed before the new one is adopted. The new weapon is
    /// then parented to m_weaponParent at zero local offset and rotation, so it sits exactly on
    /// that mount.
    /// </summary>
    public void EquipWeapon(Weapon weapon)
    {
        if (weapon == null) return;

        if (!ShouldEquip(weapon)) return;
        if (m_currentWeapon != null)
        {
            Destroy(m_currentWeapon.gameObject);
        }

        m_currentWeapon = weapon;
        m_currentWeapon.SetDisplay(true);
        m_currentWeapon.transform.SetParent(m_weaponParent);
        m_currentWeapon.transform.localPosition = Vector3.zero;
        m_currentWeapon.transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Setting m_isDead makes FixedUpdate skip all behaviour. Destruction is delayed by
    /// m_dieDuration so the Die animation can play. The agent is stopped and the Rigidbody made
    /// kinematic only when a NavMeshAgent exists.
    /// </summary>
    protected virtual void Die()
    {
        SFX.instance.PlaySound(m_dieSound);
        City.main.ReportNPCDie(this);
        print($"{gameObject} is killed");
        m_isDead = true;
        m_animator.SetTrigger("Die");
        Destroy(gameObject, m_dieDuration);

        if (m_navMeshAgent != null)
        {
            m_navMeshAgent.isStopped = true;
            m_rb.isKinematic = true;
        }
    }

    /// <summary>
    /// Checks run in order: null, permission, cooldown, then the physics range query, then a test
    /// by type. A tree can be chopped only while the wood stack has room, and a unit or city only
    /// while it is not dead. Any other object throws.
    /// </summary>
    private bool CanChopTarget(GameObject chopTarget)
    {
        if (chopTarget == null) return false;
        if (!m_canChop) return false;
        if (chopTimer > 0) return false;

        if (!ChopTargetInRange(chopTarget, chopRange)) return false;

        if (chopTarget.GetComponent<Tree>() != null)
        {
            return !m_woodStacker.IsFull;
        }

        var other = chopTarget.GetComponent<PlayerMovement>();
        if (other != null)
        {
            return !other.IsDead;
        }

        var city = chopTarget.GetComponent<City>();
        if (city != null)
        {
            return !city.IsDead;
        }

        throw new Exception("Chop target unkown");
    }

    /// <summary>
    /// Dispatches in the same component order as CanChopTarget (Tree, then PlayerMovement, then
    /// City), so an object carrying several of these is treated as the first one found.
    /// </summary>
    private void ChopOnce(GameObject chopTarget)
    {
        var tree = chopTarget.GetComponent<Tree>();
        if (tree != null)
        {
            ChopTree(tree);
            SFX.instance.PlaySound(m_chopSound);
            return;
        }

        var otherUnit = chopTarget.GetComponent<PlayerMovement>();
        if (otherUnit != null)
        {
            ChopUnit(otherUnit);
            SFX.instance.PlaySound(m_chopSound);
            return;
        }

        var otherCity = chopTarget.GetComponent<City>();
        if (otherCity != null)
        {
            ChopCity(otherCity);
            SFX.instance.PlaySound(m_chopSound);
            return;
        }

        throw new Exception("Chop target unkown");
    }

    private void ChopTree(Tree tree)
    {
        tree.Chop();
    }

    /// <summary>
    /// Health has no floor and can go negative. For example, Health 3 and Attack 5 leaves -2 and
    /// calls Die.
    /// </summary>
    private void ChopUnit(PlayerMovement otherUnit)
    {
        otherUnit.Health -= Attack;
        if (otherUnit.Health <= 0)
        {
            otherUnit.Die();
        }
    }

    private void ChopCity(City city)
    {
        city.Health -= Attack;
        if (city.Health <= 0)
        {
            city.Die();
        }
    }

    /// <summary>
    /// The unit walks only when it may move, has a target, and that target is outside chopRange.
    /// Otherwise the agent is stopped and the unit turns toward the target.
    /// </summary>
    private void Update_Move()
    {
        if (m_isDead) return;

        bool moving = false;

        if (m_canMove && m_currentAttackTarget != null && !ChopTargetInRange(m_currentAttackTarget, chopRange)) moving = true;

        if (moving)
        {
            if (m_navMeshAgent != null)
            {
                m_navMeshAgent.destination = m_currentAttackTarget.transform.position;
                m_navMeshAgent.isStopped = false;

                // LookRotation is skipped for a zero velocity, which has no direction to face.
                if (m_navMeshAgent.velocity != Vector3.zero)
                {
                    transform.rotation = Quaternion.LookRotation(m_navMeshAgent.velocity);
                }
            }
        }
        else
        {
            if (m_navMeshAgent != null)
            {
                m_navMeshAgent.isStopped = true;
            }

            if (m_currentAttackTarget != null)
            {
                var dir = m_currentAttackTarget.transform.position - transform.position;
                // Flattening y keeps the unit upright when the target is higher or lower than it.
                dir.y = 0;
                transform.rotation = Quaternion.LookRotation(dir);
            }
        }

        m_animator.SetBool("IsMoving", moving);
    }

    private void Update_Chop()
    {
        if (m_isDead) return;

        // Inside FixedUpdate, Time.deltaTime is the fixed timestep. The cooldown keeps ticking
        // even with no choppable target, so a new target can be hit at once after it expires.
        if (chopTimer > 0)
        {
            chopTimer -= Time.deltaTime;
        }

        if (!CanChopTarget(m_currentAttackTarget)) return;

        ChopOnce(m_currentAttackTarget);
        m_animator.SetTrigger("Chop");
        chopTimer = chopInterval;
    }

    private void Update_Collect()
    {
        if (!m_canCollect) return;

        // Every Item within m_collectRadius goes to CollectTo, whether or not this unit can take
        // it.
        var colliders = Physics.OverlapSphere(transform.position, m_collectRadius);

        foreach (var col in colliders)
        {
            var item = col.GetComponent<Item>();
            if (item != null)
            {
                item.CollectTo(this);
            }
        }
    }

    /// <summary>
    /// Items are classified by the first nonzero field in the order Woods, Meats, Weapon, the same
    /// order CollectItem uses. An item with both wood and meat is judged only by the wood stack. An
    /// item with none of the three is refused.
    /// </summary>
    public bool CanCollectItem(Item item)
    {
        if (m_isDead) return false;
        if (!CanCollect) return false;

        if (item.Woods != 0) return !m_woodStacker.IsFull;
        if (item.Meats != 0) return !m_meatStacker.IsFull;
        if (item.Weapon != null) return ShouldEquip(item.Weapon);

        return false;
    }

    /// <summary>
    /// Adds one stack piece for each unit of wood or meat. AddWood ignores pieces past
    /// maxStackSize, so putting 4 wood onto a stack of 8 of 10 adds only 2. EquipWeapon reparents
    /// the weapon before the item object is destroyed.
    /// </summary>
    public void CollectItem(Item item)
    {
        if (item.Woods != 0)
        {
            for (int i = 0; i < item.Woods; i++)
            {
                m_woodStacker.AddWood();
            }
        }
        else if (item.Meats != 0)
        {
            for (int i = 0; i < item.Meats; i++)
            {
                m_meatStacker.AddWood();
            }
        }
        else if (item.Weapon != null)
        {
            EquipWeapon(item.Weapon);
        }

        Destroy(item.gameObject);
    }

    public bool IsEnemy(PlayerMovement otherUnit)
    {
        if (otherUnit == null) return false;
        if (this == otherUnit) return false;
        return m_teamType != otherUnit.m_teamType;
    }

    private void FixedUpdate()
    {
        // The float cast avoids integer division, which would read 0 until health was full. The
        // bar is updated before the dead check, so it shows the final value while the unit is
        // dying.
        m_healthSlider.Value = (float)Health / MaxHealth;

        if (m_isDead) return;
        
        Update_Move();
        Update_Chop();
        Update_Collect();
    }

    /// <summary>
    /// Range is tested by collider overlap, not by distance to the target's pivot. Colliders
    /// attached to a Rigidbody count as the body's GameObject, so chopTarget must be that object
    /// for a match.
    /// </summary>
    public bool ChopTargetInRange(GameObject chopTarget, float range)
    {
        var colliders = Physics.OverlapSphere(transform.position, range);
        foreach (var col in colliders)
        {
            GameObject go = col.attachedRigidbody ? col.attachedRigidbody.gameObject : col.gameObject;

            if (go == chopTarget) return true;
        }

        return false;
    }

    /// <summary>
    /// Only a complete path counts. A partial path returns false, and a failed calculation is
    /// logged as an error.
    /// </summary>
    public bool Reachable(Vector3 pos)
    {
        NavMeshPath path = new NavMeshPath();

        if (NavMesh.CalculatePath(transform.position, pos, NavMesh.AllAreas, path))
        {
            if (path.status == NavMeshPathStatus.PathComplete)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            Debug.LogError("Path calculation failed");
            return false;
        }
    }

    /// <summary>
    /// Returns the first Tree in the order OverlapSphere reports them, which is not necessarily the
    /// nearest.
    /// </summary>
    private Tree FindTreeInRange()
    {
        var colliders = Physics.OverlapSphere(transform.position, chopRange);
        foreach (var col in colliders)
        {
            var tree = col.GetComponent<Tree>();
            if (tree != null)
            {
                return tree;
            }
        }

        return null;
    }

    private WoodConsumer FindConsumerInRange()
    {
        var colliders = Physics.OverlapSphere(transform.position, chopRange);
        foreach (var col in colliders)
        {
            var woodConsumer = col.GetComponent<WoodConsumer>();
            if (woodConsumer != null)
            {
                return woodConsumer;
            }
        }

        return null;
    }

    private void OnDrawGizmosSelected()
    {
    }
}
