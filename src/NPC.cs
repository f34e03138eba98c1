/*
 * An NPC is a PlayerMovement that the player can drag and that acts on its own depending on
 * whether it stands inside the city. Each Update it empties its carried wood and meat into
 * City.main when inside. When outside and not being dragged, it picks an attack target. It also
 * runs the drag cooldown and its slider, and regenerates its own health while in the city.
 * StartDrag and EndDrag switch the dragging flag, which pauses these behaviours and sets chopping,
 * collecting and the cooldown. FindClosestComp is a shared search over all instances of a
 * component type.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class NPC : PlayerMovement
{
    public State currentState;

    private Vector3 targetVelocity;

    public float StopRadius = 1f;
    
    /// <summary>
    /// Counts down to zero. EndDrag may set it to m_dragCD, and dragging is allowed again only when
    /// it is at or below zero.
    /// </summary>
    private float m_dragTimer = 0f;
    [SerializeField]
    private float m_dragCD = 4;

    [SerializeField]
    private int m_cityHealthUp = 1;
    [SerializeField]
    private float m_cityHealthUpTime = 1;
    private float m_cityHealthUpTimer = 0f;

    protected override Vector3 GetVelocity()
    {
        return targetVelocity;
    }

    /// <summary>
    /// Recorded when the drag starts so EndDrag can tell whether the NPC both left from and landed
    /// in the city.
    /// </summary>
    bool m_wasInCity;
    [SerializeField]
    private Dragable m_dragable;
    bool m_dragging;
    public bool Dragging => m_dragging;

    public enum State
    {
        Collecting,
        Storing,
    }

    [SerializeField]
    private SpriteSlider m_dragSlider;

    public void StartDrag()
    {
        m_dragging = true;
        m_wasInCity = City.main.IsInsideCity(transform.position);
        // The target is cleared on pickup because Update_FindTarget does not run while dragging.
        m_currentAttackTarget = null;
        m_animator.SetBool("Dragging", true);
        CanChop = false;
        CanCollect = false;
        // Zeroing y turns the NPC only around the vertical axis, so it faces the camera's
        // horizontal direction.
        var lookDir = -Camera.main.transform.forward;
        lookDir.y = 0;
        transform.rotation = Quaternion.LookRotation(lookDir);
    }

    public void EndDrag()
    {
        m_dragging = false;
        m_animator.SetBool("Dragging", false);
        CanCollect = true;
        var inCity = City.main.IsInsideCity(transform.position);
        // Chopping is re-enabled only when the NPC is dropped outside the city.
        CanChop = !inCity;
        // The cooldown starts unless the drag both started and ended inside the city: a move
        // within the city is free, while a drag out of it or into it costs m_dragCD seconds.
        if (!m_wasInCity || !inCity)
        {
            m_dragTimer = m_dragCD;
        }
    }

    /// <summary>
    /// This is a lazy iterator, so each enumeration runs OverlapSphere again. A collider under a
    /// rigidbody resolves to the rigidbody's object. Because of the else-if, an object that is both
    /// a living enemy unit and a tree is yielded only as the unit.
    /// </summary>
    IEnumerable<MonoBehaviour> FindTargetComps()
    {
        var cols = Physics.OverlapSphere(transform.position, chopRange);
        foreach (var col in cols)
        {
            var go = col.attachedRigidbody == null ? col.gameObject : col.attachedRigidbody.gameObject;
            var unit = go.GetComponent<PlayerMovement>();
            var tree = go.GetComponent<Tree>();

            if (unit != null && IsEnemy(unit) && !unit.IsDead)
            {
                yield return unit;
            }
            else if (tree != null)
            {
                yield return tree;
            }
        }
    }

    void Update_ClearBag()
    {
        if (IsDead) return;
        if (City.main.IsDead) return;
        if (!City.main.IsInsideCity(this.transform.position)) return;
        if (m_dragging) return;

        // Items convert one to one, so carrying 3 wood adds 3 to City.main.Woods.
        if (m_woodStacker.Count > 0)
        {
            City.main.Woods += m_woodStacker.Count;
            m_woodStacker.Clear();
        }
        if (m_meatStacker.Count > 0)
        {
            City.main.Meats += m_meatStacker.Count;
            m_meatStacker.Clear();
        }
    }

    void Update_CityHealthUp()
    {
        if (IsDead) return;
        if (!City.main.IsInsideCity(this.transform.position)) return;
        if (m_dragging) return;

        if (m_cityHealthUpTimer > 0)
        {
            m_cityHealthUpTimer -= Time.deltaTime;
            return;
        }

        // Heals m_cityHealthUp once every m_cityHealthUpTime seconds. The first heal comes on the
        // first frame inside, while the timer is still zero.
        Health += m_cityHealthUp;
        Health = Mathf.Min(Health, MaxHealth);

        m_cityHealthUpTimer = m_cityHealthUpTime;
    }

    private void Update_FindTarget()
    {
        // Inside the city, or once it or the city is dead, the NPC has no target.
        if (IsDead || City.main.IsDead || City.main.IsInsideCity(transform.position))
        {
            m_currentAttackTarget = null;
            return;
        }

        var targetComps = FindTargetComps();
        // A living enemy unit in range is preferred; a tree is chosen only when none is found.
        var targetUnit = targetComps.Where(x => x is PlayerMovement).FirstOrDefault();
        if (targetUnit != null)
        {
            m_currentAttackTarget = targetUnit.gameObject;
            return;
        }
        var targetTree = targetComps.Where(x => x is Tree).FirstOrDefault();
        if (targetTree != null)
        {
            m_currentAttackTarget = targetTree.gameObject;
            return;
        }
        m_currentAttackTarget = null;
    }

    void Update()
    {
        Update_ClearBag();
        if (!m_dragging)
        {
            Update_FindTarget();
        }

        if (m_dragTimer > 0)
        {
            m_dragTimer -= Time.deltaTime;
        }
        // Dragging stays blocked during the cooldown and after either the NPC or the city dies.
        m_dragable.CanDrag = m_dragTimer <= 0 && !IsDead && !City.main.IsDead;

        m_dragSlider.gameObject.SetActive(m_dragCD > 0);
        // The fill goes from 0 right after the cooldown starts up to 1 when dragging is ready:
        // with a cooldown of 4 and 1 second left, it shows 0.75.
        m_dragSlider.Value = 1 - m_dragTimer / m_dragCD;

        Update_CityHealthUp();
    }

    private void CollectWood()
    {
        if (m_woodStacker.IsFull)
        {
            ChangeState(State.Storing);
            return;
        }

        // The closest tree is searched by straight-line distance across the whole scene, not
        // within chopRange.
        var wood = FindClosestComp<Tree>(transform.position);

        if (wood == null)
        {
            // No wood found
            if (m_woodStacker.Count > 0)
            {
                ChangeState(State.Storing);
                return;
            }
            targetVelocity = Vector3.zero;
            return;
        }

        var deltaWoodNPC = wood.transform.position - transform.position;
        deltaWoodNPC.y = 0;

        if (deltaWoodNPC.magnitude < StopRadius)
        {
            // Near the wood
            targetVelocity = Vector3.zero;
            return;
        }

        // Go towards the wood
        targetVelocity = deltaWoodNPC;
    }

    private void StoreWood()
    {
        if (m_woodStacker.Count <= 0)
        {
            // If there is no wood, go back to collecting
            ChangeState(State.Collecting);
            return;
        }

        // If the bag still holds wood but no WoodConsumer exists, the state returns to Collecting.
        var consumer = FindClosestComp<WoodConsumer>(transform.position);

        if (consumer == null)
        {
            // If there is no consumer, go back to collecting
            ChangeState(State.Collecting);
            return;
        }

        var deltaConsumerNPC = consumer.transform.position - transform.position;
        deltaConsumerNPC.y = 0;

        if (deltaConsumerNPC.magnitude < StopRadius)
        {
            // Near the consumer
            targetVelocity = Vector3.zero;
            return;
        }

        // Go towards the consumer
        targetVelocity = deltaConsumerNPC;
    }

    private void ChangeState(State newState)
    {
        currentState = newState;
    }

    /// <summary>
    /// Finds the closest component of type T. 
    /// </summary>
    /// <typeparam name="T">The component to find.</typeparam>
    /// <param name="at">The position to search from.</param>
    /// <param name="filter">A filter to apply to the found components. If null, no filter is applied.</param>
    /// <returns>The closest component of type T, or null if none found.</returns>
    public static T FindClosestComp<T>(Vector3 at, System.Func<T, bool> filter = null) where T : MonoBehaviour
    {
        // Find all objects of type T, then find the closest one.
        T[] all = FindObjectsOfType<T>();
        // The search is linear over every instance; when two are equally far, the strict
        // comparison keeps the one found first. FindObjectsOfType skips inactive objects.
        T closest = default;
        float closestDist = Mathf.Infinity;

        foreach (T t in all)
        {
            if (filter == null || filter(t))
            {
                float dist = Vector3.Distance(at, t.transform.position);
                if (dist < closestDist)
                {
                    closestDist = dist;
                    closest = t;
                }
            }
        }

        return closest;
    }
}
