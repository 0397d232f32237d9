/*
 * Acts as the game's central singleton. It holds the static hooks that components raise and
 * subscribe to, and static accessors that look up manager components on the App object each time
 * they are read. It also provides level and map switching, a task runner built on coroutines, a
 * Unix-seconds clock, translation lookup and formatted logging. Every accessor goes through
 * Instance, which the constructor sets and OnDestroy clears, so they need a live App; Translate
 * alone checks for a missing one. Start keeps the object alive across scenes and runs InitTask
 * through Do, sending any failure to OnError. All logging paths build their prefix through
 * ComposeSection, which shares sectionCache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using DG.Tweening;
using Facebook.Unity;
using Fabric.Crashlytics;
using Sirenix.OdinInspector;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Приложение. Синглтон
/// </summary>
[RequireComponent(typeof(LevelManager)), RequireComponent(typeof(MapManager)), RequireComponent(typeof(UIManager)),
 RequireComponent(typeof(CutsceneManager)), RequireComponent(typeof(ServerManager)), 
 RequireComponent(typeof(PurchaseManager)), RequireComponent(typeof(TrackManager)), 
 RequireComponent(typeof(SocialManager)), RequireComponent(typeof(AdManager))]
public class App : MonoBehaviour
{
	#region GLOBAL HOOKS
	/// <summary>
	/// Hooks are static fields, so they exist before any App is created and OnDestroy does not
	/// reset them.
	/// </summary>
	public static Hook<float> OnProgress = new Hook<float>();

	public static Hook OnAuth = new Hook();
	public static Hook OnStart = new Hook();
	public static Hook<string> OnDecorRestoreBegin = new Hook<string>();
	public static Hook<string> OnDecorRestoreComplete = new Hook<string>();
	public static Hook OnMapOpening = new Hook();
	public static Hook OnMapOpened = new Hook();
	public static Hook OnReferralObtained = new Hook();

	public static Hook OnLevelOpening = new Hook();
	public static Hook OnLevelOpened = new Hook();
	public static Hook OnLevelBegin = new Hook();
	public static Hook OnLevelWin = new Hook();
	public static Hook OnLevelClose = new Hook();
	public static Hook OnLevelCooled = new Hook();
	public static Hook OnLevelScrollCompleted = new Hook();
	public static Hook OnLevelHammerSelected = new Hook();
	public static Hook OnLevelHammerUsed = new Hook();
	public static Hook<BoardTarget, int> OnLevelTargetChanging = new Hook<BoardTarget, int>();
	public static Hook<BoardTarget, int> OnLevelTargetChanged = new Hook<BoardTarget, int>();

	public static Hook<CellMatch> OnLevelMatch = new Hook<CellMatch>();
	public static Hook<Cell, Cell, CellMatch, CellMatch> OnLevelTurnSwap = new Hook<Cell, Cell, CellMatch, CellMatch>();
	public static Hook<Cell> OnLevelTurnActivate = new Hook<Cell>();
	public static Hook<BoardObject> OnLevelObjectActivate = new Hook<BoardObject>();

	public static Hook OnLevelBoardChanged = new Hook();
	public static Hook OnLevelShuffle = new Hook();

	public static Hook<BasePopup> OnPopupOpened = new Hook<BasePopup>();
	public static Hook<BasePopup> OnPopupClosed = new Hook<BasePopup>();
	public static Hook<OpenLevelOptions> OnPopupStartPlay = new Hook<OpenLevelOptions>();

	public static Hook OnLifesSent = new Hook();
	public static Hook<int> OnLifesReceived = new Hook<int>();
	public static Hook OnLifesRequested = new Hook();

	public static Hook<UserQuest> OnQuestChange = new Hook<UserQuest>();
	public static Hook<UserPresent> OnPresent= new Hook<UserPresent>();
	public static Hook<Quantity> OnTutorAward = new Hook<Quantity>();

    public static Hook OnCutsceneBegin = new Hook();
    public static Hook OnCutsceneComplete = new Hook();

    public static Hook OnLocaleChanged = new Hook();
	public static Hook OnPreloadedComplete = new Hook();
	public static Hook OnPreloaderStartButtonPushed = new Hook();
	public static Hook OnStartingMenuLoaded = new Hook();

	public static Hook OnLifeSended = new Hook();
	public static Hook<bool> OnFacebookConnected = new Hook<bool>();
	public static Hook<List<Quantity>> OnFacebookConnectReward = new Hook<List<Quantity>>();
	public static Hook OnFacebookDisconnected = new Hook();

	public static Hook OnBuyTurnsPushed = new Hook();

	public static Hook OnSocialConnected = new Hook();
	public static Hook<List<Quantity>> OnDayReward = new Hook<List<Quantity>>();

	public static Hook<AdPlacement> OnAdReady = new Hook<AdPlacement>();
	public static Hook<AdPlacement> OnAdStart = new Hook<AdPlacement>();
	public static Hook<AdResult> OnAdResult = new Hook<AdResult>();

	public static Hook OnSettingsOpened = new Hook();
	public static Hook OnSettingsMusicTap= new Hook();
	public static Hook OnSettingsSoundsTap= new Hook();
	public static Hook OnSettingsExitTap= new Hook();
	public static Hook <string, string> OnSettingsLanguageChange= new Hook<string, string>(); //SRC - DEST

	public static Hook<AppProduct> OnPurchaseBegin = new Hook<AppProduct>();
	public static Hook<AppProduct, string> OnPurchaseFailed = new Hook<AppProduct, string>();
	public static Hook<AppProduct> OnPurchase = new Hook<AppProduct>();
	public static Hook<AppProduct, Product> OnPurchaseReal = new Hook<AppProduct, Product>();

	public static Hook<string> OnTutorStepBegin = new Hook<string>();
	public static Hook<string> OnTutorStepEnd = new Hook<string>();

	public static Hook<string> OnBotRunStarted = new Hook<string>();
	public static Hook OnBotRunFinished = new Hook();

	public static Hook OnWormEventStart = new Hook();
	public static Hook<bool> OnWormEventEnd = new Hook<bool>();
	public static Hook OnStrongboxStateChanged = new Hook();
	public static Hook<int> OnStrongboxCoinAwarded = new Hook<int>();
	public static Hook<int> OnStrongboxBought = new Hook<int>();

	#endregion

	/// <summary>
	/// Конфигурация
	/// </summary>
	public AppConfig config;

	/// <summary>
	/// База данных
	/// </summary>
	public Database data;

	/// <summary>
	/// Пользователь
	/// </summary>
	public AppUser user;

	/// <summary>
	/// Private constructor to prevent outer creation
	/// </summary>
	private App() 
	{
		// Instance is assigned when Unity constructs the component, which happens before Start.
		// Static accessors can therefore be used from other components' Awake or Start, provided
		// the App object has already been created.
		Instance = this;
	}

	/// <summary>
	/// Открыть уровень
	/// </summary>
	/// <param name="level">Информация об уровне</param>
	/// <param name="options">Опции открывания</param>
	/// <returns></returns>
	public static YieldInstruction OpenLevel(LevelInfo level, OpenLevelOptions options = null)
	{
		// A null argument is replaced with default options, so LevelManager always receives an
		// object.
		if (options == null)
			options = new OpenLevelOptions();

		// The map is closed before the level is opened. The caller can yield on the returned
		// instruction to wait for the level to finish opening.
		MapManager.CloseMap();
		return LevelManager.OpenLevel(level, options);
	}

	/// <summary>
	/// Открыть карту
	/// </summary>
	/// <returns></returns>
	public static YieldInstruction OpenMap(OpenMapOptions? options = null)
	{
		// The map's open instruction is taken first and the level is hidden afterwards. The caller
		// therefore waits on the map opening, not on the hide.
		var instr = MapManager.OpenMap(options);
		LevelManager.Hide();
		return instr;
	}


	/// <summary>
	/// The promise is returned at once, while the task runs later as a coroutine on the App object.
	/// The App must exist, and the coroutine stops if that object is destroyed or deactivated.
	/// </summary>
	public static Promise Do(AppTask task)
	{
		Instance.StartCoroutine(DoCoroutine(task));
		return task.Promise;
	}

	private static IEnumerator DoCoroutine(AppTask task)
	{
		// Yielding the task's IEnumerator makes Unity run it as a nested coroutine. The promise is
		// fulfilled only after the task has finished every step.
		yield return task.Run();
		task.Promise.Fulfill();
	}

	public static T Do<T>() where T : ITask
	{
		// Only creates the task through its parameterless constructor and does not run it. A type
		// without such a constructor makes Activator throw.
		return (T)Activator.CreateInstance(typeof(T));
	} 


	/// <summary>
	/// Таймстамп
	/// </summary>
	public static long Timestamp
	{
		get
		{
			// The result is whole seconds since the Unix epoch in UTC. For example, 100.9 seconds
			// after the epoch gives 100. In debug builds Config.TimestampOffset is added, so an
			// offset of 3600 turns that into 3700; release builds ignore the offset.
			DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			long secondsSinceEpoch = (long) (DateTime.Now.ToUniversalTime() - epoch).TotalSeconds;
			return secondsSinceEpoch + (Debug.isDebugBuild ? Config.TimestampOffset : 0);
		}
	}


	/// <summary>
	/// Экземпляр
	/// </summary>
	public static App Instance { get; private set; }

	/// <summary>
	/// Конфигурация приложения
	/// </summary>
	public static AppConfig Config => Instance.config;

	/// <summary>
	/// Пользователь
	/// </summary>
	public static AppUser User => Instance.user;

	/// <summary>
	/// База данных
	/// </summary>
	public static Database Data => Instance.data;

	/// <summary>
	/// Менеджер облачного хранения
	/// </summary>
	public static BundleManager BundleManager => Instance.GetComponent<BundleManager>();

	/// <summary>
	/// Менеджер триггеров
	/// </summary>
	public static TriggerManager TriggerManager => Instance.GetComponent<TriggerManager>();

	/// <summary>
	/// Менеджер карты
	/// </summary>
	public static MapManager MapManager => Instance.GetComponent<MapManager>();

	/// <summary>
	/// Менеджер уровня
	/// </summary>
	public static LevelManager LevelManager => Instance.GetComponent<LevelManager>();

	/// <summary>
	/// Менеджер катсцен
	/// </summary>
	public static CutsceneManager CutsceneManager => Instance.GetComponent<CutsceneManager>();

	/// <summary>
	/// Менеджер сервера
	/// </summary>
	public static ServerManager ServerManager => Instance.GetComponent<ServerManager>();

	/// <summary>
	/// Менеджер покупок
	/// </summary>
	public static PurchaseManager PurchaseManager => Instance.GetComponent<PurchaseManager>();

	/// <summary>
	/// Менеджер предложений
	/// </summary>
	public static OfferManager OfferManager => Instance.GetComponent<OfferManager>();

	/// <summary>
	/// Менеджер аналитики
	/// </summary>
	public static TrackManager TrackManager => Instance.GetComponent<TrackManager>();

	/// <summary>
	/// Менеджер рекламы
	/// </summary>
	public static AdManager AdManager => Instance.GetComponent<AdManager>();

	/// <summary>
	/// Менеджер бота
	/// </summary>
	public static BotManager BotManager => Instance.GetComponent<BotManager>();

	/// <summary>
	/// Менеджер соц сетей
	/// </summary>
	public static SocialManager SocialManager => Instance.GetComponent<SocialManager>();

	/// <summary>
	/// Менеджер пуш-уведомлений
	/// </summary>
	public static NotificationsManager NotificationsManager => Instance.GetComponent<NotificationsManager>();

	/// <summary>
	/// Менеджер интерфейса
	/// </summary>
	public static UIManager UI => Instance.GetComponent<UIManager>();

	/// <summary>
	/// Менеджер звуков
	/// </summary>
	public static AudioManager Audio => Instance.GetComponentInChildren<AudioManager>();

	/// <summary>
	/// Менеджер телеграм бота
	/// </summary>
	public static Telegram Telegram => Instance.GetComponent<Telegram>();

	/// <summary>
	/// Менеджер тех поддержки
	/// </summary>
	public static ZendeskManager ZendeskManager => Instance.GetComponent<ZendeskManager>();

	/// <summary>
	/// Менеджер почтового ящика
	/// </summary>
	public static MailboxManager MailboxManager => Instance.GetComponent<MailboxManager>();

	/// <summary>
	/// Менеджер MRGS
	/// </summary>
	public static MRGSManager MRGSManager => Instance.GetComponent<MRGSManager>();

	/// <summary>
	/// Менеджер ежедневных предложениц
	/// </summary>
	public static DailyBonusManager DailyBonusManager => Instance.GetComponent<DailyBonusManager>();
    
	/// <summary>
	/// Менеджер условий
	/// </summary>
	public static ConditionManager ConditionManager => Instance.GetComponent<ConditionManager>();

	/// <summary>
	/// Менеджер ивента гусеницы
	/// </summary>
	public static CaterpillerManager CaterpillerManager => Instance.GetComponent<CaterpillerManager>();

	/// <summary>
	/// Менеджер скарбниц
	/// </summary>
	public static StrongboxManager StrongboxManager => Instance.GetComponent<StrongboxManager>();


	/// <summary>
	/// Maps a log source to its prefix name. Type and object sources are cached here after their
	/// first use; string sources are never stored.
	/// </summary>
	private static Dictionary<object, string> sectionCache = new Dictionary<object, string>();

	/// <summary>
	/// Перевод
	/// </summary>
	/// <param name="key">Ключ</param>
	/// <param name="locale">Локаль</param>
	/// <param name="args">Аргументы</param>
	/// <returns>Переведенный, быть может форматированный текст</returns>
	public static string Translate(string key, string locale = null, params string[] args)
	{
		// Returning the key unchanged lets callers translate before the App or its database
		// exists, for example during early startup.
		if (Instance == null) 
			return key;

		if (Data == null) 
			return key;

		// A null or empty locale argument falls back to the user's configured locale.
		if (string.IsNullOrEmpty(locale))
			locale = Config.Locale;

		// A missing key logs a warning and returns the key itself, so untranslated text is still
		// visible on screen.
		var translation = Data.GetLocale(key);
		if (translation == null)
		{
			LogWarning(Instance, "Locale {0} not found", key);
			return key;
		}

		var result = translation.GetByLang(locale);
		// A key that exists but has no text for this locale returns the fixed marker "EMPTY"
		// instead of the key.
		if (string.IsNullOrEmpty(result))
			return "EMPTY";

		// With no arguments the text is returned unformatted, so literal braces in it are safe.
		if (args == null || args.Length == 0)
			return result;

		try
		{
			// Fills the text's placeholders from args. For example, "You have {0} lives" with args
			// ["3"] gives "You have 3 lives". If the text references more placeholders than there
			// are args, string.Format throws, and the catch below logs a warning and returns the
			// key.
			return string.Format(result, args);
		}
		catch
		{
			LogWarning(Instance, "Locale {0} is bad-formatted:\n{1}\n{2}", key, result, string.Join(", ", args));
			return key;
		}
	}

	/// <summary>
	/// Логгирование с возможностью форматирования
	/// </summary>
	/// <param name="source">Источник</param>
	/// <param name="message">Сообщение</param>
	/// <param name="args">Аргументы</param>
	public static void Log(object source, object message, params object[] args)
	{
		// A null message becomes an empty string, so only the prefix is logged.
		var outputString = ComposeOutput(source, message != null ? message.ToString() : string.Empty, args);
		var sourceObject = source as UnityEngine.Object;
		// Passing a UnityEngine.Object as context lets the editor console highlight that object
		// when the entry is clicked.
		if (sourceObject != null)
			Debug.Log(outputString, sourceObject);
		else
			Debug.Log(outputString);
	}

	/// <summary>
	/// Логгирование ворнингов с возможностью форматирования
	/// </summary>
	/// <param name="source">Источник</param>
	/// <param name="message">Сообщение</param>
	/// <param name="args">Аргументы</param>
	public static void LogWarning(object source, string message, params object[] args)
	{
		var outputString = ComposeOutput(source, message, args);
		// The text goes to the Unity log as a plain entry, then to the Crashlytics breadcrumb log,
		// and then to the console again as a warning.
		Debug.Log(outputString);
		Crashlytics.Log(outputString);
		var sourceObject = source as UnityEngine.Object;
		if (sourceObject != null)
		{
			Debug.LogWarning(outputString, sourceObject);
		}
		else
		{
			Debug.LogWarning(outputString);
		}
	}

	/// <summary>
	/// Логгирование эксепшена с возможностью форматирования в качестве ошибочного пути
	/// </summary>
	/// <param name="source">Источник</param>
	/// <param name="message">Сообщение</param>
	/// <param name="args">Аргументы</param>
	public static void LogException(object source, string message, params object[] args)
	{
		var outputString = ComposeOutput(source, message, args);
		// Only adds a breadcrumb to the Crashlytics log and records no exception. The Unity side
		// logs the text as an error.
		Crashlytics.Log(outputString);
		
		var sourceObject = source as UnityEngine.Object;
		if (sourceObject != null)
		{
			Debug.LogError(outputString, sourceObject);
		}
		else
		{
			Debug.LogError(outputString);
		}
      
    }

    private static string ComposeSection(object source)
    {   
	    try
	    {
		    // Source of debug message as a string, a type or an object named by its type
		    string section;
		    // A string source is used as-is. A Type source uses its name, and any other object
		    // uses the name of its runtime type. A null source reaches the dictionary lookup,
		    // which throws for a null key.
		    if (source is string)
		    {
		        section = (string) source;
		    }
		    else if (sectionCache.TryGetValue(source, out section))
		    {
		        return section;
		    }
		    else
		    {
		        // Caching by the source object skips the reflection call on later logs from the
		        // same instance or type.
		        section = source is Type ? ((Type) source).Name : source.GetType().Name;
		        sectionCache[source] = section;
		    }

		    return section;
		}
	    finally
	    {
		    
	    }
	}
    
    /// <summary>
    /// Логгирование эксепшена
    /// С указанием источника и обязательным пересылом на Crashlytics
    /// </summary>
    /// <param name="source">Источник</param>
    /// <param name="exception">Эксепшен</param>
    public static void LogException(object source, Exception exception)
    {
		var section = ComposeSection(source);
		// The Unity log gets the message and stack trace. Crashlytics records a custom exception
		// under the section name, which for OnError is "InitTask".
		var outputString = String.Format("{0}\nat {1}", exception.Message, exception.StackTrace);
        Debug.LogError(outputString);
        Crashlytics.RecordCustomException(exception.Message, section, exception.StackTrace);
    }

	private static string ComposeText(string message, params object[] args)
	{
		// Formatting runs only when arguments are given, so messages containing braces can be
		// logged without arguments.
		return args.Length > 0 ? string.Format(message, args) : message;
	}

	private static string ComposeOutput(object source, string message, params object[] args)
	{   
		try
		{
		    var section = ComposeSection(source);
		    // Optional message arguments
		    var text = ComposeText(message, args);
		    // Compose output string
		    var isUnityConsole = Application.isEditor && !Application.isBatchMode;

		    return isUnityConsole
		        ? string.Format("[{0}] {1}", section, text)
		        : string.Format("({0:0000.000}) [{1}] {2}", Time.realtimeSinceStartup, section, text);
		}
		finally
		{
			
		}
	}

	/// <summary>
	/// Запуск приложения
	/// </summary>
	private void Start()
	{
		// Keeps the App and its manager components alive when scenes change, so Instance stays
		// valid.
		DontDestroyOnLoad(this);
		// Initialization runs as a task, and any error it reports through the promise goes to
		// OnError.
		Do(new InitTask()).Catch(OnError);
	}

	private void OnDestroy()
	{
		// Clearing Instance makes Translate return keys unchanged after teardown. Every other
		// accessor would throw a NullReferenceException.
		Instance = null;
	}

	private void OnError(Exception e)
	{
		LogException(typeof(InitTask), e);
		// A GDPR failure quits the application except on iPhone players. On iPhone, and for every
		// other error, an error popup with no buttons is shown instead.
		if (e is GDPRExeption && Application.platform != RuntimePlatform.IPhonePlayer)
		{
			Application.Quit();
		}
		else
		{
			UI.Get<ErrorPopup>().Open(ErrorPopupType.Unknown, ErrorPopupButton.None);
		}
	}

}
