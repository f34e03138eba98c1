/*
 * Arranges up to 100 child transforms on a grid of world positions, rerunning every frame and
 * whenever inspector values change. Row and column counts come from the fixed settings or from the
 * square root of the child count. The grid's extent is anchored to this transform according to the
 * chosen anchor type. Children are then placed column by column from the top-left, each column
 * from top to bottom. A fixed-size array caches the children for one pass and is emptied
 * afterward.
 */
using UnityEngine;

public class GridLayout3D : MonoBehaviour
{
    public enum ParentPositionAsTypes
    {
        TopLeft,
        CenterLeft,
        BottomLeft,
        CenterTop,
        Center,
        CenterBottom,
        TopRight,
        CenterRight,
        BottomRight,
    }

    /// <summary>
    /// Children past this index are left where they are; the cache array is sized to match.
    /// </summary>
    private const int MAX_CHILD_COUNT = 100;

    [SerializeField]
    private ParentPositionAsTypes m_parentPositionType = ParentPositionAsTypes.Center;

    [SerializeField]
    private Vector2 m_interval;

    [SerializeField]
    private bool m_fixRowCount;

    [SerializeField]
    private int m_fixedRowCount;

    [SerializeField]
    private bool m_fixColumnCount;

    [SerializeField]
    private int m_fixedColumnCount;

    private Transform[] m_childTransformCache = new Transform[MAX_CHILD_COUNT];

    private void Update() {
        UpdateLayout();
    }

    private void OnValidate()
    {
        UpdateLayout();
    }

    /// <summary>
    /// Turns the anchor choice into the grid's top-left corner: x moves left by the full or half
    /// width, and y moves up by the full or half height. TopLeft keeps the position unchanged; for
    /// example, Center with a 4 by 2 box shifts the corner by (-2, +1).
    /// </summary>
    private Vector3 GetTopLeft(Vector2 boundingBoxSize)
    {
        var topLeft = transform.position;

        switch (m_parentPositionType)
        {
            case ParentPositionAsTypes.CenterLeft:
                topLeft.y += boundingBoxSize.y / 2;
                break;
            case ParentPositionAsTypes.BottomLeft:
                topLeft.y += boundingBoxSize.y;
                break;
            case ParentPositionAsTypes.CenterTop:
                topLeft.x -= boundingBoxSize.x / 2;
                break;
            case ParentPositionAsTypes.Center:
                topLeft.x -= boundingBoxSize.x / 2;
                topLeft.y += boundingBoxSize.y / 2;
                break;
            case ParentPositionAsTypes.CenterBottom:
                topLeft.x -= boundingBoxSize.x / 2;
                topLeft.y += boundingBoxSize.y;
                break;
            case ParentPositionAsTypes.TopRight:
                topLeft.x -= boundingBoxSize.x;
                break;
            case ParentPositionAsTypes.CenterRight:
                topLeft.x -= boundingBoxSize.x;
                topLeft.y += boundingBoxSize.y / 2;
                break;
            case ParentPositionAsTypes.BottomRight:
                topLeft.x -= boundingBoxSize.x;
                topLeft.y += boundingBoxSize.y;
                break;
        }

        return topLeft;
    }

    private void UpdateLayout()
    {
        var totalChildren = transform.childCount;
        if (totalChildren == 0)
        {
            return;
        }

        if (totalChildren > MAX_CHILD_COUNT)
        {
            totalChildren = MAX_CHILD_COUNT;
        }

        for (int i = 0; i < totalChildren; i++)
        {
            m_childTransformCache[i] = transform.GetChild(i);
        }

        int rowCount;
        int columnCount;

        // If only one count is fixed, the other is the ceiling of children divided by it; with
        // neither fixed the grid is square, e.g. 5 children give ceil(sqrt 5) = 3 by 3.
        if (m_fixColumnCount && m_fixRowCount)
        {
            rowCount = m_fixedRowCount;
            columnCount = m_fixedColumnCount;
        }
        else if (m_fixColumnCount)
        {
            columnCount = m_fixedColumnCount;
            rowCount = Mathf.CeilToInt((float)totalChildren / columnCount);
        }
        else if (m_fixRowCount)
        {
            rowCount = m_fixedRowCount;
            columnCount = Mathf.CeilToInt((float)totalChildren / rowCount);
        }
        else
        {
            rowCount = Mathf.CeilToInt(Mathf.Sqrt(totalChildren));
            columnCount = rowCount;
        }

        // Fixing both counts can leave fewer cells than children, say 2 by 2 for 7; the square
        // fallback then gives 3 by 3.
        if (rowCount * columnCount < totalChildren)
        {
            //Just in case, maybe there is a better way to do this
            rowCount = Mathf.CeilToInt(Mathf.Sqrt(totalChildren));
            columnCount = rowCount;
        }

        // The size spans from the first cell centre to the last, so a single row or column adds
        // zero extent.
        var boundingBoxSize = new Vector2((columnCount - 1) * m_interval.x, (rowCount - 1) * m_interval.y);

        Vector3 topLeft = GetTopLeft(boundingBoxSize);

        var childIndex = 0;
        var shouldBreak = false;

        for (int column = 0; column < columnCount; column++)
        {
            for (int row = 0; row < rowCount; row++)
            {
                // The children cached this pass end at totalChildren or at a null slot.
                if (childIndex >= totalChildren || m_childTransformCache[childIndex] == null)
                {
                    shouldBreak = true;
                    break;
                }

                var childPos = topLeft;
                childPos.x += column * m_interval.x;
                childPos.y -= row * m_interval.y;
                m_childTransformCache[childIndex++].transform.position = childPos;
            }

            if (shouldBreak)
            {
                break;
            }
        }

        // Clearing stops at the first empty slot, which suffices because the fill loop above
        // writes a contiguous prefix.
        for (int i = 0; i < MAX_CHILD_COUNT; i++)
        {
            if (m_childTransformCache[i] == null)
            {
                break;
            }

            m_childTransformCache[i] = null;
        }
    }
}
