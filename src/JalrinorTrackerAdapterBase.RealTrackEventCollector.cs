using System;
using System.Collections;
using UnityEngine;

public abstract partial class JalrinorTrackerAdapterBase {
	/// <summary>
	/// Отправляет собранные события на сервер (stats/add). Collected events move to SendQueue, which
	/// is posted whole every SendInterval seconds while the server session is authorized, and
	/// cleared only once the server has answered, so nothing is lost on a failed post.
	/// </summary>
	public class RealTrackEventCollector : ITrackEventCollector {
		protected const float SendInterval = 5f;

		public TrackEventCollection Events { get; private set; }
		public TrackEventCollection SendQueue { get; private set; }
		// Пока идёт отправка, очередь не трогаем
		private bool sending;

		public RealTrackEventCollector() {
			Events = new TrackEventCollection();
			SendQueue = new TrackEventCollection();
		}

		protected virtual void QueueEvents() {
			if (!sending) {
				Events.MoveTo(SendQueue);
			}
		}

		public virtual void Track() {
			QueueEvents();
		}

		public IEnumerator Run() {
			while (true) {
				yield return new WaitForSecondsRealtime(SendInterval);
				QueueEvents();
				if (SendQueue.IsEmpty || !App.ServerManager.Authorized) {
					continue;
				}
				bool sent = false;
				sending = true;
				App.ServerManager.PostTrack(JsonUtility.ToJson(SendQueue)).Then(
					() => { sent = true; sending = false; },
					e => { sending = false; App.Log(this, "PostTrack#Fail: {0}", e); });
				while (sending) {
					yield return null;
				}
				if (sent) {
					SendQueue.Clear();
					QueueEvents();
				}
			}
		}
	}
}
