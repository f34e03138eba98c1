/*
 * A clickable whose state flips on each press release and is broadcast through m_onToggle with the
 * new value; the base press-up UnityEvent still fires before the flip.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class OnToggleChangeEvent : UnityEvent<bool>
{
}

public class Toggleable : Clickable
{
    [SerializeField]
    private bool m_toggleOn = false;

    public OnToggleChangeEvent m_onToggle;

    public override void ClearInteractableEvents()
    {
        base.ClearInteractableEvents();

        m_onToggle.RemoveAllListeners();
    }

    public override void OnPressUp()
    {
        m_toggleOn = !m_toggleOn;
        m_onToggle.Invoke(m_toggleOn);
    }
}
