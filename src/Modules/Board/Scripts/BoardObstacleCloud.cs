/*
 * Cloud obstacle with overlay and underlay children found in Start. Reset shows them and the frame
 * container again. OnDie hides them, triggers its target, then waits for its direct child particle
 * systems to finish before removal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Modules.Board.Scripts
{
	public class BoardObstacleCloud : BoardObstacle
	{
		public Transform sprite1;
		public Transform sprite2;

		public void Start()
		{
			sprite1 = transform.Find("Overlay");
			sprite2 = transform.Find("Underlay");
		}

		public override void Reset(int counter)
		{
			base.Reset(counter);
			var boardFrame = GetComponent<BoardFrame>();
			if (boardFrame) {
				// A frame on this same object is needed here; one found only on a child is not
				// used.
				boardFrame.Container.SetActive(true);
			}
			if (sprite1)
				sprite1.gameObject.SetActive(true);
			if (sprite2)
				sprite2.gameObject.SetActive(true);
		}

		protected override void OnTouch()
		{
		}

		protected override IEnumerator OnDie()
		{
			if (sprite1)
				sprite1.gameObject.SetActive(false);
			if (sprite2)
				sprite2.gameObject.SetActive(false);
			var boardFrame = GetComponent<BoardFrame>();
			if (boardFrame) {
				boardFrame.Container.SetActive(false);
			}
			// Triggers only after the visuals are hidden, so the piece is already gone from view
			// when the target is counted.
			Trigger(true);
			for (var i = 0; i < transform.childCount; i++)
			{
				var ps = transform.GetChild(i).GetComponent<ParticleSystem>();
				if (ps)
					yield return new WaitWhile(ps.IsAlive);
			}
		}
	}
}
