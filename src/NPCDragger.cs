/*
 * Lets the player pick up an NPC with the mouse or a touch and move it over the ground, with one
 * NPC held at a time. On press, a ray through the pointer is cast against NPCLayer and the first
 * hit NPC that is draggable and alive is taken. The pick fires its Dragable start event. While
 * held, the NPC is placed each frame where a second ray meets GroundLayer. Release fires the end
 * event and clears CurrentDragging.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class NPCDragger : MonoBehaviour
{
    public LayerMask NPCLayer;
    public LayerMask GroundLayer;
    /// <summary>
    /// Null means nothing is held; both input paths branch on it.
    /// </summary>
    public NPC CurrentDragging;

    void Update_PC()
    {
        if (CurrentDragging == null)
        {
            if (Input.GetMouseButtonDown(0))
            {
                var cols = RayCastForNPCs(Input.mousePosition);
                var npc = FindBestNPC(cols);
                if (npc != null)
                {
                    StartDrag(npc);
                }
            }
        }
        else
        {
            if (Input.GetMouseButtonUp(0))
            {
                EndDrag();
            }
            else
            {
                // If the ray misses the ground, the NPC stays at its last placed position.
                if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out var hitInfo, 1000f, GroundLayer))
                {
                    CurrentDragging.transform.position = hitInfo.point;
                }
            }
        }
    }

    void Update_Mobile()
    {
        if (CurrentDragging == null)
        {
            if (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began)
            {
                var touch = Input.GetTouch(0);
                var cols = RayCastForNPCs(touch.position);
                var npc = FindBestNPC(cols);
                if (npc != null)
                {
                    StartDrag(npc);
                }
            }
        }
        else
        {
            if (Input.touchCount > 0)
            {
                var touch = Input.GetTouch(0);
                if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    EndDrag();
                }
                else if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)
                {
                    if (Physics.Raycast(Camera.main.ScreenPointToRay(touch.position), out var hitInfo, 1000f, GroundLayer))
                    {
                        CurrentDragging.transform.position = hitInfo.point;
                    }
                }
            }
            else
            {
                // If all touches vanish without an Ended or Canceled phase, the NPC is dropped
                // anyway so it does not stay held.
                EndDrag();
            }
        }
    }

    void StartDrag(NPC npc)
    {
        if (npc == null) return;

        CurrentDragging = npc;
        // The NPC is assumed to carry a Dragable component.
        npc.GetComponent<Dragable>().m_onDragStart.Invoke();
    }

    void EndDrag()
    {
        if (CurrentDragging == null) return;

        CurrentDragging.GetComponent<Dragable>().m_onDragEnd.Invoke();

        CurrentDragging = null;
    }

    IEnumerable<Collider> RayCastForNPCs(Vector3 screenPoint)
    {
        var ray = Camera.main.ScreenPointToRay(screenPoint);
        // RaycastAll does not order its hits by distance, so FindBestNPC picks the first valid one
        // in array order, which may not be the nearest.
        var hits = Physics.RaycastAll(ray, 100000f, NPCLayer);
        if (hits == null || hits.Length == 0)
        {
            // Returns null on no hits rather than an empty sequence; FindBestNPC checks for this.
            return null;
        }
        return hits.Select(x => x.collider);
    }

    NPC FindBestNPC(IEnumerable<Collider> colliders)
    {
        if (colliders == null)
        {
            return null;
        }
        // Colliders on child objects are mapped to their rigidbody's object so the NPC component
        // there is found.
        var objs = colliders.Select(x => x.attachedRigidbody != null ? x.attachedRigidbody.gameObject : x.gameObject);
        foreach (var obj in objs)
        {
            var npc = obj.GetComponent<NPC>();
            // NPCs still on drag cooldown or already dead are skipped, so a press may pick one
            // behind them.
            if (npc != null && npc.GetComponent<Dragable>().CanDrag && !npc.IsDead)
            {
                return npc;
            }
        }
        return null;
    }

    void Update()
    {
        // Touch input is read on a touch screen, the mouse elsewhere.
        if (Input.touchSupported)
        {
            Update_Mobile();
        }
        else
        {
            Update_PC();
        }
    }
}
