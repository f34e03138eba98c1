/*
 * A pickup that stays still until a unit claims it through CollectTo. It then flies toward that
 * unit each frame and hands itself over with CollectItem once within m_collectRadius.
 */
using UnityEngine;

public class Item : MonoBehaviour
{
    public int Woods;
    public int Meats;

    public Weapon Weapon;

    public bool Holding;

    [SerializeField]
    private AudioClip m_collectSound;

    Vector3 m_refVelocity;
    PlayerMovement m_collectUnit;

    [SerializeField]
    private float m_collectRadius = 0.1f;

    [SerializeField]
    private float m_flySpeed = 6f;

    [SerializeField]
    private float m_flySmoothTime = 0.1f;

    void Update()
    {
        if (m_collectUnit == null)
        {
            return;
        }
        // The check repeats every frame; if the unit can no longer take the item, the claim is
        // dropped and the item stops where it is.
        if (!m_collectUnit.CanCollectItem(this))
        {
            m_collectUnit = null;
            return;
        }
        if (Vector3.Distance(transform.position, m_collectUnit.transform.position) < m_collectRadius)
        {
            m_collectUnit.CollectItem(this);
            SFX.instance.PlaySound(m_collectSound);
        }
        else
        {
            // SmoothDamp caps the speed at m_flySpeed, and m_refVelocity carries the current
            // velocity from one frame to the next.
            transform.position = Vector3.SmoothDamp(transform.position, m_collectUnit.transform.position, ref m_refVelocity, m_flySmoothTime, m_flySpeed);
        }
    }

    public void CollectTo(PlayerMovement unit)
    {
        if (Holding) return;
        // The first claim wins, so other units cannot take over an item already in flight.
        if (m_collectUnit != null) return;
        if (!unit.CanCollectItem(this)) return;
        m_collectUnit = unit;
    }
}
