/*
 * Holds serializable app settings: debug switches and offsets that other code reads, the user's
 * locale, audio toggles and a device description. The locale is resolved lazily, from saved
 * preferences, then the system language, then English, and is saved only when it is set
 * explicitly. The audio toggles and DeviceInfo read live state through App, so they need a running
 * App.
 */
using UnityEngine;

/// <summary>
/// Конфигурация приложения
/// </summary>
[System.Serializable]
public class AppConfig
{
	public string AppID = "ru.jalrinor.rat";
	public string AuthQuery;
	/// <summary>
	/// Added to the session StatID when AppUser picks a level variant, which shifts every user onto
	/// a different variant.
	/// </summary>
	public int ABOffset;
	/// <summary>
	/// Added to App.Timestamp in debug builds only.
	/// </summary>
	public int TimestampOffset;
	public bool NoServer;
	public bool NoMap;
	public bool NoPreloader;
	public bool NoStory;
	public bool NoTutorial;
	public bool NoCutscenes;
	public bool NoRandomization;
	public BotManager.Config BotManagerConfig;

    private string locale;

    public string Locale
    {
        get
        {
            // The private field is not serialized by Unity, so each session starts empty and
            // repeats this lookup once.
            if ( string.IsNullOrEmpty( locale ) )
            {
                locale = PlayerPrefs.GetString( "UserLocale" );
                if ( string.IsNullOrEmpty( locale ) )
				{
                    // Only these four system languages map to a locale. Any other language leaves
                    // the value empty, and the check below turns it into "EN". This fallback is
                    // not written to PlayerPrefs.
                    switch ( Application.systemLanguage )
                    {
                        case SystemLanguage.French:
                            locale = "FR";
                            break;
                        case SystemLanguage.German:
                            locale = "DE";
                            break;
                        case SystemLanguage.Italian:
                            locale = "IT";
                            break;
                        case SystemLanguage.Russian:
                            locale = "RU";
                            break;
                    }
				}
            }
			if ( string.IsNullOrEmpty( locale ) )
				locale = "EN";

			return locale;
        }
        set
        {
            // Assigning the current value does nothing. A real change is saved under "UserLocale"
            // and raises OnLocaleChanged, but only while the game is playing, so edit-time changes
            // fire no hook.
            if (locale != value)
            {
                locale = value;
                PlayerPrefs.SetString( "UserLocale", locale );
                if ( Application.isPlaying )
                    App.OnLocaleChanged.Invoke();
            }           
        }
    }

	#region AUDIO

	/// <summary>
	/// The config stores no value of its own; it reads and writes the audio manager directly.
	/// </summary>
	public bool EnableMusic
	{
        get
        {
            return App.Audio.MusicEnabled;
        }
        set
        {
            App.Audio.MusicEnabled = value;
        }
    }

	public bool EnableSounds
	{
        get
        {
            return App.Audio.SoundEnabled;
        }
        set
        {
            App.Audio.SoundEnabled = value;
        }
    }

	#endregion

	public string DeviceInfo
	{
	    // Reading this needs both the App and an existing server session, because the StatID and
	    // UserID come from ServerManager.Session.
	    get { return string.Format("Version : {0}\nSystem: {1}\nName : {2}\nType : {3}\nModel : {4}\nScreen : {5}x{6}\nLang game : {7} | lang sys : {8}\nStatId : {9}\nUserID : {10}",
	            Application.version,
	            SystemInfo.operatingSystemFamily + " " + SystemInfo.operatingSystem,
	            SystemInfo.deviceName,
	            SystemInfo.deviceType,
	            SystemInfo.deviceModel,
	            Screen.width,
	            Screen.height,
	            App.Config.Locale,
	            Application.systemLanguage,
	            App.ServerManager.Session.StatID,
	            App.ServerManager.Session.UserID); }
	}
}
