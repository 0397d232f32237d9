/*
 * Samples points on a cubic or quadratic Bézier curve, and thins a polyline down to roughly evenly
 * spaced vertices. GetBezierCurve evaluates a private Bernstein formula at evenly spaced t.
 * ResampleBezierCurve uses Length to set its spacing. Distances are measured in x and y only.
 */
using UnityEngine;
using System.Collections.Generic;

public static class BezierCurveUtil
{
    private static Vector3 FormulaForFourDots(Vector3 P0, Vector3 P1, Vector3 P2, Vector3 P3, float t)
    {
        float u = 1 - t;
        return P0 * (u * u * u) + 3 * P1 * t * u * u + 3 * P2 * t * t * u + P3 * (t * t * t);
    }

    private static Vector3 FormulaForThreeDots(Vector3 P0, Vector3 P1, Vector3 P2, float t)
    {
        float u = 1 - t;
        return P0 * (u * u) + 2 * P1 * t * u + P2 * (t * t);
    }

    private static Vector3 FormulaForTwoDots(Vector3 P0, Vector3 P1, float t)
    {
        float u = 1 - t;
        return P0 * u + P1 * t;
    }

    /// <summary>
    /// P must hold at least four points even when FourDots is false. The quadratic case uses P[0]
    /// and P[3] as its ends and P[1] as its control, and it ignores P[2].
    /// </summary>
    public static Vector3[] GetBezierCurve(Vector3[] P, int numPoints, bool FourDots)
    {
        try
        {
            Vector3 P0 = P[0];
            Vector3 P1 = P[1];
            Vector3 P2 = P[2];
            Vector3 P3 = P[3];

            Vector3[] res = new Vector3[numPoints];
            res[0] = P0;

            int i = 1;
            float N = numPoints;
            while (i < N)
            {
                // t is i/(N-1), so with numPoints 5 the samples are t = 0.25, 0.5, 0.75 and 1.
                float t = i / (N - 1);

                if (FourDots)
                {
                    res[i] = FormulaForFourDots(P0, P1, P2, P3, t);
                }
                else
                {
                    res[i] = FormulaForThreeDots(P0, P1, P3, t);
                }

                i += 1;
            }

            // Sets the last slot to exactly P3. With numPoints 1 this overwrites the only slot,
            // which was just set to P0.
            res[numPoints - 1] = P3;

            return res;
        }
        finally
        {
        }
    }

    /// <summary>
    /// Emits a vertex each time the distance walked since the last emitted one reaches Length/p.
    /// Any overshoot is dropped and the first vertex is never included. For example, with a length
    /// of 10 and p of 4 the threshold is 2.5.
    /// </summary>
    public static Vector3[] ResampleBezierCurve(Vector3[] path, int p)
    {
        try
        {
            List<Vector3> returnPoints = new List<Vector3>();
            float pathLength = Length(path);
            float segmentLength = pathLength / p;
            for (int i = 1; i < path.Length; i++)
            {
                segmentLength -= Vector2.Distance(path[i], path[i - 1]);
                if (segmentLength <= 0)
                {
                    returnPoints.Add(path[i]);
                    segmentLength = pathLength / p;
                }

            }
            return returnPoints.ToArray();
        }
        finally
        {
        }
    }

    static float Length(Vector3[] path)
    {
        float length = 0f;
        for (int i = 0; i < path.Length - 1; i++)
        {
            length += Vector2.Distance(path[i + 1], path[i]);
        }
        return length;
    }
}
