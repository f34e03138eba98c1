/*
 * Adds a threshold check to the accumulating slider. On each VirutalUpdate while Interacting, it
 * invokes m_onExceedThresh with the crossing's sign for as long as the accumulation stays past
 * m_threshold, not just once. With m_decrease set, the accumulation keeps 20% of its value each of
 * those updates and is cleared when interaction ends.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class OnExceedThreshEvent : UnityEvent<bool>
{}

public class AccumeThreshSlider : AccumeSlider
{
    //Serialize Member 

    [SerializeField]
    float m_threshold;

    [SerializeField]
    bool m_bothWay;//threshold is abs

    [SerializeField]
    bool m_decrease;//slide back to zero

    public OnExceedThreshEvent m_onExceedThresh;

    public void OnExceedThresh(bool positive)//positive or negtive
    { }


    public override void OnEndInteract(Touch touch)
    {
        base.OnEndInteract(touch);
        if(m_decrease)
        {
            this.m_accumulation = 0.0f;
        }
    }

    protected override void VirutalUpdate()
    {
        base.VirutalUpdate();
        if (this.Interacting)
        {            
            // The threshold is compared with the magnitude here, so threshold 5 fires true for an
            // accumulation of 6 and false for -6.
            if (m_bothWay)
            {
                if (Mathf.Abs(m_accumulation) > m_threshold)
                {
                    bool positive = m_accumulation > 0.0f;
                    this.OnExceedThresh(positive);
                    m_onExceedThresh.Invoke(positive);
                }
            }
            else
            {
                // Otherwise the sign of m_threshold picks the direction: a positive threshold
                // fires only above it, and a zero or negative one only below it.
                if(m_threshold > 0.0f)
                {
                    if (m_accumulation > m_threshold)
                    {
                        this.OnExceedThresh(true);
                        m_onExceedThresh.Invoke(true);
                    }
                }
                else
                {
                    if (m_accumulation < m_threshold)
                    {
                        this.OnExceedThresh(false);
                        m_onExceedThresh.Invoke(false);
                    }
                }
            }
            if (m_decrease)
            {
                this.m_accumulation = Mathf.Lerp(this.m_accumulation, 0.0f, 0.8f);
            }
        }
    }
}
