/*
 * Each frame, picks an attack target: the nearest living enemy within m_searchRadius that is
 * outside the city and, if an NPC, not being dragged; with none, the city itself. On death, the
 * held weapon item is released at this position. Wood and then meat prefabs are then spawned one
 * at a time, m_dropInterval seconds apart.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Bear : PlayerMovement
{
    [SerializeField] private float m_searchRadius;
    [SerializeField] private int m_dropWoods;
    [SerializeField] private int m_dropMeats;
    [SerializeField] private Item m_dropWeaponItem;
    [SerializeField] private float m_dropInterval;
    [SerializeField] private GameObject m_woodItemPrefab;
    [SerializeField] private GameObject m_meatItemPrefab;

    private IEnumerable<PlayerMovement> FindReachableEnemies()
    {
        var colliders = Physics.OverlapSphere(transform.position, m_searchRadius);
        foreach (var collider in colliders)
        {
            // A collider on a rigidbody is resolved to the rigidbody's object, so a hit on any
            // part of a compound body finds its PlayerMovement; a player with several colliders
            // can be yielded more than once without changing the nearest pick.
            var player = 
                (collider.attachedRigidbody == null ? collider.gameObject : collider.attachedRigidbody.gameObject).
                    GetComponent<PlayerMovement>();
            if (player != null && IsEnemy(player) && City.main.IsInsideCity(player.transform.position) == false)
            {
                yield return player;
            }
        }
    }

    private PlayerMovement FindClosestReachableEnemy()
    {
        PlayerMovement result = null;
        // Starting at float.MaxValue lets the first candidate win; with no candidates the result
        // stays null.
        var minDistance = float.MaxValue;

        foreach (var player in FindReachableEnemies().Where(x => x.IsDead == false).Where(x=> x is not NPC || (x as NPC).Dragging == false))
        {
            var distance = Vector3.Distance(player.transform.position, transform.position);
            if (distance < minDistance)
            {
                result = player;
                minDistance = distance;
            }
        }
        return result;
    }

    protected override void Die()
    {
        base.Die();
        StartCoroutine(DieRoutine());
    }

    /// <summary>
    /// Each drop is followed by a wait, so with 3 woods, 2 meats and an interval of 0.5, the last
    /// meat appears 2 seconds after death.
    /// </summary>
    private System.Collections.IEnumerator DieRoutine()
    {
        if (m_dropWeaponItem != null)
        {
            m_dropWeaponItem.transform.parent = null;
            m_dropWeaponItem.transform.position = transform.position;
            m_dropWeaponItem.Holding = false;
        }

        for (int i = 0; i < m_dropWoods; i++)
        {
            Instantiate(m_woodItemPrefab, transform.position, Quaternion.identity);
            yield return new WaitForSeconds(m_dropInterval);
        }

        for (int i = 0; i < m_dropMeats; i++)
        {
            Instantiate(m_meatItemPrefab, transform.position, Quaternion.identity);
            yield return new WaitForSeconds(m_dropInterval);
        }
    }

    private void Update()
    {
        var target = FindClosestReachableEnemy();
        if (target != null)
        {
            m_currentAttackTarget = target.gameObject;
        }
        else
        {
            m_currentAttackTarget = City.main.gameObject;
        }
    }
}
