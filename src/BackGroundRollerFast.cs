/*
 * Keeps a row of background pieces, picked at random from m_backGroundPool, laid end to end along
 * this object's local x axis so that they cover a window of m_renderLength centred on the roller
 * target. Each Update turns the target's world position into a local x offset, destroys pieces
 * that no longer overlap the window, seeds one piece if none remain, then grows the row leftward
 * and rightward until the window is covered. Active pieces sit in a linked list ordered by offset,
 * where Offset is a piece's left edge and its pool entry's Length is its width.
 */
using System.Collections.Generic;
using UnityEngine;

public class BackGroundRollerFast : MonoBehaviour
{
    /// <summary>
    /// A pool entry: the object to clone and its width along local x; AutoLength takes the width
    /// from the object's x scale.
    /// </summary>
    [System.Serializable]
    public struct BackGroundObject
    {
        public GameObject GameObject;
        public float Length;

        public void AutoLength()
        {
            this.Length = this.GameObject.transform.localScale.x;
        }
    }

    /// <summary>
    /// A spawned piece: ObjectID indexes m_backGroundPool, Offset is the piece's left edge in local
    /// x, and GameObject is the clone destroyed when the piece leaves the window.
    /// </summary>
    private struct ActiveBackGround
    {
        public int ObjectID;
        public float Offset;
        public GameObject GameObject;
    }

    //Debug

    private Vector3[] m_debugRenderArea;

    //Public Member

    public Transform RollerTarget { get { return this.m_rollerTarget; } }
   
    //Serialize Member

    [SerializeField]
    private Transform m_rollerTarget;

    [SerializeField]
    private BackGroundObject[] m_backGroundPool;

    /// <summary>
    /// Width of the covered window in local x; half of it extends to each side of the target.
    /// </summary>
    [SerializeField]
    private float m_renderLength;

    //Private Member

    private LinkedList<ActiveBackGround> m_activeObjects;

    //------------------------------------
    // --- Private Method For Render ---
    // ------------------------------------
    private void OnDrawGizmosSelected()
    {
        if (this.m_rollerTarget == null)
        {
            return;
        }
        Gizmos.color = Color.blue;
        this.CalculateCameraArea();
        MoreGizmos.DrawMultiLine(this.m_debugRenderArea);
    }

    private void CalculateCameraArea()
    {
        // The corner array is reused between gizmo draws and rebuilt only when missing or the
        // wrong size.
        if (this.m_debugRenderArea == null || this.m_debugRenderArea.Length != 4)
        {
            this.m_debugRenderArea = new Vector3[4];
        }
        float renderHalfX = this.m_renderLength * 0.5f;
        // The fixed half-height of 2.5 gives a drawn box 5 units tall; spawning only looks at x.
        float renderHalfY = 2.5f;
        Vector3 dirY = this.transform.up;
        Vector3 dirX = this.transform.right;
        Vector3 centerPosition = this.m_rollerTarget.position;

        // Corners run top-left, top-right, bottom-right, bottom-left, so DrawMultiLine receives
        // them in order around the rectangle.
        m_debugRenderArea[0] = centerPosition + dirY * renderHalfY - dirX * renderHalfX;
        m_debugRenderArea[1] = centerPosition + dirY * renderHalfY + dirX * renderHalfX;
        m_debugRenderArea[2] = centerPosition - dirY * renderHalfY + dirX * renderHalfX;
        m_debugRenderArea[3] = centerPosition - dirY * renderHalfY - dirX * renderHalfX;
    }

    // ------------------------------------
    // --- Private Method ---
    // ------------------------------------

    private void AutoFillLength()
    {
        int count = this.m_backGroundPool.Length;
        for (int i = 0; i < count; i++)
        {
            // Only entries left at zero width take their width from the x scale, so widths set in
            // the inspector are kept.
            if (Mathf.Approximately(this.m_backGroundPool[i].Length, 0.0f))
            {
                this.m_backGroundPool[i].AutoLength();
            }
        }
    }

