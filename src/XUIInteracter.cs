/*
 * Polls touch input each frame and routes the first touch to one Interactable at a time. When
 * nothing is held, a touch that begins over an Interactable becomes current and gets
 * OnStartInteract; the Interactable is found by a 2D point overlap, a 3D raycast or both. Later
 * frames send OnInteract until the touch ends, which sends OnEndInteract and frees the object.
 * Start sets the static main reference that Dragable reads for its camera, and turning CanInteract
 * off forcibly releases the held object.
 */
using UnityEngine;

public class XUIInteracter : MonoBehaviour
{
    public enum InteractionMods
    {
        _2D,
        _3D,
        Mixed
    }

    public static XUIInteracter main;
    public const int INPUT_POINTS_NUM = 10;
    public const float MIN_MOUSE_MOVE_DIST = 20;

    [SerializeField]
    private bool m_canInteract;

    [SerializeField]
    private Interactable m_currentInteractable;

    [SerializeField]
    private LayerMask m_interactionLayer;

    [SerializeField]
    private InteractionMods m_interactionMode;

    [SerializeField]
    private Camera m_mainCamera;

    private RaycastHit _outHitCache;

    private int m_touchesCount;
    /// <summary>
    /// Holds up to INPUT_POINTS_NUM touches copied from Input each frame; only the first entry
    /// drives interactions.
    /// </summary>
    private Touch[] m_inputTouches;
    private float m_horizontalMove;
    private float m_verticalMove;
    public Camera MainCamera => m_mainCamera;

    public bool CanInteract
    {
        get => m_canInteract;
        set
        {
            m_canInteract = value;
            if (!m_canInteract)
            {
                ReleaseControll();
            }
        }
    }

    /// <summary>
    /// Ignored while another object is held; otherwise starts the given object with the first
    /// stored touch, which may come from an earlier frame if no finger is down now.
    /// </summary>
    public void SetCurrentInteractable(Interactable interactable)
    {
        if (m_currentInteractable)
        {
            return;
        }

        m_currentInteractable = interactable;
        m_currentInteractable.OnStartInteract(m_inputTouches[0]);
    }

    public void SetAtMouse(GameObject go, float depth = 0)
    {
        var loc = m_mainCamera.ScreenToWorldPoint(m_inputTouches[0].position);

        loc.z = depth;
        go.transform.position = loc;
    }

    public void SetAtCameraCenter(GameObject go, float depth = 0)
    {
        var loc = m_mainCamera.transform.position;
        loc.z = depth;
        go.transform.position = loc;
    }

    public void ReleaseControll()
    {
        if (m_currentInteractable)
        {
            m_currentInteractable.OnEndInteract(m_inputTouches[0]);
            m_currentInteractable = null;
        }
    }

    private void Update_Interactions()
    {
        if (!m_canInteract)
        {
            return;
        }

        if (m_touchesCount == 0)
        {
            return;
        }

        if (m_currentInteractable != null)
        {
            if (m_inputTouches[0].phase == TouchPhase.Ended)
            {
                m_currentInteractable.OnEndInteract(m_inputTouches[0]);
                m_currentInteractable = null;
            }
            else
            {
                m_currentInteractable.OnInteract(m_inputTouches[0]);
            }
        }
        else
        {
            Interactable interactable = GetInteractable(m_inputTouches[0], m_interactionMode);
            // A new interaction needs both a hit and a Began phase, so sliding a finger onto an
            // object mid-touch does not grab it.
            if (interactable != null && m_inputTouches[0].phase == TouchPhase.Began)
            {
                m_currentInteractable = interactable;
                m_currentInteractable.OnStartInteract(m_inputTouches[0]);
            }
        }
    }

    private Interactable GetInteractable(Touch touch, InteractionMods interactionMod)
    {
        Ray cameraRay = m_mainCamera.ScreenPointToRay(touch.position);

        switch (interactionMod)
        {
            case InteractionMods._2D:
            {
                // In 2D mode the ray origin is tested as a point, and among overlapping colliders
                // the one with the smallest z wins, e.g. z values 2, -1, 0 pick the second. If
                // that collider has no Interactable, null is returned even when other colliders
                // overlap.
                var interactables = Physics2D.OverlapPointAll(cameraRay.origin);
                if (interactables != null && interactables.Length != 0)
                {
                    var smallestZ = interactables[0].transform.position.z;
                    var smallestZIndex = 0;
                    for (int i = 1; i < interactables.Length; i++)
                    {
                        var hitCollider = interactables[i];
                        if (hitCollider.transform.position.z < smallestZ)
                        {
                            smallestZ = hitCollider.transform.position.z;
                            smallestZIndex = i;
                        }
                    }

                    return interactables[smallestZIndex].GetComponent<Interactable>();
                }

                break;
            }
            case InteractionMods._3D:
                // The 3D ray is limited to 100 units and to m_interactionLayer.
                if (Physics.Raycast(cameraRay, out _outHitCache, 100 /*MAX DISTANT CAST*/, m_interactionLayer))
                {
                    return _outHitCache.collider.GetComponent<Interactable>();
                }

                break;
            case InteractionMods.Mixed:
            {
                // Mixed mode prefers a 3D hit and falls back to 2D only when the raycast yields no
                // Interactable.
                var interactable = GetInteractable(touch, InteractionMods._3D);
                if (interactable != null)
                {
                    return interactable;
                }

                interactable = GetInteractable(touch, InteractionMods._2D);
                return interactable;
            }
        }

        return null;
    }

    private void Update_Input()
    {
        var inputTouches = Input.touches;
        // Touches beyond INPUT_POINTS_NUM are ignored.
        m_touchesCount = inputTouches.Length < INPUT_POINTS_NUM ? inputTouches.Length : INPUT_POINTS_NUM;
        for (var i = 0; i < m_touchesCount; i++)
        {
            m_inputTouches[i] = inputTouches[i];
        }
    }

    private void Start()
    {
        m_inputTouches = new Touch[INPUT_POINTS_NUM];
        m_touchesCount = 0;
        m_canInteract = true;
        main = this;
    }

    private void Update()
    {
        // Input is refreshed before interactions, so each frame routes the current touch state.
        Update_Input();
        Update_Interactions();
    }
}
