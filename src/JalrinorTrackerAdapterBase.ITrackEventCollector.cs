using System.Collections;

public abstract partial class JalrinorTrackerAdapterBase {
	/// <summary>
	/// Хранилище событий трекера: the adapter adds to Events and calls Track after each addition;
	/// Run is started once by Initialize and delivers what was collected.
	/// </summary>
	public interface ITrackEventCollector {
		TrackEventCollection Events { get; }
		IEnumerator Run();
		void Track();
	}
}
