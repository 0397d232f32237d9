/*
 * Pushes a list of panels upward so they stay clear of this object's top edge. The first time the
 * edge rises above a line one main-panel height below the main panel's position, that line is
 * frozen and each panel's position is snapshotted. On every later frame the panels ease toward
 * their snapshots, shifted up by however far the edge overshoots the frozen line. Reset, which
 * also runs on disable, unfreezes the line so the next crossing takes a new snapshot.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class AvoidUI : MonoBehaviour {

	[Serializable]
	public class AvoidPanel {
		public bool IsMain;
		public BasePanel Panel;
		[HideInInspector]
		public Vector2 Position;
	}

	private RectTransform rectTransform;
	private RectTransform RectTransform { get {
			if (rectTransform != null) return rectTransform;
			return rectTransform = GetComponent<RectTransform>();
		}}
	private float? fixedTopLineY;

	private float pixelPerUnit { get {
			// Treats the screen as 1080 pixels tall: with orthographicSize 5 the camera shows 10
			// units, which gives 108 pixels per unit.
			return 1080f / (Camera.main.orthographicSize * 2);
		}}

	private float topLineY { get {
			// Find returns the first entry marked IsMain; if there is none, reading Panel throws.
			BasePanel mainPanel = AvoidPanels.Find(x => x.IsMain).Panel;
			return mainPanel.transform.position.y - mainPanel.rectTransform.sizeDelta.y/pixelPerUnit;
		}}

	private float currentTopY { get {
			Vector3 pos = transform.position;
			return pos.y + RectTransform.sizeDelta.y/pixelPerUnit/2 * transform.localScale.x;
		}}

	public List<AvoidPanel> AvoidPanels;

	void Update () {
		// Top UI
		if (!fixedTopLineY.HasValue && currentTopY > topLineY) {
		  // The snapshot is taken at the moment of crossing, so every later offset is measured
		  // from where the panels stood before any push.
		  fixedTopLineY = topLineY;
			AvoidPanels.ForEach(x=> x.Position = x.Panel.transform.position);
		}

		if (fixedTopLineY.HasValue) {
			Vector2 offset = Vector2.zero;
			if (currentTopY > fixedTopLineY.Value) {
				offset = new Vector2(0, currentTopY - fixedTopLineY.Value);
			}
			AvoidPanels.ForEach(x=> {
				// A lerp factor of 20*deltaTime is about 0.33 at 60 fps. When the edge drops back
				// under the line the offset is zero, and the panels ease back to their snapshots.
				x.Panel.transform.position = Vector3.Lerp(x.Panel.transform.position, x.Position + offset, 20f*Time.deltaTime);
				x.Panel.transform.localPosition = new Vector3(x.Panel.transform.localPosition.x, x.Panel.transform.localPosition.y, 0);
			});
		}
	}

	void OnDrawGizmos() {

		float lineY = (fixedTopLineY ?? topLineY);

		Gizmos.color = Color.red;
		Gizmos.DrawLine(new Vector3(0, lineY), new Vector3(10, lineY));

		Gizmos.color = Color.white;
		Gizmos.DrawLine(new Vector3(0, currentTopY), new Vector3(10, currentTopY));
	}

	public void Reset() {
		fixedTopLineY = null;
	}

	void OnDisable() {
		Reset();
	}
}
