using UnityEngine;

//get a bounding line
public struct LineSegment
{
    public Vector3 start;
    public Vector3 end;

    /// <summary>
    /// Only stores both endpoints; no ordering between them is enforced.
    /// </summary>
    public LineSegment(Vector3 s, Vector3 e)
    {
        start = s;
        end = e;
    }
}
