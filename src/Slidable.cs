/*
 * Converts a touch's per-frame movement along one axis into slide events: horizontal by default,
 * vertical when Vertical is set. Movement accumulates until it reaches a threshold, after which
 * each further delta is passed on. A touch that ends before the threshold fires premature events
 * instead.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class OnSlideEvent : UnityEvent<float>
{
}

public class Slidable : Interactable
{
    /// <summary>
    /// These thresholds are compared against the touch's deltaPosition.
    /// </summary>
    private const float START_SLIDE_THRESHOLD = .1f;
    private const float MIN_SLIDE_DELTA = .02f;

    private bool m_sliding = false;
    private float m_startSlideThreshold = 0;
    public bool Vertical = false;

    public UnityEvent m_onPrematureStart;
    public UnityEvent m_onPrematureEnd;
    public UnityEvent m_onSlideStart;
    public UnityEvent m_onSlideStop;
    public OnSlideEvent m_onSlide;

    public override void OnStartInteract(Touch touch)
    {
        base.OnStartInteract(touch);
        // Reset on each press so movement from an earlier touch does not count toward the next
        // one.
        m_startSlideThreshold = 0;
        OnPrematureStart();
        m_onPrematureStart.Invoke();
    }

    public override void OnEndInteract(Touch touch)
    {
        base.OnEndInteract(touch);

        if (m_sliding)
        {
            m_onSlideStop.Invoke();
            OnSlideEnd();
            m_sliding = false;
        }
        else
        {
            OnPrematureEnd(touch);
            m_onPrematureEnd.Invoke();
        }
    }

    public override void OnInteract(Touch touch)
    {
        base.OnInteract(touch);

        if (Vertical)
        {
            Slide(touch.deltaPosition.y);
        }
        else
        {
            Slide(touch.deltaPosition.x);
        }
    }

    public virtual void Slide(float delta)
    {
        if (!m_sliding)
        {
            // Absolute values are summed, so back-and-forth jitter also counts: deltas of 0.06 and
            // -0.05 sum to 0.11 and start sliding. The delta of the crossing frame only starts the
            // slide and is not reported as a slide.
            m_startSlideThreshold += Mathf.Abs(delta);
            if (m_startSlideThreshold >= START_SLIDE_THRESHOLD)
            {
                m_sliding = true;
                OnSlideStart();
                m_onSlideStart.Invoke();
            }
        }
        else
        {
            OnSlide(delta);
            m_onSlide.Invoke(delta);
        }
    }

    protected virtual void OnPrematureStart()
    {
    }

    protected virtual void OnPrematureEnd(Touch touch)
    {
    }

    protected virtual void OnSlideStart()
    {
    }

    protected virtual void OnSlideEnd()
    {
    }

    protected virtual void OnSlide(float delta)
    {
    }
}