    /// <summary>
    /// generate one random id
    /// </summary>
    /// <returns></returns>
    private int GenerateOneRandomID()
    {
        // Integer Random.Range excludes its upper bound, so the result is an index inside the
        // pool.
        return Random.Range(0, this.m_backGroundPool.Length);
    }

    private bool ShouldOffsetRender(float renderOffset, float checkOffset)
    {
        return checkOffset >= renderOffset - this.m_renderLength * 0.5f &&
            checkOffset <= renderOffset + this.m_renderLength * 0.5f;
    }

    /// <summary>
    /// Tests whether the piece span from Offset to Offset plus Length overlaps the window. It does
    /// so by comparing the total span of the two with the sum of their lengths. Example: a window
    /// of 10 at 0 runs from -5 to 5. A piece at 4 of width 3 ends at 7, so the total span is 12,
    /// which is below 13, and the piece stays. A piece at 5 gives 13 and is freed, so touching
    /// edges do not count as overlap.
    /// </summary>
    private bool ShouldActiveObjRender(float renderOffset, ref ActiveBackGround activeObj)
    {
        float realLength = this.m_backGroundPool[activeObj.ObjectID].Length;
        float unionLength = realLength + this.m_renderLength;
        float maxOffset = renderOffset + this.m_renderLength * 0.5f;
        if (activeObj.Offset + realLength > maxOffset)
        {
            maxOffset = activeObj.Offset + realLength;
        }
        float minOffset = renderOffset - this.m_renderLength * 0.5f;
        if (activeObj.Offset < minOffset)
        {
            minOffset = activeObj.Offset;
        }
        return maxOffset - minOffset < unionLength;
    }

    private void InstantiateOneObj(int id, float offset, bool append)
    {
        // The clone is parented to this transform and placed by its centre, which is the left edge
        // plus half the width, at local y and z zero.
        GameObject obj = Object.Instantiate<GameObject>(this.m_backGroundPool[id].GameObject, this.transform);
        Vector3 localPosition = Vector3.zero;
        localPosition.x = offset + this.m_backGroundPool[id].Length * 0.5f;
        obj.transform.localPosition = localPosition;
        ActiveBackGround newBackGround;
        newBackGround.GameObject = obj;
        newBackGround.Offset = offset;
        newBackGround.ObjectID = id;
        // Adding at the matching end keeps the list ordered by offset as long as pieces are only
        // added outward.
        if (append)
        {
            this.m_activeObjects.AddLast(newBackGround);
        }
        else
        {
            this.m_activeObjects.AddFirst(newBackGround);
        }
        print(string.Format("Active object with id:{0}, created at offset:{1}",id,offset));
    }

    private void FreeObj(LinkedListNode<ActiveBackGround> nodeToFree)
    {
        ActiveBackGround objToDestroy = nodeToFree.Value;
        this.m_activeObjects.Remove(nodeToFree);
        Object.Destroy(objToDestroy.GameObject);
        print(string.Format("Active obj with id:{0} at offset:{1} deleted", objToDestroy.ObjectID, objToDestroy.Offset));   
    }

    /// <summary>
    /// create object at render offset if there is no active object
    /// </summary>
    /// <param name="renderOffset"></param>
    private void CreateBaseObj(float renderOffset)
    {
        // The seed's left edge lands up to its own width left of the window start, so the piece
        // always covers the window start and the rightward pass continues from its right edge.
        float startRenderOffset = renderOffset - this.m_renderLength * 0.5f;
        int generatedID = this.GenerateOneRandomID();
        float randomLength = this.m_backGroundPool[generatedID].Length;
        float generatedOffset = startRenderOffset - Random.Range(0.0f, randomLength);
        this.InstantiateOneObj(generatedID, generatedOffset, true);
    }

