using UnityEngine;

public static class VectorUtils
{
    /// <summary>
    /// A copy of the vector with the given components replaced.
    /// </summary>
    public static Vector2 GetChanged(this Vector2 vector, float? x = null, float? y = null)
    {
        return new Vector2(x ?? vector.x, y ?? vector.y);
    }

    /// <summary>
    /// A copy of the vector with x replaced.
    /// </summary>
    public static Vector2 GetChanged(this Vector2 vector, float xValue)
    {
        return new Vector2(xValue, vector.y);
    }
}
