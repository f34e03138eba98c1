/*
 * Lays background pieces end to end along a line from this object toward the roller target,
 * keeping only those inside a window of m_renderLength centred on the target's distance. Each
 * count position indexes a remembered list of pool id and right-edge pairs that only grows, so a
 * position keeps its choice and place once generated. Each Update extends that list past the
 * window and finds the first and last positions overlapping it. It then destroys active pieces
 * outside them, spawns the missing ones at either end, and turns this object's x axis toward the
 * target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BackGroundRollerWithMemory : MonoBehaviour
{
    private const int MAX_MEMORY_COUNT = 10000;
    /// <summary>
    /// Starting capacity of the remembered list, and the number of entries PreGenerateIDs adds in
    /// one go.
    /// </summary>
    private const int PRE_GENERATE_COUNT = 1000;

    public enum RollTypes
    {
        RandomPool,
        SequencePool
    }

    /// <summary>
    /// A pool entry: the object to clone and its width along local x.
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

    struct ActiveBackGround
    {
        //At which position in count, negtive represents left
        public int CountPosition;
        public GameObject GameObject;
    }

    /// <summary>
    /// Supplies widths by count position; it is read when generating SequencePool endings and
    /// whenever Func_GetSpawnObjectInstanceAtCountPos is set.
    /// </summary>
    public Func<int, float> Func_GetObjectLengthAtCountPos;
    /// <summary>
    /// When set, spawning takes the instance for a count position from this and reparents it here
    /// instead of cloning from the pool.
    /// </summary>
    public Func<int, GameObject> Func_GetSpawnObjectInstanceAtCountPos;

    //Debug
    private Vector3[] m_debugRenderArea;

    //Public Member
    public RollTypes RollType
    {
        get { return m_rollType; }
        set { m_rollType = value; }
    } 
    public Transform RollerTarget { get { return m_rollerTarget; } }
    public BackGroundObject[] BackGroundPool
    {
        get { return m_backGroundPool; }
        set { m_backGroundPool = value; }
    }

    //Serialize Member
    [SerializeField]
    private RollTypes m_rollType;

    [SerializeField]
    private Transform m_rollerTarget;

    [SerializeField]
    private BackGroundObject[] m_backGroundPool;

    [SerializeField]
    private string m_randomSeed;

    //render or put things
    [SerializeField]
    private float m_renderLength;

    //private member
    System.Random m_randomer;

    int m_possibleRenderEndingPosition;

    //generate id and its ending position
    List<KeyValuePair<int, float>> m_generatedObjectID_Distances;
    /// <summary>
    /// Spawned pieces in ascending count position, so index 0 is the leftmost piece and the last
    /// index the rightmost.
    /// </summary>
    List<ActiveBackGround> m_activeBackGrounds;

    //------------------------------------
    // --- Public Method For User ---
    // ------------------------------------

    //get id for roll type, guarantee id has been generated
    public int GetObjectIDAtCountPos(int countPos)
    {
        // RandomPool generates entries up to countPos and returns the stored pool id, so repeated
        // calls agree; SequencePool uses the count position itself as the pool index.
        switch (this.m_rollType)
        {
            case RollTypes.RandomPool:
                this.GenerateEnoughIDs(countPos);
                return this.m_generatedObjectID_Distances[countPos].Key;
            case RollTypes.SequencePool:
                return countPos;
            default:
                return 0;
        }
    }

    public void SetBackGroundPool(GameObject[] gameObjects)
    {
        // Widths always come from each object's x scale, and the whole earlier pool is replaced.
        int poolCount = gameObjects.Length;
        BackGroundObject[] newBackGroundPool = new BackGroundObject[poolCount];
        for(int i = 0; i < poolCount; ++i)
        {
            newBackGroundPool[i].GameObject = gameObjects[i];
            newBackGroundPool[i].AutoLength();
        }
        this.m_backGroundPool = newBackGroundPool;
    }

    //calculate offset given count pos, according to the render type and preset memory, if not corrected, generate until correct
    public int GetCountPositionWithRelativeX(float x) 
    {
        // Entries are first generated past x plus half the window, then the walk moves forward
        // from position 0 to the entry whose span holds x. Example: with endings 2, 5 and 9, x = 6
        // steps from 0 to 1 to 2 and returns 2; any x at or below 0 returns -1.
        int answer = 0;
        int moveDelta; 
        this.GenerateEnoughIDs(x);
        this.IsCorrectLastEnding(x, answer, out moveDelta);
        while (moveDelta != 0)
        {
            answer += moveDelta; //move delta person to target offset
            this.IsCorrectLastEnding(x, answer, out moveDelta);
        }
        return answer;
    }

    public int GetCountPositionWithTransform(Transform targetTransform)
    {
        Vector4 targetPosition = targetTransform.position;
        targetPosition.w = 1.0f;
        Vector4 localPosition4 = this.transform.worldToLocalMatrix * targetPosition;
        return this.GetCountPositionWithRelativeX(localPosition4.x);
    }

    // ------------------------------------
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
        if (this.m_debugRenderArea == null || this.m_debugRenderArea.Length != 4)
        {
            this.m_debugRenderArea = new Vector3[4];
        }
        float renderHalfX = this.m_renderLength * 0.5f;
        float renderHalfY = 2.5f;
        Vector3 dirY = this.transform.up;
        Vector3 dirX = this.transform.right;
        Vector3 centerPosition = this.m_rollerTarget.position;

        m_debugRenderArea[0] = centerPosition + dirY * renderHalfY - dirX * renderHalfX;
        m_debugRenderArea[1] = centerPosition + dirY * renderHalfY + dirX * renderHalfX;
        m_debugRenderArea[2] = centerPosition - dirY * renderHalfY + dirX * renderHalfX;
        m_debugRenderArea[3] = centerPosition - dirY * renderHalfY - dirX * renderHalfX;
    }

    // ------------------------------------
    // --- Private Method For Calculate ---
    // ------------------------------------

    private int GetRandomIDforCountNum(int countNum)
    {
        return 0;
    }

    /// <summary>
    /// Returns the pool id and new right edge for countPos, given the previous right edge.
    /// RandomPool draws the id from the seeded generator and the width from the pool. SequencePool
    /// stores id 0 and takes the width from Func_GetObjectLengthAtCountPos.
    /// </summary>
    private KeyValuePair<int, float> GetIDLengthPairAtCountPos(int countPos, float lastEnding)
    {
        int which;
        float currentEnding;
        switch (this.m_rollType)
        {
            case RollTypes.RandomPool:
                which = m_randomer.Next(0, m_backGroundPool.Length);
                currentEnding = lastEnding + this.m_backGroundPool[which].Length;
                return new KeyValuePair<int, float>(which, currentEnding);
            case RollTypes.SequencePool:
                currentEnding = lastEnding + this.Func_GetObjectLengthAtCountPos(countPos);
                return new KeyValuePair<int, float>(0, currentEnding);
            default:
                return new KeyValuePair<int, float>(0, 0.0f);
        }
    }

    private void GenerateOneID()
    {
        // Entries are only appended, so the next count position equals the current count, and the
        // first piece starts at offset 0.
        int newCountPos = this.m_generatedObjectID_Distances.Count;
        float generateAtOffset = 0.0f;//init to zero if first position
        if (newCountPos != 0)
        {
            generateAtOffset = this.m_generatedObjectID_Distances[newCountPos - 1].Value;
        }
        this.m_generatedObjectID_Distances.Add(this.GetIDLengthPairAtCountPos(newCountPos, generateAtOffset));        
    }

    private void PreGenerateIDs()
    {
        if(this.m_rollType != RollTypes.RandomPool)
        {
            return;
        }
        for(int i = 0; i < PRE_GENERATE_COUNT; ++i)
        {
            this.GenerateOneID();
        }
    }

    private void GenerateEnoughIDs(float offsetLength)
    {
        // Appends entries until the last right edge lies strictly beyond offsetLength plus half
        // the window; one entry is made first so the loop always has a last one to read.
        float renderEndingOffset = offsetLength + this.m_renderLength * 0.5f;
        if(this.m_generatedObjectID_Distances.Count == 0)
        {
            this.GenerateOneID();
        }
        while (true)
        {
            int lastCount = this.m_generatedObjectID_Distances.Count;
            float currentEnding = this.m_generatedObjectID_Distances[lastCount - 1].Value;
            if (currentEnding > renderEndingOffset)
            {
                break;
            }
            this.GenerateOneID();
        }
    }
    private void GenerateEnoughIDs(int countPos)
    {
        // Generates until the count exceeds countPos, so an entry exists at that index.
        int generatedCount = this.m_generatedObjectID_Distances.Count;
        while(generatedCount <= countPos)
        {
            this.GenerateOneID();
            generatedCount = this.m_generatedObjectID_Distances.Count;
        }
    }

    //offset length given renderLength
    //Determine whether the last ending not corrected
    //0 corrected index above 0 -> possible end is too smallm -1 means too big
    private void IsCorrectLastEnding(float lastEnding, int possiblePosition, out int moveDelta)
    {
        // Compares lastEnding with the span of the entry at possiblePosition, running from the
        // previous right edge (0 for the first entry) to its own right edge. It gives +1 if the
        // span ends before the value, and 0 if the value lies after the start and at or before the
        // end. It gives -1 if the span starts at or after the value. A negative position gives 0,
        // so walks stop at -1.
        if (possiblePosition < 0)
        {
            moveDelta = 0;
            return;
        }
        float currentCandidateEnding = this.m_generatedObjectID_Distances[possiblePosition].Value;
        if (currentCandidateEnding < lastEnding)
        {
            moveDelta = 1;
            return;
        }
        if (possiblePosition == 0)
        {
            currentCandidateEnding = 0.0f;
        }
        else
        {
            currentCandidateEnding = this.m_generatedObjectID_Distances[possiblePosition - 1].Value;
        }
        // Example: with endings 2, 5 and 9, value 5 at position 1 gives 0, since 5 is not below 5
        // and 2 is below 5. Value 2 at position 1 gives -1, then 0 at position 0.
        if (currentCandidateEnding < lastEnding)
        {
            moveDelta = 0;
            return;
        }
        moveDelta = -1;
    }

    /// <summary>
    /// find start position
    /// </summary>
    /// <param name="offsetLength"></param>
    /// <param name="renderLastPosition"></param>
    /// <returns></returns>
    private int FindRenderStartPosition(float offsetLength,int renderLastPosition)
    {
        // Walks back from the last visible position to the entry holding the window start; a
        // window start at or below 0 ends at -1.
        int renderStartPosition = renderLastPosition;
        float renderStartOffset = offsetLength - this.m_renderLength * 0.5f;
        {
            int moveDelta;
            this.IsCorrectLastEnding(renderStartOffset, renderStartPosition, out moveDelta);
            while (moveDelta != 0)
            {
                renderStartPosition += moveDelta;
                IsCorrectLastEnding(renderStartOffset, renderStartPosition, out moveDelta);
            }
        }
        return renderStartPosition;        
    }

    //find the end position for render
    private int FindRenderLastPosition(float offsetLength) 
    {
        // Walks from m_possibleRenderEndingPosition to the entry holding the window end; Update
        // has already generated entries past that end, so the walk stays inside the list.
        int renderLastPosition = this.m_possibleRenderEndingPosition;
        float renderEndOffset = offsetLength + this.m_renderLength * 0.5f;
        {
            int moveDelta;
            this.IsCorrectLastEnding(renderEndOffset, renderLastPosition, out moveDelta);
            while (moveDelta != 0)
            {
                renderLastPosition += moveDelta; //move delta person to target offset
                this.IsCorrectLastEnding(renderEndOffset, renderLastPosition, out moveDelta);
            }
        }
        return renderLastPosition;
    }

    // ------------------------------------
    // --- Create and Spawn Game Object ---
    // ------------------------------------
    //create gameobject based on ending value in generateid distance at count pos
    private GameObject CreateGameObjectAtCountPos(int countPosition)
    {
        BackGroundObject backGroundObject;
        // With a spawn callback, the instance comes from the callback and its width from
        // Func_GetObjectLengthAtCountPos; otherwise the pool entry chosen for this position is
        // cloned under this transform.
        if(Func_GetSpawnObjectInstanceAtCountPos != null)
        {
            backGroundObject.Length = Func_GetObjectLengthAtCountPos(countPosition);
            backGroundObject.GameObject = this.Func_GetSpawnObjectInstanceAtCountPos(countPosition);
            backGroundObject.GameObject.transform.SetParent(this.transform);
        }
        else
        {
            backGroundObject = this.m_backGroundPool[GetObjectIDAtCountPos(countPosition)];
            backGroundObject.GameObject = UnityEngine.Object.Instantiate<GameObject>(backGroundObject.GameObject, this.transform);
        }

        // The piece is centred half its width left of its stored right edge; a right edge of 9 and
        // a width of 4 put the centre at local x 7.
        float offset = m_generatedObjectID_Distances[countPosition].Value - backGroundObject.Length * 0.5f;
        backGroundObject.GameObject.transform.localPosition = new Vector3(offset,0.0f,0.0f);
        return backGroundObject.GameObject;
    }

    //spawn game object from start to end(include start and end position),
    //if doAppend then spawn sequence, else insert before add
    private void SpawnGameObjectWithRange(int start, int end, bool doAppend)
    {
        // The range includes both ends. Nothing is spawned when the range lies wholly before 0 or
        // past the generated entries, and a start below 0 is raised to 0.
        if(end < 0 || start >= m_generatedObjectID_Distances.Count)
        {
            //out of range
            return;
        }
        if(start < 0) //out of generated distance pool
        {
            start = 0;
        }
        if (doAppend)
        {
            for(int countPos = start; countPos <= end; ++countPos)
            {
                ActiveBackGround newActiveBackGround;
                newActiveBackGround.CountPosition = countPos;
                newActiveBackGround.GameObject = CreateGameObjectAtCountPos(countPos);
                m_activeBackGrounds.Add(newActiveBackGround);
            }
        }
        else
        {
            // Counts down from end and inserts each piece at index 0, so the list stays ascending:
            // active 5 and 6 plus the range 2 to 4 gives 2, 3, 4, 5, 6.
            for(int countPos = end; countPos >= start; --countPos)
            {
                ActiveBackGround newActiveBackGround;
                newActiveBackGround.CountPosition = countPos;
                newActiveBackGround.GameObject = CreateGameObjectAtCountPos(countPos);
                m_activeBackGrounds.Insert(0, newActiveBackGround);
            }
        }
    }

    //active, inactive, append, and init generate,
    //need to input local offset at render roll dir
    private void DetermineActiveObjects(float offsetLength) //given target offset
    {
        //find render range given target offset
        int endPosition = this.FindRenderLastPosition(offsetLength);
        int startPosition = this.FindRenderStartPosition(offsetLength, endPosition);

        //determine which object should be inactive
        for(int backGroundIndex = m_activeBackGrounds.Count - 1; backGroundIndex >= 0;--backGroundIndex)
        {
            ActiveBackGround activeBackGround = this.m_activeBackGrounds[backGroundIndex];
            int backGroundPosition = activeBackGround.CountPosition;
            if(backGroundPosition < startPosition || backGroundPosition > endPosition)
            {
                Destroy(activeBackGround.GameObject);
                m_activeBackGrounds.RemoveAt(backGroundIndex);
            }
        }

        //determine leftest and rightest
        if (m_activeBackGrounds.Count != 0) //if there is at least one object, insert left and append right
        {
            int activeStartPosition = this.m_activeBackGrounds[0].CountPosition;
            int activeEndPosition = this.m_activeBackGrounds[m_activeBackGrounds.Count - 1].CountPosition;

            // After removal, every remaining piece lies between startPosition and endPosition, so
            // new pieces fill from startPosition up to the first active position and from the last
            // active position up to endPosition.
            if (startPosition < activeStartPosition)
            {
                if(endPosition < activeStartPosition)
                {
                    SpawnGameObjectWithRange(startPosition, endPosition, false);
                }
                else //overlap
                {
                    SpawnGameObjectWithRange(startPosition, activeStartPosition - 1, false);
                }                
            }
            if (endPosition > activeEndPosition)
            {
                if (startPosition > activeEndPosition)
                {
                    SpawnGameObjectWithRange(startPosition, endPosition, true);
                }
                else //overlap
                {
                    SpawnGameObjectWithRange(activeEndPosition + 1, endPosition, true);
                }
            }
        }
        else //first generation
        {
            // With nothing active, the whole range is spawned; prepend mode inserts from the end
            // down, so the order is the same as appending.
            SpawnGameObjectWithRange(startPosition, endPosition, false);
        }            
    }

    private void AlignWithTargetRotation(Vector3 offsetDir)
    {
        // Pointing local x at the target makes the child pieces run from this object toward it.
        this.transform.right = offsetDir;
    }
    // ------------------------------------
    // --- Private Method For Init ---
    // ------------------------------------
    private void InitRandomer()
    {
        // A non-empty m_randomSeed seeds the generator from the string's hash code instead of the
        // current time.
        int randomHashCode = DateTime.Now.GetHashCode();
        if(this.m_randomSeed.Length != 0)
        {
            randomHashCode = this.m_randomSeed.GetHashCode();            
        }
        this.m_randomer = new System.Random(randomHashCode);
    }

    private void AutoFillLength()
    {
        // A width still near zero after AutoLength is set to 1, so no pool entry has a zero width.
        for(int backGroundIndex = this.m_backGroundPool.Length - 1; backGroundIndex >= 0; --backGroundIndex)
        {
            if (Mathf.Approximately(this.m_backGroundPool[backGroundIndex].Length, 0.0f))
            {
                this.m_backGroundPool[backGroundIndex].AutoLength();
            }
            if (Mathf.Approximately(this.m_backGroundPool[backGroundIndex].Length, 0.0f))
            {
                this.m_backGroundPool[backGroundIndex].Length = 1.0f;
            }
        }   
    }

    private void Awake()
    {
        this.AutoFillLength();
        this.m_generatedObjectID_Distances = new List<KeyValuePair<int, float>>(PRE_GENERATE_COUNT);
        this.m_activeBackGrounds = new List<ActiveBackGround>();
        this.m_possibleRenderEndingPosition = 0;
        this.InitRandomer();        
    }   
    private void Update()
    {
        //calculate the offset from root, then align with target position
        Vector3 offsetDir = this.m_rollerTarget.position - this.transform.position;

        float offsetDis = offsetDir.magnitude;

        //after this, background has all valid generated id (at least for render zone)
        this.GenerateEnoughIDs(offsetDis);

        //Determine Which id to activate or deactivate
        this.DetermineActiveObjects(offsetDis);
        this.AlignWithTargetRotation(offsetDir);
    }

}
