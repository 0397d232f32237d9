/*
 * Gathers analytics records into the collector's Events collection and leaves their delivery to
 * the collector. Initialize first calls InitializeListeners, a hook where subclasses subscribe to
 * game events. It then starts the collector's Run coroutine. Each DoTrack method adds its record
 * to the matching list of collector.Events and calls collector.Track straight after, so the
 * collector can queue new records at once. The battleId field is shared state: a level_start event
 * sets it, and every later turn is tagged with it until the next level_start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Основа трекера Jalrinor: собирает события, транзакции, уровни и бои в коллекцию коллектора.
/// </summary>
public abstract partial class JalrinorTrackerAdapterBase : ITrackerAdapter {
	/// <summary>
	/// Имена событий, мест и групп; each value is its own name.
	/// </summary>
	public static class R {
		public const string ads = "ads";
		public const string ads_view = "ads_view";
		public const string ads_view_complete = "ads_view_complete";
		public const string ads_view_initiated = "ads_view_initiated";
		public const string auto = "auto";
		public const string bank = "bank";
		public const string bank_close = "bank_close";
		public const string bank_open = "bank_open";
		public const string bank_popup = "bank_popup";
		public const string bought = "bought";
		public const string build_popup = "build_popup";
		public const string change = "change";
		public const string closed = "closed";
		public const string current = "current";
		public const string daily_bonus_claim = "daily_bonus_claim";
		public const string daily_bonus_initiated = "daily_bonus_initiated";
		public const string daily_bonus_popup = "daily_bonus_popup";
		public const string day_complete = "day_complete";
		public const string day_complete_3000 = "day_complete_3000";
		public const string day_midpoint = "day_midpoint";
		public const string dialog = "dialog";
		public const string disabled = "disabled";
		public const string enough_coins = "enough_coins";
		public const string error = "error";
		public const string exit_popup = "exit_popup";
		public const string exploit = "exploit";
		public const string facebook = "facebook";
		public const string fb_connect = "fb_connect";
		public const string game_start = "game_start";
		public const string initial_1000 = "initial_1000";
		public const string level = "level";
		public const string level_complete = "level_complete";
		public const string level_completion = "level_completion";
		public const string level_exit = "level_exit";
		public const string level_exit_popup = "level_exit_popup";
		public const string level_exit_popup_close = "level_exit_popup_close";
		public const string level_exit_popup_open = "level_exit_popup_open";
		public const string level_exit_tap = "level_exit_tap";
		public const string level_failure_popup = "level_failure_popup";
		public const string level_settings = "level_settings";
		public const string level_start = "level_start";
		public const string live = "live";
		public const string live_popup = "live_popup";
		public const string live_popup_close = "live_popup_close";
		public const string live_popup_open = "live_popup_open";
		public const string live_request = "live_request";
		public const string live_send = "live_send";
		public const string loading = "loading";
		public const string loading_complete = "loading_complete";
		public const string loading_start = "loading_start";
		public const string locale = "locale";
		public const string lose_popup = "lose_popup";
		public const string loss_more_moves = "loss_more_moves";
		public const string loss_popup = "loss_popup";
		public const string loss_popup_close = "loss_popup_close";
		public const string loss_popup_open = "loss_popup_open";
		public const string map = "map";
		public const string map_settings = "map_settings";
		public const string max_coins = "max_coins";
		public const string missed = "missed";
		public const string music = "music";
		public const string no_reward = "no_reward";
		public const string no_video = "no_video";
		public const string not_enough_coins = "not_enough_coins";
		public const string offer = "offer";
		public const string offer_open = "offer_open";
		public const string offer_popup = "offer_popup";
		public const string onesignal = "onesignal";
		public const string open = "open";
		public const string pay_tap = "pay_tap";
		public const string play_popup = "play_popup";
		public const string play_popup_close = "play_popup_close";
		public const string play_popup_open = "play_popup_open";
		public const string play_popup_play = "play_popup_play";
		public const string preloader_popup = "preloader_popup";
		public const string purchase = "purchase";
		public const string purchase_failure = "purchase_failure";
		public const string purchase_success = "purchase_success";
		public const string push = "push";
		public const string quest = "quest";
		public const string quest_available = "quest_available";
		public const string quest_build_complete = "quest_build_complete";
		public const string quest_build_start = "quest_build_start";
		public const string quest_complete = "quest_complete";
		public const string quest_popup = "quest_popup";
		public const string quest_popup_close = "quest_popup_close";
		public const string quest_popup_open = "quest_popup_open";
		public const string rating = "rating";
		public const string rating_initiated = "rating_initiated";
		public const string rating_popup = "rating_popup";
		public const string rating_start = "rating_start";
		public const string receive = "receive";
		public const string reward = "reward";
		public const string settings_start = "settings_start";
		public const string sound = "sound";
		public const string strongbox = "strongbox";
		public const string tutorial = "tutorial";
		public const string tutorial_step_complete = "tutorial_step_complete";
		public const string tutorial_step_start = "tutorial_step_start";
	}

	/// <summary>
	/// Public fields of a Serializable class are what JsonUtility writes, so these field names
	/// become the JSON keys when the collection is serialized.
	/// </summary>
	[Serializable]
	public class TrackEvent {
		public string eventName;
		public string eventId;
		public string location;
		public string group;
		public string itemId;
		public string spec;
		public int amount;
		public int delta;
		/// <summary>
		/// Zero means not set; DoTrackEvent then fills in App.Timestamp, while a caller may pass
		/// its own non-zero value.
		/// </summary>
		public long timestamp;
	}

	[Serializable]
	public class TrackTransaction {
		public string eventName;
		public string eventId;
		public string location;
		public string group;
		public string itemId;
		public string spec;
		/// <summary>
		/// Balance of the item before the transaction.
		/// </summary>
		public int amount;
		/// <summary>
		/// Signed change as stored by DoTrackItem, so amount plus delta equals the balance read at
		/// tracking time.
		/// </summary>
		public int delta;
		public long timestamp;
	}

	[Serializable]
	public class TrackTurn {
		public string battleId;
		public string startingCoords;
		public string finishCoords;
		public string objectType1;
		public string objectType2;
		public int tutorial;
		public string goals;
		public string combination1;
		public string combination2;
		/// <summary>
		/// DoTrackTurn overwrites this and battleId, so values set by the caller are lost.
		/// </summary>
		public long timestamp;
	}

	[Serializable]
	public class TrackStrongbox {
		public string state;
		public string status;
		public string spec;
		public long timestamp;
	}

	[Serializable]
	public class TrackLevelInfo {
		public string levelId;
		public string fileName;
	}

	[Serializable]
	public class TrackBattle {
		public string battleId;
		public string levelId;
	}

	/// <summary>
	/// The six lists serialize as one JSON object; RealTrackEventCollector posts a whole collection
	/// of this shape in one request.
	/// </summary>
	[Serializable]
	public class TrackEventCollection {
		public List<TrackEvent> events = new List<TrackEvent>();
		public List<TrackTransaction> transactions = new List<TrackTransaction>();
		public List<TrackLevelInfo> levelInfos = new List<TrackLevelInfo>();
		public List<TrackBattle> battles = new List<TrackBattle>();
		public List<TrackTurn> turns = new List<TrackTurn>();
		public List<TrackStrongbox> strongboxes = new List<TrackStrongbox>();

		/// <summary>
		/// True only when all six lists are empty; one record in any list makes it false.
		/// </summary>
		public bool IsEmpty => events.Count + transactions.Count + levelInfos.Count + battles.Count + turns.Count + strongboxes.Count == 0;

		/// <summary>
		/// Moves every entry of this collection to the end of the other one.
		/// </summary>
		public void MoveTo(TrackEventCollection other) {
			// Appends keep their order after what other already holds, so older queued records
			// stay first; the record objects are shared, not copied.
			other.events.AddRange(events);
			other.transactions.AddRange(transactions);
			other.levelInfos.AddRange(levelInfos);
			other.battles.AddRange(battles);
			other.turns.AddRange(turns);
			other.strongboxes.AddRange(strongboxes);
			Clear();
		}

		public void Clear() {
			events.Clear();
			transactions.Clear();
			levelInfos.Clear();
			battles.Clear();
			turns.Clear();
			strongboxes.Clear();
		}

		/// <summary>
		/// Pretty-printed JSON of all lists, readable in logs.
		/// </summary>
		public override string ToString() {
			return JsonUtility.ToJson(this, true);
		}
	}

	/// <summary>
	/// Every DoTrack method writes into collector.Events and then calls collector.Track.
	/// </summary>
	protected readonly ITrackEventCollector collector;
	/// <summary>
	/// Null until the first level_start is tracked, so turns before that carry a null battleId.
	/// </summary>
	private string battleId;

	protected JalrinorTrackerAdapterBase(ITrackEventCollector collector) {
		this.collector = collector;
	}

	/// <summary>
	/// The method ends without waiting a frame.
	/// </summary>
	public IEnumerator Initialize() {
		InitializeListeners();
		// This adapter is no MonoBehaviour, so the collector's endless loop runs on App.Instance.
		App.Instance.StartCoroutine(collector.Run());
		yield break;
	}

	/// <summary>
	/// Empty by default; subclasses subscribe to game events here, before the collector's loop
	/// starts.
	/// </summary>
	protected virtual void InitializeListeners() {
	}

	/// <summary>
	/// level_start (sent once the first turn is made) also records its level file and the battle
	/// that the level's turns belong to.
	/// </summary>
	protected void DoTrackEvent(TrackEvent e) {
		if (e.timestamp == 0) {
			e.timestamp = App.Timestamp;
		}
		collector.Events.events.Add(e);
		// For level_start, eventId is used as the level id and itemId as the battle id; one event
		// thus adds an events entry, a levelInfos entry and a battles entry, and later turns get
		// that battle id.
		if (e.eventName == R.level_start) {
			collector.Events.levelInfos.Add(new TrackLevelInfo {
				levelId = e.eventId,
				fileName = App.LevelManager.Info == null ? null : App.LevelManager.Info.name,
			});
			battleId = e.itemId;
			collector.Events.battles.Add(new TrackBattle { battleId = e.itemId, levelId = e.eventId });
		}
		// Called once after all additions, so the event and its level and battle records are
		// queued together.
		collector.Track();
	}

	protected void DoTrackTurn(TrackTurn turn) {
		// Ties the turn to the battle of the latest level_start.
		turn.battleId = battleId;
		turn.timestamp = App.Timestamp;
		collector.Events.turns.Add(turn);
		collector.Track();
	}

	protected void DoTrackStrongbox(TrackStrongbox strongbox) {
		strongbox.timestamp = App.Timestamp;
		collector.Events.strongboxes.Add(strongbox);
		collector.Track();
	}

	/// <summary>
	/// Spending (exploit) is always a negative delta; amount is the item's balance before the change
	/// (read without adding the item to the user).
	/// </summary>
	protected void DoTrackItem(string itemId, int delta, string eventName, string location, string spec, string group, string eventId = null) {
		// Sign is forced for exploit only: a delta of 5 or -5 both become -5; other event names
		// keep the delta as given.
		if (eventName == R.exploit) {
			delta = -Math.Abs(delta);
		}
		// Amount is the sum of Amount over every user item with this ID, minus delta; with 80 held
		// after spending 20 (delta -20) it is 80 - (-20) = 100. No matching item gives a sum of 0.
		collector.Events.transactions.Add(new TrackTransaction {
			eventName = eventName,
			eventId = eventId,
			location = location,
			group = group,
			itemId = itemId,
			spec = spec,
			amount = App.User.Items.Where(x => x.ID == itemId).Sum(x => x.Amount) - delta,
			delta = delta,
			timestamp = App.Timestamp,
		});
		collector.Track();
	}

	protected void DoTrackItemOnLevel(string itemId, int delta, string eventName, string location, string spec) {
		// Group is level and eventId is the hash of the level returned for 0, or null when there
		// is none.
		var level = App.User.GetLevelOrNull(0);
		DoTrackItem(itemId, delta, eventName, location, spec, R.level, level == null ? null : level.GetHash());
	}

	protected void DoTrackItemOnQuest(string itemId, int delta, string eventName, UserQuest quest, string location, string spec) {
		// Group is quest and eventId is the quest's ID, so quest must not be null.
		DoTrackItem(itemId, delta, eventName, location, spec, R.quest, quest.ID);
	}
}
