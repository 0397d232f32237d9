/*
 * Turns game, UI, purchase, ad, quest and strongbox events raised through App into analytics
 * records passed to the base class through DoTrackEvent, DoTrackItem*, DoTrackTurn and
 * DoTrackStrongbox. InitializeListeners is the entry point: it records a backdated loading-start
 * event, subscribes one handler per App event, then records a snapshot of the current strongbox
 * state. Handlers read App.User, App.LevelManager, App.UI and App.MapManager at the moment their
 * event fires, so every record describes the state at that instant. Several handlers share the
 * OnPopupOpened and OnPopupClosed events and each keeps only popups carrying its own component;
 * the *Transaction handlers record item balance changes next to the plain events. The nested
 * BackupTrackEventCollector keeps the collector's Events and SendQueue in two JSON files in the
 * temporary cache, reading them back on construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

public class JalrinorTrackerAdapter : JalrinorTrackerAdapterBase, ITrackerAdapter {
	/// <summary>
	/// The parameterless constructor uses the file-backed collector, so records saved earlier are
	/// read back from the cache files when the adapter is built.
	/// </summary>
	public JalrinorTrackerAdapter() : base(new BackupTrackEventCollector 	()) {
	}

	/// <summary>
	/// Lets the caller supply any collector in place of the file-backed one.
	/// </summary>
	public JalrinorTrackerAdapter(ITrackEventCollector collector) : base(collector) {
	}

	/// <summary>
	/// Calls the base initialisation first, then sends the first record before any subscription
	/// exists, so loading_start always comes ahead of every event-driven record.
	/// </summary>
	protected override void InitializeListeners() {
		base.InitializeListeners();

		// Unity's Time.time counts seconds since startup, so the timestamp is moved back to
		// roughly when loading began: with App.Timestamp 1000 and Time.time 12.6 it becomes 1000 -
		// 13 = 987.
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.loading_start,
			location = R.preloader_popup,
			group = R.loading,
            timestamp = App.Timestamp - Mathf.RoundToInt(Time.time)
        });

		App.UI.Get<PreloaderPanel>().OnButtonShow += PreloaderPanel_OnButtonShow;
		App.OnReferralObtained += OnReferralObtained;
		App.UI.Get<PreloaderPanel>().OnButtonClick += PreloaderPanel_OnPanelClick;
		App.OnTutorStepBegin += OnTutorStepBegin;
		App.OnTutorStepEnd += OnTutorStepEnd;
		// Many handlers below share OnPopupOpened and OnPopupClosed; each one checks for its own
		// popup component and returns early otherwise, so one popup produces only the records
		// meant for its type.
		App.OnPopupOpened += OnStartPopupOpened;
		App.OnPopupClosed += OnStartPopupClosed;
		App.OnPopupStartPlay += OnPopupStartPlay;
		App.OnLevelBegin += OnLevelBegin;
		App.OnLevelClose += OnLevelClose;
		App.OnSettingsOpened += OnSettingsOpened;
		App.OnSettingsMusicTap += OnSettingsMusicTap;
		App.OnSettingsSoundsTap += OnSettingsSoundsTap;
		App.OnSettingsExitTap += OnSettingsExitTap;
		App.OnSettingsLanguageChange += OnSettingsLanguageChange;
		App.OnPopupOpened += OnExitPopupOpened;
		App.OnPopupClosed += OnExitPopupClosed;
		App.OnPopupOpened += OnLosePopupOpened;
		App.OnPopupClosed += OnLosePopupClosed;
		App.OnLevelHammerUsed += OnLevelHammerUsed;
		App.OnQuestChange += OnQuestChange;
		App.OnPopupOpened += OnQuestPopupOpened;
		App.OnPopupClosed += OnQuestPopupClosed;
		App.OnDecorRestoreBegin += OnDecorRestoreBegin;
		App.OnDecorRestoreComplete += OnDecorRestoreComplete;
		App.OnPopupOpened += OnBankPopupOpened;
		App.OnPopupClosed += OnBankPopupClosed;
		App.OnPopupOpened += OnOfferPopupOpened;
		App.OnPurchaseBegin += OnPurchaseBegin;
		App.OnPurchaseFailed += OnPurchaseFailed;
		App.OnPurchaseReal += OnPurchaseReal;
		App.OnPopupOpened += OnLivePopupOpened;
		App.OnPopupClosed += OnLivePopupClosed;
		App.OnLifesSent += OnLifesSent;
		App.OnLifesRequested += OnLifesRequested;
		// This lambda drops the event argument; like the purchase lambda further down, it is not
		// stored anywhere, so it cannot be removed later with -=.
		App.OnFacebookConnected += _ => OnFacebookConnected();
		App.OnPopupOpened += OnRateGamePopupOpened;
		App.OnPopupClosed += OnRateGamePopupClosed;
		App.OnAdStart += OnAdStart;
		App.OnAdResult += OnAdResult;
		App.OnAdReady += OnAdReady;
		App.OnPopupOpened += OnDailyPopupOpened;
		App.OnDayReward += OnDayReward;
		// From here on the subscriptions record item transactions (coins, lives, cheese, boosters)
		// next to the events subscribed above, so several App events reach two handlers each.
		App.OnLevelBegin += OnLevelBeginTransaction;
		// Both the real-money purchase event and the plain purchase event feed the same
		// transaction handler; the lambda drops the store Product argument.
		App.OnPurchaseReal += (product, _) => OnPurchaseTransaction(product);
		App.OnPurchase += OnPurchaseTransaction;
		App.OnLevelClose += OnLevelCloseTransaction;
		App.OnQuestChange += OnQuestChangeTransaction;
		// Three handlers listen on quest changes; each checks the quest state and day flags
		// itself, so a single change can produce several records.
		App.OnQuestChange += OnDayEndTransaction;
		App.OnQuestChange += OnDayMidpointTransaction;
		App.OnLifesReceived += OnLifesReceivedTransaction;
		App.OnPresent += OnPresentTransaction;
		App.OnAdResult += OnAdRewardTransaction;
		App.OnDayReward += OnDayRewardTransaction;
		App.OnTutorAward += OnTutorAwardTransaction;
		App.OnFacebookConnectReward += OnFacebookConnectRewardTransaction;
		App.OnStrongboxCoinAwarded += OnStrongboxCoinAwardedTransaction;
		App.OnStrongboxBought += OnStrongboxBoughtTransaction;
		App.OnLevelTurnSwap += OnLevelTurnSwap;
		App.OnLevelTurnActivate += OnLevelTurnActivate;
		App.OnStrongboxStateChanged += OnStrongboxStateChanged;

		// Records a strongbox snapshot at start-up with state R.current; later changes are
		// recorded with R.change by OnStrongboxStateChanged.
		DoTrackStrongbox(new JalrinorTrackerAdapterBase.TrackStrongbox {
			spec = GetStrongboxSpec(),
			status = GetStrongboxStatus(),
			state = R.current,
		});
	}

	private void PreloaderPanel_OnButtonShow() {
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.loading_complete,
			location = R.preloader_popup,
			group = R.loading,
		});
	}

	private void OnReferralObtained() {
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.push,
			group = R.push,
			location = R.onesignal,
			spec = App.NotificationsManager.Referral,
		});
	}

	private void PreloaderPanel_OnPanelClick() {
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.game_start,
			location = R.preloader_popup,
			group = R.loading,
		});
	}

	/// <summary>
	/// Triggers that TriggerManager does not know are skipped. The cast inside Any needs every
	/// trigger event to be a TriggerEvent, otherwise it throws InvalidCastException. For level
	/// tutorials itemId is the next level number (Progress 4 gives "5"); for popup tutorials it is
	/// the name of the topmost popup.
	/// </summary>
	private void OnTutorStepBegin(string triggerId) {

		if (App.TriggerManager.GetTrigger(triggerId) == null) return; // a tip (ShowTip), not a step
		var isPopupTutorial = App.TriggerManager.GetTrigger(triggerId).Events.Any(e => ((TriggerEvent) e).Event == TriggerEvent.EventType.OnPopup);
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.tutorial_step_start,
			eventId = triggerId,
			group = R.tutorial,
			location = !isPopupTutorial ? R.level : R.dialog,
			itemId =  !isPopupTutorial ? ( App.User.Progress + 1).ToString() : App.UI.GetTopmostPopup().name,
		});
	}

	/// <summary>
	/// Same as OnTutorStepBegin, with the completion event name, so start and complete records
	/// carry matching location and itemId for the same trigger.
	/// </summary>
	private void OnTutorStepEnd(string triggerId) {

		if (App.TriggerManager.GetTrigger(triggerId) == null) return; // a tip (ShowTip), not a step
		var isPopupTutorial = App.TriggerManager.GetTrigger(triggerId).Events.Any(e => ((TriggerEvent) e).Event == TriggerEvent.EventType.OnPopup);
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.tutorial_step_complete,
			eventId = triggerId,
			group = R.tutorial,
			location = !isPopupTutorial ? R.level : R.dialog,
			itemId =  !isPopupTutorial ? ( App.User.Progress + 1).ToString() : App.UI.GetTopmostPopup().name,
		});
	}

	/// <summary>
	/// Returns null when no level exists at the given offset from the user's current level; offset
	/// 0 is the current one.
	/// </summary>
	private string GetLevelHash(int indexOffset = 0) {
		return App.User.GetLevelOrNull(indexOffset) == null ? null : App.User.GetLevelOrNull(indexOffset).GetHash();
	}

	/// <summary>
	/// Every StartPopup source must have a case here; any other value throws
	/// InvalidOperationException, which would stop the popup open or close handler that called it.
	/// </summary>
	private static string GetStartPopupLocation(StartPopup popup) {
		switch(popup.Source) {
			case StartPopup.SourceEnum.LifePopup: return R.live;
			case StartPopup.SourceEnum.Map: return R.map;
			case StartPopup.SourceEnum.QuestsPopup: return R.quest;
			case StartPopup.SourceEnum.LosePopup: return R.lose_popup;
		}
		throw new InvalidOperationException("invalid start popup source: " + popup.Source);
	}

	/// <summary>
	/// The level hash comes straight from GetLevelOrNull(0) and is null when there is no current
	/// level.
	/// </summary>
	private void OnStartPopupOpened(BasePopup x) {
		var popup = x.GetComponent<StartPopup>();
		if (popup == null) {
			return;
		}
		var level = App.User.GetLevelOrNull(0);
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.play_popup_open,
			eventId = level == null ? null : level.GetHash(),
			group = R.level,
			location = GetStartPopupLocation(popup),
		});
	}

	private void OnStartPopupClosed(BasePopup x) {
		var popup = x.GetComponent<StartPopup>();
		if (popup == null) {
			return;
		}
		var level = App.User.GetLevelOrNull(0);
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.play_popup_close,
			eventId = level == null ? null : level.GetHash(),
			group = R.level,
			location = GetStartPopupLocation(popup),
		});
	}

	/// <summary>
	/// Tests each flag of the Boosters bit mask in the fixed order 1, 2, 3. Booster_1 | Booster_3
	/// gives "Booster_1,Booster_3", and no flags gives an empty string.
	/// </summary>
	private static string GetBoosters(OpenLevelOptions x) {
		var boosters = new List<OpenLevelOptions.Booster>();
		if ((x.Boosters & OpenLevelOptions.Booster.Booster_1) != 0) {
			boosters.Add(OpenLevelOptions.Booster.Booster_1);
		}
		if ((x.Boosters & OpenLevelOptions.Booster.Booster_2) != 0) {
			boosters.Add(OpenLevelOptions.Booster.Booster_2);
		}
		if ((x.Boosters & OpenLevelOptions.Booster.Booster_3) != 0) {
			boosters.Add(OpenLevelOptions.Booster.Booster_3);
		}
		return string.Join(",", boosters.Select(b => b.ToString()).ToArray());
	}

	/// <summary>
	/// Records the Play tap on the start popup along with the boosters chosen in the options it
	/// passes.
	/// </summary>
	private void OnPopupStartPlay(OpenLevelOptions x) {
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.play_popup_play,
			eventId = GetLevelHash(0),
			location = R.play_popup,
			group = R.level,
			spec = GetBoosters(x),
		});
	}

	/// <summary>
	/// GameGUID identifies this play session; the level_complete, exit and loss records carry the
	/// same value, so they can be matched to this start.
	/// </summary>
	private void OnLevelBegin() {
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.level_start,
			eventId = GetLevelHash(0),
			location = R.play_popup,
			group = R.level,
			itemId = App.LevelManager.GameGUID.ToString(),
			spec = GetBoosters(App.LevelManager.Options),
		});
	}

	/// <summary>
	/// The close mode sets both values: Win gives delta 1 and takes the hash from offset -1, Exit
	/// gives delta -1 with offset 0, and any other mode such as Lose keeps delta 0 and offset 0.
	/// </summary>
	private void OnLevelClose() {
		int delta = 0;
		int indexOffset = 0;
		if (App.LevelManager.Mode == LevelManager.CloseMode.Win) {
			delta = 1;
			indexOffset = -1;
		} else if (App.LevelManager.Mode == LevelManager.CloseMode.Exit) {
			delta = -1;
		}

		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.level_complete,
			eventId = GetLevelHash(indexOffset),
			itemId = App.LevelManager.GameGUID.ToString(),
			location = R.level,
			group = R.level,
			delta = delta,
		});
	}

	/// <summary>
	/// The location is map_settings while the map is active and level_settings otherwise; the same
	/// rule is used by the music, sound and language handlers.
	/// </summary>
	private void OnSettingsOpened() {
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.settings_start,
			eventId = GetLevelHash(),
			location = !App.MapManager.IsActive ? R.level_settings : R.map_settings,
			group = R.level,
		});
	}

	/// <summary>
	/// Reads EnableMusic when the tap is handled: true gives amount 0 and delta +1, false gives
	/// amount 1 and delta -1.
	/// </summary>
	private void OnSettingsMusicTap() {
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.music,
			eventId = GetLevelHash(),
			location = !App.MapManager.IsActive ? R.level_settings : R.map_settings,
			group = R.level,
			amount = App.Config.EnableMusic ? 0 : 1,
			delta = !App.Config.EnableMusic ? -1 : +1,
		});
	}

	/// <summary>
	/// Same mapping as the music handler, applied to EnableSounds.
	/// </summary>
	private void OnSettingsSoundsTap() {
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.sound,
			eventId = GetLevelHash(),
			location = !App.MapManager.IsActive ? R.level_settings : R.map_settings,
			group = R.level,
			amount = App.Config.EnableSounds ? 0 : 1,
			delta = !App.Config.EnableSounds ? -1 : +1,
		});
	}

	/// <summary>
	/// Always records level_settings as the location, whatever screen is active.
	/// </summary>
	private void OnSettingsExitTap() {
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.level_exit_tap,
			eventId = GetLevelHash(),
			location = R.level_settings,
			group = R.level,
		});
	}

	/// <summary>
	/// spec joins both locales with a slash, for example "en/de".
	/// </summary>
	private void OnSettingsLanguageChange(string prevLocale, string currentLocale) {
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.locale,
			eventId = GetLevelHash(),
			location = !App.MapManager.IsActive ? R.level_settings : R.map_settings,
			group = R.level,
			spec = prevLocale + "/" + currentLocale,
		});
	}

	private void OnExitPopupOpened(BasePopup x) {
		var popup = x.GetComponent<ExitPopup>();
		if (popup == null) {
			return;
		}
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.level_exit_popup_open,
			eventId = GetLevelHash(),
			itemId = App.LevelManager.GameGUID.ToString(),
			location = R.exit_popup,
			group = R.level,
		});
	}

	/// <summary>
	/// A true Result on the exit popup is recorded as level_exit, and anything else as a plain
	/// close.
	/// </summary>
	private void OnExitPopupClosed(BasePopup x) {
		var popup = x.GetComponent<ExitPopup>();
		if (popup == null) {
			return;
		}
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = !popup.Result ? R.level_exit_popup_close : R.level_exit,
			eventId = GetLevelHash(),
			itemId = App.LevelManager.GameGUID.ToString(),
			location = R.exit_popup,
			group = R.level,
		});
	}

	private void OnLosePopupOpened(BasePopup x) {
		var popup = x.GetComponent<LosePopup>();
		if (popup == null) {
			return;
		}
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.loss_popup_open,
			eventId = GetLevelHash(),
			itemId = App.LevelManager.GameGUID.ToString(),
			location = R.exit_popup,
			amount = App.User.NumCoins,
			group = R.level,
		});
	}

	/// <summary>
	/// Only the Continue result counts as buying more moves; every other result is recorded as a
	/// plain close.
	/// </summary>
	private void OnLosePopupClosed(BasePopup x) {
		var popup = x.GetComponent<LosePopup>();
		if (popup == null) {
			return;
		}
		bool isMoreMoves = popup.Result == LosePopup.LosePopupResult.Continue;
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = !isMoreMoves ? R.loss_popup_close : R.loss_more_moves,
			eventId = GetLevelHash(),
			itemId = App.LevelManager.GameGUID.ToString(),
			location = R.exit_popup,
			group = R.level,
		});
	}

	/// <summary>
	/// Records one hammer used (-1) inside a level, with an empty context.
	/// </summary>
	private void OnLevelHammerUsed() {
		DoTrackItemOnLevel("Booster_Hammer", -1, R.exploit, R.level, string.Empty);
	}

	/// <summary>
	/// Only Started and Completed quests are recorded. A started quest has delta 0; a completed one
	/// has delta equal to its Cost. amount is the cheese count read when the event fires.
	/// </summary>
	private void OnQuestChange(UserQuest quest) {
		int delta = quest.State == UserQuest.QuestState.Started ? 0 : quest.Cost;
		int amount = App.User.NumCheese;
		if (quest.State == UserQuest.QuestState.Started || quest.State == UserQuest.QuestState.Completed) {
			DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
				eventName = quest.State == UserQuest.QuestState.Started ? R.quest_available : R.quest_complete,
				eventId = quest.ID,
				location = R.map,
				group = R.quest,
				amount = amount,
				delta = delta,
			});
		}
	}

	private void OnQuestPopupOpened(BasePopup x) {
		var popup = x.GetComponent<DeskPopup>();
		if (popup == null) {
			return;
		}
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.quest_popup_open,
			location = R.map,
			group = R.quest,
		});
	}

	private void OnQuestPopupClosed(BasePopup x) {
		var popup = x.GetComponent<DeskPopup>();
		if (popup == null) {
			return;
		}
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.quest_popup_close,
			location = R.map,
			group = R.quest,
		});
	}

	/// <summary>
	/// itemId is the decor identifier passed in by the event.
	/// </summary>
	private void OnDecorRestoreBegin(string x) {
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.quest_build_start,
			location = R.build_popup,
			group = R.quest,
			itemId = x,
		});
	}

	/// <summary>
	/// spec lists the build panel's sequence states joined by ", ", and delta is the decor's State
	/// plus one (State 2 gives 3). GetDecorOrNull returning null would throw NullReferenceException
	/// here.
	/// </summary>
	private void OnDecorRestoreComplete(string x) {
		string[] stateNames = App.UI.Get<BuildPanel>().Sequence.Select(state => state.ToString()).ToArray();
		int delta = App.User.GetDecorOrNull(x).State + 1;
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.quest_build_complete,
			location = R.build_popup,
			group = R.quest,
			itemId = x,
			delta = delta,
			spec = string.Join(", ", stateNames),
		});
	}

	/// <summary>
	/// Checks in a fixed order, so if several popups are shown the first match wins: start popup,
	/// life popup, lose popup, then level when the map is inactive, and map otherwise.
	/// </summary>
	private string GetCurrentBankState() {
		if (App.UI.Get<StartPopup>().IsShow) {
			return R.play_popup;
		} else if (App.UI.Get<LifePopup>().IsShow) {
			return R.live_popup;
		} else if (App.UI.Get<LosePopup>().IsShow) {
			return R.loss_popup;
		} else if (!App.MapManager.IsActive) {
			return R.level;
		} else {
			return R.map;
		}
	}

	private void OnBankPopupOpened(BasePopup x) {
		var popup = x.GetComponent<BankPopup>();
		if (popup == null) {
			return;
		}
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.bank_open,
			group = R.purchase,
			location = GetCurrentBankState(),
			amount = App.User.NumCoins,
		});
	}

	private void OnBankPopupClosed(BasePopup x) {
		var popup = x.GetComponent<BankPopup>();
		if (popup == null) {
			return;
		}
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.bank_close,
			group = R.purchase,
			location = GetCurrentBankState(),
			amount = App.User.NumCoins,
		});
	}

	/// <summary>
	/// Location is R.auto for offers opened automatically and R.map otherwise; spec holds the
	/// current level hash, or null when there is none.
	/// </summary>
	private void OnOfferPopupOpened(BasePopup x) {
		var popup = x.GetComponent<OfferPopupBase>();
		if (popup == null) {
			return;
		}
		var location = !popup.IsAutoOpened ? R.map : R.auto;
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.offer_open,
			group = R.purchase,
			location = location,
			amount = App.User.NumCoins,
			eventId = popup.Offer.GetInfo().Product.ID,
			itemId = popup.Offer.Condition,
			spec = GetLevelHash(),
		});
	}

	/// <summary>
	/// Products without a StoreID are not recorded here. The location is R.bank when the bank is
	/// the topmost popup and R.offer otherwise.
	/// </summary>
	private void OnPurchaseBegin(AppProduct x) {
		if (x.StoreID == null) {
			return;
		}
		string storeName = App.UI.GetTopmostPopup().GetComponent<BankPopup>() == null ? R.offer : R.bank;
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.pay_tap,
			eventId = x.ID,
			group = R.purchase,
			location = storeName,
			amount = App.User.NumCoins,
		});
	}

	private void OnPurchaseFailed(AppProduct x, string error) {
		if (x.StoreID == null) {
			return;
		}
		// Same StoreID filter and location rule as OnPurchaseBegin; the error text goes into spec.
		string storeName = App.UI.GetTopmostPopup().GetComponent<BankPopup>() == null ? R.offer : R.bank;
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.purchase_failure,
			eventId = x.ID,
			group = R.purchase,
			location = storeName,
			spec = error,
		});
	}

	/// <summary>
	/// No StoreID filter is applied here. amount subtracts the coin reward from the current
	/// balance: 1500 coins with one Coin item of 500 gives amount 1000 and delta 500.
	/// </summary>
	private void OnPurchaseReal(AppProduct x, Product y) {
		string storeName = App.UI.GetTopmostPopup().GetComponent<BankPopup>() == null ? R.offer : R.bank;
		int coinReward = x.Items.Where(i => i.ID == "Coin").Sum(i => i.Amount);
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.purchase_success,
			eventId = x.ID,
			group = R.purchase,
			location = storeName,
			amount = App.User.NumCoins - coinReward,
			itemId = y.transactionID,
			spec = GetLevelHash(),
			delta = coinReward,
		});
	}

	/// <summary>
	/// Sources other than the three listed leave the location as an empty string.
	/// </summary>
	private void OnLivePopupOpened(BasePopup x) {
		var popup = x.GetComponent<LifePopup>();
		if (popup == null) {
			return;
		}
		string locationName = "";
		if (popup.Source == LifePopup.SourceEnum.LivePanel) {
			locationName = R.live;
		}
		if (popup.Source == LifePopup.SourceEnum.PlayPanel) {
			locationName = R.map;
		}
		if (popup.Source == LifePopup.SourceEnum.QuestsPopup) {
			locationName = R.quest_popup;
		}
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.live_popup_open,
			location = locationName,
			group = R.live,
			amount = App.User.NumLifes,
		});
	}

	private void OnLivePopupClosed(BasePopup x) {
		var popup = x.GetComponent<LifePopup>();
		if (popup == null) {
			return;
		}
		string locationName = "";
		if (popup.Source == LifePopup.SourceEnum.LivePanel) {
			locationName = R.live;
		}
		if (popup.Source == LifePopup.SourceEnum.PlayPanel) {
			locationName = R.map;
		}
		if (popup.Source == LifePopup.SourceEnum.QuestsPopup) {
			locationName = R.quest_popup;
		}
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.live_popup_close,
			location = locationName,
			group = R.live,
			amount = App.User.NumLifes,
		});
	}

	/// <summary>
	/// Picks the location from the type of the topmost popup: the quest desk, the life popup, or
	/// the map for anything else.
	/// </summary>
	private string GetLifeLocation() {
		UIBase.UIPopup popup = App.UI.GetTopmostPopup();
		if (popup as DeskPopup != null) {
			return R.quest_popup;
		}
		if (popup as LifePopup != null) {
			return R.live_popup;
		}
		return R.map;
	}

	private void OnLifesSent() {
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.live_send,
			location = GetLifeLocation(),
			group = R.live,
			amount = App.User.NumLifes,
		});
	}

	private void OnLifesRequested() {
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.live_request,
			location = GetLifeLocation(),
			group = R.live,
			amount = App.User.NumLifes,
		});
	}

	private void OnFacebookConnected() {
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.facebook,
			location = R.preloader_popup,
			group = R.facebook,
		});
	}

	/// <summary>
	/// eventId is the raw Progress value, not the next level number used by the tutorial records.
	/// </summary>
	private void OnRateGamePopupOpened(BasePopup x) {
		var popup = x.GetComponent<RateGamePopup>();
		if (popup == null) {
			return;
		}
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			location = R.rating_popup,
			group = R.rating,
			eventName = R.rating_start,
			eventId = App.User.Progress.ToString(),
		});
	}

	/// <summary>
	/// Closing counts only when the user tapped rate; any other close records nothing.
	/// </summary>
	private void OnRateGamePopupClosed(BasePopup x) {
		var popup = x.GetComponent<RateGamePopup>();
		if (popup == null) {
			return;
		}
		if (!popup.IsRateClick) {
			return;
		}
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			location = R.rating_popup,
			group = R.rating,
			eventName = R.rating_initiated,
			eventId = App.User.Progress.ToString(),
		});
	}

	/// <summary>
	/// The three ad handlers share one record shape: progress, placement string and the placement's
	/// condition key.
	/// </summary>
	private void OnAdReady(AdPlacement placement) {
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.ads_view_initiated,
			group = R.ads,
			eventId = App.User.Progress.ToString(),
			location = AdManager.PlacementToString(placement),
			itemId = GetConditionKey(placement),
		});
	}

	private void OnAdStart(AdPlacement placement) {
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.ads_view,
			group = R.ads,
			eventId = App.User.Progress.ToString(),
			location = AdManager.PlacementToString(placement),
			itemId = GetConditionKey(placement),
		});
	}

	/// <summary>
	/// Maps each known result subtype to a spec value; any other subtype throws
	/// InvalidOperationException before anything is recorded.
	/// </summary>
	private void OnAdResult(AdResult adResult) {
		string result;
		if (adResult is NoRewardAdResult) {
			result = R.no_reward;
		} else if (adResult is NoVideoAdResult) {
			result = R.no_video;
		} else if (adResult is VideoInProgressAdResult) {
			result = R.error;
		} else if (adResult is RewardAdResult) {
			result = R.reward;
		} else {
			throw new InvalidOperationException("Unespected ad result: " + adResult);
		}
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			eventName = R.ads_view_complete,
			group = R.ads,
			eventId = App.User.Progress.ToString(),
			location = AdManager.PlacementToString(adResult.Placement),
			spec = result,
			itemId = GetConditionKey(adResult.Placement),
		});
	}

	/// <summary>
	/// Returns the ConditionKey of the first advertisement entry whose Placement matches the
	/// placement's string, or null when none matches.
	/// </summary>
	private string GetConditionKey(AdPlacement placement) {
		string strPlacement = AdManager.PlacementToString(placement);
		return (from x in App.Data.Advertices where x.Placement == strPlacement select x.ConditionKey)
				.FirstOrDefault();
	}

	private void OnDailyPopupOpened(BasePopup x) {
		var popup = x.GetComponent<DailyPopup>();
		if (popup == null) {
			return;
		}
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			location = R.daily_bonus_popup,
			group = R.reward,
			eventName = R.daily_bonus_initiated,
			eventId = App.User.Progress.ToString(),
		});
	}

	/// <summary>
	/// The reward list is not part of this record; OnDayRewardTransaction records its items.
	/// </summary>
	private void OnDayReward(List<Quantity> reward) {
		DoTrackEvent(new JalrinorTrackerAdapterBase.TrackEvent {
			location = R.daily_bonus_popup,
			group = R.reward,
			eventName = R.daily_bonus_claim,
			eventId = App.User.Progress.ToString(),
		});
	}

	/// <summary>
	/// Uses the same three flag tests as GetBoosters and records one -1 exploit per selected
	/// booster, located at the play popup.
	/// </summary>
	private void OnLevelBeginTransaction() {
		var result = new List<OpenLevelOptions.Booster>();
		OpenLevelOptions.Booster options = App.LevelManager.Options.Boosters;
		if ((options & OpenLevelOptions.Booster.Booster_1) != 0) {
			result.Add(OpenLevelOptions.Booster.Booster_1);
		}
		if ((options & OpenLevelOptions.Booster.Booster_2) != 0) {
			result.Add(OpenLevelOptions.Booster.Booster_2);
		}
		if ((options & OpenLevelOptions.Booster.Booster_3) != 0) {
			result.Add(OpenLevelOptions.Booster.Booster_3);
		}
		foreach (OpenLevelOptions.Booster booster in result) {
			DoTrackItemOnLevel(booster.ToString(), -1, R.exploit, R.play_popup, null);
		}
	}

	/// <summary>
	/// The location is chosen by fixed priority: bank, life, lose, start and offer popups, then map
	/// or level. A non-zero Coins value is recorded as spent (negated), and each product item as
	/// received: Coins 900 with Hammer x3 gives Coin -900 and Hammer +3.
	/// </summary>
	private void OnPurchaseTransaction(AppProduct product) {
		string location;
		if (App.UI.Get<BankPopup>().IsShow) {
			location = R.bank_popup;
		} else if (App.UI.Get<LifePopup>().IsShow) {
			location = R.live_popup;
		} else if (App.UI.Get<LosePopup>().IsShow) {
			location = R.loss_popup;
		} else if (App.UI.Get<StartPopup>().IsShow) {
			location = R.play_popup;
		} else if (App.UI.Get<OfferPopup>().IsShow) {
			location = R.offer_popup;
		} else if (App.MapManager.IsActive) {
			location = R.map;
		} else {
			location = R.level;
		}
		if (product.Coins != 0) {
			DoTrackItemOnLevel("Coin", -product.Coins, R.exploit, location, product.ID);
		}
		foreach (var quantity in product.Items) {
			DoTrackItemOnLevel(quantity.ID, quantity.Amount, R.purchase, location, product.ID);
		}
	}

	/// <summary>
	/// A win records one cheese and the level's coin reward and returns. Otherwise one life is
	/// spent, located by close mode; a mode other than Lose or Exit leaves the location empty.
	/// </summary>
	private void OnLevelCloseTransaction() {
		if (App.LevelManager.Mode == LevelManager.CloseMode.Win) {
			DoTrackItemOnLevel("Cheese", 1, R.receive, R.level, R.level_completion);
			DoTrackItemOnLevel("Coin", App.LevelManager.CoinsReward, R.receive, R.level, R.level_completion);
			return;
		}
		string location = string.Empty;
		if (App.LevelManager.Mode == LevelManager.CloseMode.Lose) {
			location = R.level_failure_popup;
		} else if (App.LevelManager.Mode == LevelManager.CloseMode.Exit) {
			location = R.level_exit_popup;
		}
		DoTrackItemOnLevel("Life", -1, R.exploit, location, null);
	}

	/// <summary>
	/// Completing a quest spends its Cost in cheese.
	/// </summary>
	private void OnQuestChangeTransaction(UserQuest q) {
		if (q.State != UserQuest.QuestState.Completed) {
			return;
		}
		DoTrackItemOnQuest("Cheese", q.Cost, R.exploit, q, R.quest_popup, null);
	}

	/// <summary>
	/// Records each reward item only for completed quests flagged as day end; the midpoint handler
	/// below does the same for the midpoint flag.
	/// </summary>
	private void OnDayEndTransaction(UserQuest q) {
		if (q.State != UserQuest.QuestState.Completed || !q.IsDayEnd) {
			return;
		}
		foreach (var reward in q.Reward) {
			DoTrackItemOnQuest(reward.ID, reward.Amount, R.receive, q, R.quest_popup, R.day_complete);
		}
	}

	private void OnDayMidpointTransaction(UserQuest q) {
		if (q.State != UserQuest.QuestState.Completed || !q.IsDayMidpoint) {
			return;
		}
		foreach (var reward in q.Reward) {
			DoTrackItemOnQuest(reward.ID, reward.Amount, R.receive, q, R.quest_popup, R.day_midpoint);
		}
	}

	private void OnLifesReceivedTransaction(int delta) {
		DoTrackItemOnLevel("Life", delta, R.receive, R.live_popup, null);
	}

	/// <summary>
	/// Each known present has a fixed coin amount and context; an unknown value throws
	/// InvalidOperationException.
	/// </summary>
	private void OnPresentTransaction(UserPresent present) {
		int coins;
		string context;
		switch (present) {
			case UserPresent.Initial1000: coins = 1000; context = R.initial_1000; break;
			case UserPresent.DayComplete3000: coins = 3000; context = R.day_complete_3000; break;
			default: throw new InvalidOperationException("Unknown present: " + present);
		}
		DoTrackItemOnLevel("Coin", coins, R.receive, null, context);
	}

	/// <summary>
	/// Only rewarded ad results grant items. The record uses the ad placement string as its
	/// location and R.ads as its group.
	/// </summary>
	private void OnAdRewardTransaction(AdResult adResult) {
		var rewardResult = adResult as RewardAdResult;
		if (rewardResult == null) {
			return;
		}
		DoTrackItem(rewardResult.Item.ID, rewardResult.Item.Amount, R.receive, AdManager.PlacementToString(rewardResult.Placement), string.Empty,
			R.ads);
	}

	/// <summary>
	/// The context joins the daily day and preset with a semicolon, for example "3;2".
	/// </summary>
	private void OnDayRewardTransaction(List<Quantity> reward) {
		foreach (var r in reward) {
			DoTrackItem(r.ID, r.Amount, R.receive, R.daily_bonus_popup, App.User.DailyDay + ";" + App.User.DailyPreset,
				R.reward);
		}
	}

	private void OnTutorAwardTransaction(Quantity reward) {
		DoTrackItemOnLevel(reward.ID, reward.Amount, R.receive, R.level, R.tutorial);
	}

	private void OnFacebookConnectRewardTransaction(List<Quantity> reward) {
		foreach (var r in reward) {
			DoTrackItemOnLevel(r.ID, r.Amount, R.receive, string.Empty, R.fb_connect);
		}
	}

	private void OnStrongboxCoinAwardedTransaction(int amount) {
		DoTrackItemOnLevel("StrongboxCoin", amount, R.receive, null, null);
	}

	/// <summary>
	/// Buying the strongbox records the same amount twice: coins received and strongbox coins
	/// spent.
	/// </summary>
	private void OnStrongboxBoughtTransaction(int amount) {
		DoTrackItemOnLevel("Coin", amount, R.purchase, string.Empty, R.strongbox);
		DoTrackItemOnLevel("StrongboxCoin", -amount, R.exploit, string.Empty, R.strongbox);
	}

	/// <summary>
	/// goals lists the remaining target amounts in order, for example "3,0,12". The tutorial flag
	/// is evaluated for the next level and the next turn number. Object types are null when the
	/// cell's Solid tests false; a combination is null when its match is null or has no Result.
	/// </summary>
	private void OnLevelTurnSwap(Cell c1, Cell c2, CellMatch m1, CellMatch m2) {
		try {
			string[] goals = (from x in App.LevelManager.GetTargetRest()
				select x.amount.ToString())
				.ToArray();
			string goalsText = string.Join(",", goals);
			DoTrackTurn(new JalrinorTrackerAdapterBase.TrackTurn {
				startingCoords = c1.X + "," + c1.Y,
				objectType1 = !c2.Solid ? null : c2.Solid.Type + "_" + c2.Solid.Counter,
				finishCoords = c2.X + "," + c2.Y,
				objectType2 = !c1.Solid ? null : c1.Solid.Type + "_" + c1.Solid.Counter,
				tutorial = App.TrackManager.IsTutorial(App.User.Progress + 1, App.LevelManager.TurnsTotal + 1) ? 1 : 0,
				goals = goalsText,
				combination1 = m1 == null || !m1.Result.HasValue ? null : m1.Result + "_" + m1.ResultCounter,
				combination2 = m2 == null || !m2.Result.HasValue ? null : m2.Result + "_" + m2.ResultCounter,
			});
		} finally {
		}
	}

	/// <summary>
	/// Start and finish coordinates are the same cell. c.Solid is read without a check, so the
	/// activated cell must hold a solid.
	/// </summary>
	private void OnLevelTurnActivate(Cell c) {
		string[] goals = (from x in App.LevelManager.GetTargetRest()
			select x.amount.ToString())
			.ToArray();
		string goalsText = string.Join(",", goals);
		DoTrackTurn(new JalrinorTrackerAdapterBase.TrackTurn {
			startingCoords = c.X + "," + c.Y,
			finishCoords = c.X + "," + c.Y,
			objectType1 = c.Solid.Type + "_" + c.Solid.Counter,
			tutorial = App.TrackManager.IsTutorial(App.User.Progress + 1, App.LevelManager.TurnsTotal + 1) ? 1 : 0,
			goals = goalsText,
		});
	}

	private void OnStrongboxStateChanged() {
		DoTrackStrongbox(new JalrinorTrackerAdapterBase.TrackStrongbox {
			state = R.change,
			status = GetStrongboxStatus(),
			spec = GetStrongboxSpec(),
		});
	}

	/// <summary>
	/// Only the Open state counts as open; every other state is reported as closed.
	/// </summary>
	private string GetStrongboxStatus() {
		return App.User.StrongboxState != StrongboxManager.State.Open ? R.closed : R.open;
	}

	/// <summary>
	/// In the Open state the coin count is compared with the settings thresholds: with min 100 and
	/// max 500, 50 gives not_enough_coins, 300 gives enough_coins and 500 gives max_coins. Unlisted
	/// states throw InvalidOperationException.
	/// </summary>
	private string GetStrongboxSpec() {
		switch (App.User.StrongboxState) {
			case StrongboxManager.State.Disabled: return R.disabled;
			case StrongboxManager.State.Missed: return R.missed;
			case StrongboxManager.State.Bought: return R.bought;
			case StrongboxManager.State.Open:
				if (App.User.NumStrongboxCoins < App.Data.Setting.StrongboxMinCoins) {
					return R.not_enough_coins;
				} else if (App.User.NumStrongboxCoins < App.Data.Setting.StrongboxMaxCoins) {
					return R.enough_coins;
				} else {
					return R.max_coins;
				}
		}
		throw new InvalidOperationException("unknown strongbox state: " + App.User.StrongboxState);
	}

	/// <summary>
	/// Keeps the collector's Events and SendQueue in two JSON files, so records that are not yet
	/// sent survive a restart of the app.
	/// </summary>
	public class BackupTrackEventCollector : RealTrackEventCollector {
		private readonly string eventsFilePath;
		private readonly string queueFilePath;

		/// <summary>
		/// Both paths must be set before ReadFromFile runs, because reading and the write that
		/// follows it use them.
		/// </summary>
		public BackupTrackEventCollector() {
			eventsFilePath = Path.Combine(Application.temporaryCachePath, "metrics.json");
			queueFilePath = Path.Combine(Application.temporaryCachePath, "metrics_queue.json");
			ReadFromFile();
		}

		/// <summary>
		/// Saves to disk after every queueing step, so both files match the lists in memory.
		/// </summary>
		protected override void QueueEvents() {
			base.QueueEvents();
			WriteToFile();
		}
		
		/// <summary>
		/// Replaces the base Track behaviour: it only writes both lists to disk.
		/// </summary>
		public override void Track() {
			WriteToFile();
		}

		/// <summary>
		/// FromJsonOverwrite fills the existing Events and SendQueue objects in place. QueueEvents
		/// runs afterwards, and through the override it writes the files back. Any exception is
		/// logged, keeping whatever was already loaded.
		/// </summary>
		private void ReadFromFile() {
			try {
				if (File.Exists(eventsFilePath)) {
					JsonUtility.FromJsonOverwrite(File.ReadAllText(eventsFilePath), Events);
				}
				if (File.Exists(queueFilePath)) {
					JsonUtility.FromJsonOverwrite(File.ReadAllText(queueFilePath), SendQueue);
				}
				QueueEvents();
			} catch (Exception exception) {
				App.Log(this, "Error while read: {0}", exception.Message);
			}
		}

		/// <summary>
		/// The two writes are separate, so a failure on the second leaves the first file updated;
		/// errors are logged by message only.
		/// </summary>
		private void WriteToFile() {
			try {
				File.WriteAllText(eventsFilePath, JsonUtility.ToJson(Events));
				File.WriteAllText(queueFilePath, JsonUtility.ToJson(SendQueue));
			} catch (Exception exception) {
				App.Log(this, "Error while write: {0}", exception.Message);
			}
		}

		
	}
	

}
