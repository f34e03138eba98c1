/*
 * Draws a closed polyline through the given points with Gizmos, joining the last point back to the
 * first; fewer than two points draw nothing.
 */
using UnityEngine;

public static class MoreGizmos {
    public static void DrawMultiLine(params Vector3[] points)
    {
        int length = points.Length;

        if (length <= 1)
            return;

        Vector3 start = points[0];
        Vector3 pos = start;
        for(int i = 1;i<length;i++)
        {
            Vector3 next = points[i];
            Gizmos.DrawLine(pos,next);
            pos = next;
        }

        Gizmos.DrawLine(pos,start);
    }
}
