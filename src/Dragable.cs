/*
 * Moves an object with a touch once the touch has travelled far enough from where it began. It
 * keeps the starting offset between the touch point and the object, so the object does not jump to
 * the finger. A press that ends before the threshold counts as premature and fires premature
 * events instead of drag events. With ReturnAfterRelease set, the object eases back each frame
 * after release toward its parent's position plus the stored local start position.
 */
using UnityEngine;
using UnityEngine.Events;

public class Dragable : Interactable
{
    /// <summary>
    /// Screen-space distance in pixels that the touch must move from its start before dragging
    /// begins.
    /// </summary>
    private const float START_DRAG_DISTANCE = 10;

    public bool CanDrag = true;
    public bool ReturnAfterRelease = false;
    public float ReturnSpeed = 0;

    private Touch m_startTouch;
    private Vector3 m_startLocalPosition;
    private Vector3 m_currentVelocity;
    private bool m_dragging = false;
    private Vector3 m_toMouseOffsetWorld;
    private Camera m_mainCamera = null;

    public UnityEvent m_onPrematureStart;
    public UnityEvent m_onPrematureEnd;
    public UnityEvent m_onDragStart;
    public UnityEvent m_onDragEnd;
    public UnityEvent m_onDrag;

    public override void OnStartInteract(Touch touch)
    {
        base.OnStartInteract(touch);

        // The camera is fetched from the XUIInteracter singleton on every start, so OnInteract
        // depends on OnStartInteract having run first.
        m_mainCamera = XUIInteracter.main.MainCamera;
        m_toMouseOffsetWorld = (m_mainCamera.ScreenToWorldPoint(touch.position) - transform.position);

        m_startTouch = touch;
        // When returning after release, the position captured in VirtualStart is kept, so the
        // object always goes back to its original spot rather than to where the last drag began.
        if (!ReturnAfterRelease)
        {
            m_startLocalPosition = transform.localPosition;
        }

        m_onPrematureStart.Invoke();
        OnPrematureStart();
    }

    public override void OnEndInteract(Touch touch)
    {
        base.OnEndInteract(touch);

        if (m_dragging)
        {
            m_onDragEnd.Invoke();
            OnDragEnd();
            m_dragging = false;
        }
        else
        {
            m_onPrematureEnd.Invoke();
            OnPrematureEnd();
        }
    }

    public override void OnInteract(Touch touch)
    {
        base.OnInteract(touch);

        if (!CanDrag)
        {
            return;
        }

        if (m_dragging)
        {
            m_onDrag.Invoke();
            OnDrag();

            var currentDepth = transform.position.z;
            // Subtracting the stored offset keeps the grab point under the finger, and the
            // original z is restored so dragging never changes depth.
            var pos = m_mainCamera.ScreenToWorldPoint(touch.position) - m_toMouseOffsetWorld;
            pos.z = currentDepth;
            transform.position = pos;
        }
        else
        {
            if (Vector2.Distance(touch.position, m_startTouch.position) > START_DRAG_DISTANCE)
            {
                m_dragging = true;
                m_onDragStart.Invoke();
                OnDragStart();
            }
        }
    }

    protected override void VirtualStart()
    {
        m_startLocalPosition = transform.localPosition;
    }

    protected override void VirutalUpdate()
    {
        base.VirutalUpdate();

        if (!Interacting && ReturnAfterRelease)
        {
            Vector3 parentPos = transform.parent ? transform.parent.transform.position : Vector3.zero;
            // SmoothDamp with a 0.2 s smoothing time and ReturnSpeed as the maximum speed; with
            // ReturnSpeed at its default of 0 the object does not move.
            transform.position = Vector3.SmoothDamp(transform.position, parentPos + m_startLocalPosition, ref m_currentVelocity, .2f, ReturnSpeed);
        }
    }

    protected virtual void OnPrematureStart()
    {
    }

    protected virtual void OnPrematureEnd()
    {
    }

    protected virtual void OnDragStart()
    {
    }

    protected virtual void OnDragEnd()
    {
    }

    protected virtual void OnDrag()
    {
    }
}
