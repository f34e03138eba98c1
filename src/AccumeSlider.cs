/*
 * Adds each slide delta, scaled by m_sensitivity, into m_accumulation, which is reset to zero when
 * VirtualStart runs.
 */
using UnityEngine;

public class AccumeSlider : Slidable
{
    [SerializeField]
    protected float m_sensitivity;

    [SerializeField]
    protected float m_accumulation;

    public override void Slide(float delta)
    {
        base.Slide(delta);
        m_accumulation += delta * m_sensitivity;
    }

    protected override void VirtualStart()
    {
        base.VirtualStart();
        m_accumulation = 0.0f;
    }
}