    private void CreateOneObj(bool append)
    {
        ActiveBackGround lastObj;
        if (append)
        {
            lastObj = this.m_activeObjects.Last.Value;
        }
        else
        {
            lastObj = this.m_activeObjects.First.Value;
        }
        int generatedID = this.GenerateOneRandomID();
        float generatedOffset;
        if (append)
        {
            // A new right piece starts at the right edge of the current last piece.
            generatedOffset = lastObj.Offset + this.m_backGroundPool[lastObj.ObjectID].Length;
        }
        else
        {
            // A new left piece must end at the first piece's left edge, so its own width, not its
            // neighbour's, sets its offset.
            float generatedLength = this.m_backGroundPool[generatedID].Length;
            generatedOffset = lastObj.Offset - generatedLength;
        }
        this.InstantiateOneObj(generatedID,generatedOffset, append);
    }

    /// <summary>
    /// Deal with render two more objs
    /// </summary>
    /// <param name="renderOffset"></param>
    /// <param name="toLeft"></param>
    private void RenderFromBaseObject(float renderOffset, bool toLeft)
    {
        // Starts at First, so Previous is null at once unless First already begins at or before
        // the window start. Each loop step therefore prepends one piece and rechecks the new
        // First.
        if (toLeft)
        {
            float renderStart = renderOffset - this.m_renderLength * 0.5f;
            LinkedListNode<ActiveBackGround> current = this.m_activeObjects.First;
            while (true)
            {
                if (current.Value.Offset <= renderStart)
                {
                    break;
                }
                current = current.Previous;
                if (current == null)
                {
                    this.CreateOneObj(false);
                    current = this.m_activeObjects.First;
                }
            }
        }
        else
        {
            // Mirrors the left pass from the last piece, appending until one reaches the window
            // end. Example: with a window end of 5, a last piece at 1 of width 3 ends at 4, so one
            // more piece starting at 4 is added and checked.
            float renderEnd= renderOffset + this.m_renderLength * 0.5f;
            LinkedListNode<ActiveBackGround> current = this.m_activeObjects.Last;
            while (true)
            {
                ActiveBackGround activeObj = current.Value;
                if (activeObj.Offset + this.m_backGroundPool[activeObj.ObjectID].Length >= renderEnd)
                {
                    break;
                }
                current = current.Next;
                if (current == null)
                {
                    this.CreateOneObj(true);
                    current = this.m_activeObjects.Last;
                }
            }
        }
    }

    private void DetermineActiveObjects()
    {
        // Setting w to 1 makes the matrix apply its translation, giving the target's position in
        // this object's local space; only x is used.
        Vector4 targetPosition = this.m_rollerTarget.position;
        targetPosition.w = 1.0f;
        Vector4 localPosition4 = this.transform.worldToLocalMatrix * targetPosition;
        float localOffset = localPosition4.x;
        LinkedListNode<ActiveBackGround> current = this.m_activeObjects.First;
        // The next node is read before FreeObj runs, because a removed LinkedListNode reports Next
        // as null.
        while (current != null)
        {
            ActiveBackGround activeObj = current.Value;
            if (!this.ShouldActiveObjRender(localOffset, ref activeObj))
            {
                var toDestroy = current;
                current = current.Next;
                this.FreeObj(toDestroy);
                continue;
            }
            current = current.Next;
        }
        // If every piece was freed, as on the first frame or after a large jump, one seed piece
        // gives both passes a node to start from.
        if (this.m_activeObjects.First == null)
        {
            this.CreateBaseObj(localOffset);
        }
        this.RenderFromBaseObject(localOffset, true);
        this.RenderFromBaseObject(localOffset, false);        
    }

    private void Awake()
    {
        this.AutoFillLength();
        // AutoFillLength runs before any piece is placed, and the list must exist before the first
        // Update.
        this.m_activeObjects = new LinkedList<ActiveBackGround>();
    }

    private void Update()
    { 
        this.DetermineActiveObjects();       
    }

}
