/*
 * Turns the base interaction lifecycle into press events: press-down when it starts, press-up when
 * it ends, and press once per frame while held. Each event fires the inspector UnityEvent first,
 * then the overridable method.
 */
using UnityEngine;
using UnityEngine.Events;

public class Clickable : Interactable
{
    public UnityEvent m_onPressDown;
    public UnityEvent m_onPressUp;
    public UnityEvent m_onPress;

    public override void ClearInteractableEvents()
    {
        base.ClearInteractableEvents();

        m_onPress.RemoveAllListeners();
        m_onPressDown.RemoveAllListeners();
        m_onPressUp.RemoveAllListeners();
    }

    public override void OnStartInteract(Touch touch)
    {
        base.OnStartInteract(touch);

        m_onPressDown.Invoke();
        OnPressDown();
    }

    public override void OnEndInteract(Touch touch)
    {
        base.OnEndInteract(touch);

        m_onPressUp.Invoke();
        OnPressUp();
    }

    public virtual void OnPressDown()
    {
    }

    public virtual void OnPressUp()
    {
    }

    public virtual void OnPress()
    {
    }

    protected override void VirutalUpdate()
    {
        base.VirutalUpdate();

        // Interacting is set by the base OnStartInteract and cleared by OnEndInteract, so this
        // runs every frame between them.
        if(Interacting)
        {
            m_onPress.Invoke();
            OnPress();
        }
    }

}
