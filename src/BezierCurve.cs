using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Кривая Безье по опорным точкам (первая и последняя — концы пути).
/// </summary>
public class BezierCurve : MonoBehaviour
{
	[SerializeField] private Transform[] m_Points;
	private const int Resolution = 30;

	/// <summary>
	/// The control points; a curve the scene left without any gets four children at its place.
	/// </summary>
	public Transform[] Points
	{
		get
		{
			if (m_Points == null || m_Points.Length == 0)
			{
				m_Points = new Transform[4];
				for (int i = 0; i < m_Points.Length; i++)
				{
					m_Points[i] = new GameObject("Point" + i).transform;
					m_Points[i].SetParent(transform, false);
				}
			}
			return m_Points;
		}
	}

	public int pointCount
	{
		get { return Points.Length; }
	}

	/// <summary>
	/// The curve through the points' world positions, from the first point to the last.
	/// </summary>
	public List<Vector3> GetFullPath()
	{
		var path = new List<Vector3>();
		var work = new Vector3[pointCount];
		for (int step = 0; step <= Resolution; step++)
		{
			float t = (float)step / Resolution;
			for (int i = 0; i < work.Length; i++)
			{
				work[i] = Points[i].position;
			}
			// De Casteljau: lerp neighbours until one point is left.
			for (int n = work.Length - 1; n > 0; n--)
			{
				for (int i = 0; i < n; i++)
				{
					work[i] = Vector3.Lerp(work[i], work[i + 1], t);
				}
			}
			path.Add(work[0]);
		}
		return path;
	}
}
