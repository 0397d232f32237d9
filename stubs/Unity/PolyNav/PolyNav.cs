// Stand-in for PolyNav (2D polygon navigation): PolyNavAgent walks straight toward its destination
// at maxSpeed over frames (no obstacles are avoided) and reports arrival; PolyNavObstacle is a
// plain component.
using System;
using UnityEngine;

public class PolyNavAgent : MonoBehaviour
{
	public float maxSpeed = 3.5f;
	public float stoppingDistance = 0.1f;
	Vector2 m_Goal;
	Action<bool> m_Callback;
	float m_Speed;

	public bool hasPath { get; private set; }
	public float currentSpeed { get { return hasPath ? m_Speed : 0f; } }
	public Vector2 primeGoal { get { return m_Goal; } }

	/// <summary>Always finds a (straight) path; the callback gets true on arrival, false if stopped.</summary>
	public bool SetDestination(Vector2 goal, Action<bool> callback = null)
	{
		if (m_Callback != null && hasPath) { var c = m_Callback; m_Callback = null; c(false); }
		m_Goal = goal;
		m_Callback = callback;
		hasPath = true;
		FrameHook.Add(this, Tick);
		return true;
	}

	public void Stop()
	{
		if (!hasPath) return;
		hasPath = false;
		var c = m_Callback; m_Callback = null;
		if (c != null) c(false);
	}

	void Tick()
	{
		if (!hasPath || !isActiveAndEnabled) return;
		var p = transform.position;
		var to = m_Goal - new Vector2(p.x, p.y);
		float step = maxSpeed * Time.deltaTime;
		m_Speed = maxSpeed;
		if (to.magnitude <= Mathf.Max(step, stoppingDistance))
		{
			transform.position = new Vector3(m_Goal.x, m_Goal.y, p.z);
			hasPath = false;
			var c = m_Callback; m_Callback = null;
			if (c != null) c(true);
			return;
		}
		var d = to.normalized * step;
		transform.position = new Vector3(p.x + d.x, p.y + d.y, p.z);
	}
}

public class PolyNavObstacle : MonoBehaviour
{
}
