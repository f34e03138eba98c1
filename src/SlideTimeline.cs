/*
 * Drives a PlayableDirector's time from slide input. The director is paused at start, plays while
 * a touch interacts and pauses when it ends. Each slide moves m_slidePercent by delta times
 * m_slideSpeed, and time is set to that fraction of the clip's duration.
 */
using UnityEngine;
using UnityEngine.Playables;

public class SlideTimeline : Slidable
{
    [SerializeField]
    private PlayableDirector m_director;

    [SerializeField]
    private PlayableAsset m_animation;

    [SerializeField]
    private bool m_loop;

    [SerializeField]
    private float m_slideSpeed;

    [SerializeField]
    [Range(0.0f, 1.0f)] //let user to see the valid range
    private float m_slidePercent;
    void Start()
    {
        // Turning off playOnAwake and pausing keeps the clip from advancing on its own until a
        // touch begins.
        this.m_director.playOnAwake = false;
        this.m_director.Pause();
        this.m_director.playableAsset = m_animation;
    }

    public override void OnStartInteract(Touch touch)
    {
        base.OnStartInteract(touch);
        this.m_director.Play();
    }

    public override void OnEndInteract(Touch touch)
    {
        base.OnEndInteract(touch);
        this.m_director.Pause();
    }

    public override void Slide(float delta)
    {
        base.Slide(delta);
        // Without loop the percent is clamped, so the time stays inside the clip.
        this.m_slidePercent += delta * this.m_slideSpeed;
        //check if percent value
        if (m_loop)
        {
            // With loop, the percent wraps by one whole unit per slide, so 1.2 becomes 0.2 and
            // -0.1 becomes 0.9.
            if(m_slidePercent > 1.0f)
            {
                m_slidePercent -= 1.0f;
            }
            else if(m_slidePercent < 0.0f)
            {
                m_slidePercent += 1.0f;
            }
        }        
        else
        {
            m_slidePercent = Mathf.Clamp01(m_slidePercent);
        }
        this.m_director.time = (float)m_animation.duration * m_slidePercent;
    }
}
