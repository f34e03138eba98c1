/*
 * Base for touch-driven objects: tracks whether an interaction is active and forwards Unity's
 * Start and Update to virtual hooks, which subclasses extend by overriding and calling base.
 */
using UnityEngine;

public class Interactable : MonoBehaviour
{
    public bool Interacting = false;

    public virtual void ClearInteractableEvents()
    {
    }

    public virtual void OnStartInteract(Touch touch)
    {
        Interacting = true;
    }

    public virtual void OnEndInteract(Touch touch)
    {
        Interacting = false;
    }

    public virtual void OnInteract(Touch touch)
    {
    }

    protected virtual void VirutalUpdate()
    {
    }

    protected virtual void VirtualStart()
    {
    }

    private void Start()
    {
        VirtualStart();
    }

    private void Update()
    {
        VirutalUpdate();
    }
}
