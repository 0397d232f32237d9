/*
 * Developer-menu panel that draws the app log with IMGUI, ten entries per page, filtered by Log,
 * Warning and Error toggles, and sends the whole log as a text file through Telegram. Every Draw
 * call re-queries Logger with the current filters and recomputes the page count, so toggle changes
 * show on the next frame. Opening the menu jumps to the last page and closing it resets to the
 * first. The constructor subscribes to DeveloperMenu.Instance events, so that instance must exist
 * before this view is built.
 */
using UnityEngine;
using System.Linq;
using System;
using System.Collections.Generic;

namespace DeveloperMenu
{
    public class DeveloperMenuLogView : View
    {
        ShowFPS m_ShowFPS;
        public ShowFPS ShowFPS
        {
            get
            {
                // Caches the first ShowFPS found; while none exists, FindObjectOfType runs again
                // on every access.
                if (m_ShowFPS != null) return m_ShowFPS;
                return m_ShowFPS = FindObjectOfType<ShowFPS>();
            }
        }
        bool m_IsStackTrace = false;
        Vector2 m_ScrollPosition = Vector2.up;
        Texture2D m_TextureLogType;
        Texture2D m_TextureWarningType;
        Texture2D m_TextureErrorType;
        Texture2D m_TextureStackTrace;
        Texture2D m_TextureTelegram;
        bool m_IsShowLogType = true;
        bool m_IsShowWarningType = true;
        bool m_IsShowErrorType = true;
        List<Log> m_Log;
        int m_LogPages;
        float m_LogIconSize;
        const int m_LogsPerPage = 10;
        int m_PageNumber = 0;

        public DeveloperMenuLogView(float widthPercent, float percentHeight)
        {
            m_PercentWidth = widthPercent;
            m_PercentHeight = percentHeight;
            m_TextureLogType = Resources.Load<Texture2D>("Log");
            m_TextureWarningType = Resources.Load<Texture2D>("Warning");
            m_TextureErrorType = Resources.Load<Texture2D>("Error");
            m_TextureStackTrace = Resources.Load<Texture2D>("StackTrace");
            m_TextureTelegram = Resources.Load<Texture2D>("Telegram");

            DeveloperMenu.Instance.OnOpen += OnOpen;
            DeveloperMenu.Instance.OnClose += OnClose;
        }

        void OnOpen()
        {
            GetLog();
            // Lands on the newest page, e.g. 25 entries give 3 pages and index 2; with no entries
            // Math.Max keeps the index at 0 instead of -1.
            m_PageNumber = Math.Max(0, m_LogPages - 1);
        }

        void OnClose()
        {
            m_PageNumber = 0;
        }

        void GetLog()
        {
            m_Log = Logger.Instance.GetLogByType(GetTypes()).ToList();
            // Ceiling division: 25 entries give 2 full pages plus a remainder, so 3 pages; 20
            // entries give exactly 2.
            m_LogPages = m_Log.Count % m_LogsPerPage == 0
                ? m_Log.Count / m_LogsPerPage
                : m_Log.Count / m_LogsPerPage + 1;
        }

        public override void Draw(Rect rect)
        {
            GetLog();
            GUI.Box(rect, "App Log");
            GUILayout.Label($"{ShowFPS.CurrentFPS} FPS, {Application.version} version; Stat id : {App.ServerManager.Session.StatID}");
            var offset = CalculateInternalBox(rect, m_BorderOffset);

            GUILayout.BeginArea(offset);
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("<<", GUILayout.Width(50)))
            {
                if (m_PageNumber > 0)
                    m_PageNumber--;
            }
            if (GUILayout.Button(">>", GUILayout.Width(50)))
            {
                // The last valid index is m_LogPages - 1, so with zero pages this button does
                // nothing.
                if (m_PageNumber < m_LogPages - 1)
                    m_PageNumber++;
            }
            // Shows a 1-based page, e.g. "3/3 : 25".
            GUILayout.TextField($"{m_PageNumber + 1}/{m_LogPages} : {m_Log.Count}");
            GUILayout.Space(offset.width / 5);

            // DrawLog also reads this size, so it must be set before the rows are drawn.
            m_LogIconSize = rect.width / 15;
            m_IsStackTrace = GUILayout.Toggle(m_IsStackTrace, m_TextureStackTrace, GUILayout.Width(m_LogIconSize), GUILayout.Height(m_LogIconSize));
            m_IsShowLogType = GUILayout.Toggle(m_IsShowLogType, m_TextureLogType, GUILayout.Width(m_LogIconSize), GUILayout.Height(m_LogIconSize));
            m_IsShowWarningType = GUILayout.Toggle(m_IsShowWarningType, m_TextureWarningType, GUILayout.Width(m_LogIconSize), GUILayout.Height(m_LogIconSize));
            m_IsShowErrorType = GUILayout.Toggle(m_IsShowErrorType, m_TextureErrorType, GUILayout.Width(m_LogIconSize), GUILayout.Height(m_LogIconSize));
            if (GUILayout.Button(m_TextureTelegram, GUILayout.Width(m_LogIconSize), GUILayout.Height(m_LogIconSize)))
            {
                SendLog();
            }
            GUILayout.EndHorizontal();

            offset.y += 50;
            m_ScrollPosition = GUILayout.BeginScrollView(m_ScrollPosition, GUILayout.Width(offset.width), GUILayout.Height(offset.height * 0.9f));
            // Page 2 gives start 20 and end 30, clamped to 25 for a 25-entry list; if the page
            // index lies past a list shrunk by the filters, end falls below start and no rows are
            // drawn.
            int start = m_PageNumber * m_LogsPerPage;
            int end = start + m_LogsPerPage;
            if (end > m_Log.Count) end = m_Log.Count;
            for (int i = start; i < end; i++)
            {
                var log = m_Log[i];
                DrawLog(log);
            }
            GUILayout.EndScrollView();
            GUILayout.EndArea();
        }

        LogType[] GetTypes()
        {
            var types = new List<LogType>();
            if (m_IsShowLogType) types.Add(LogType.Log);
            if (m_IsShowWarningType) types.Add(LogType.Warning);
            // The Error toggle covers Error, Assert and Exception together.
            if (m_IsShowErrorType)
            {
                types.Add(LogType.Error);
                types.Add(LogType.Assert);
                types.Add(LogType.Exception);
            }
            return types.ToArray();
        }

        Texture2D GetTextureByLogType(LogType type)
        {
            if (type == LogType.Log) return m_TextureLogType;
            if (type == LogType.Warning) return m_TextureWarningType;
            // Every type other than Log and Warning, including Assert and Exception, gets the
            // error icon.
            return m_TextureErrorType;
        }

        /// <summary>
        /// Builds one UTF-8 text from device info, a count for each of the five types, and every
        /// entry in LogList whatever the current filters, then passes the bytes to Telegram as
        /// "log.txt" with the device info as the second argument.
        /// </summary>
        void SendLog()
        {
            var info = App.Config.DeviceInfo;
            var counts = "\n\n";
            counts += "Log : " + Logger.Instance.GetLogByType(LogType.Log).Count() + "\n";
            counts += "Warning : " + Logger.Instance.GetLogByType(LogType.Warning).Count() + "\n";
            counts += "Error : " + Logger.Instance.GetLogByType(LogType.Error).Count() + "\n";
            counts += "Assert : " + Logger.Instance.GetLogByType(LogType.Assert).Count() + "\n";
            counts += "Exception : " + Logger.Instance.GetLogByType(LogType.Exception).Count() + "\n";

            string log = "\n\n*************************************\n**************** LOG ****************\n*************************************\n\n";
            foreach (var item in Logger.Instance.LogList)
            {
                log += $"{item.Type} :: {item.Message}\n{item.StackTrace}\n\n";
            }
            var str = info + counts + log;
            Telegram.Instance.SendFile(System.Text.Encoding.UTF8.GetBytes(str), info, "log.txt");
        }

        void DrawLog(Log log)
        {
            //default log
            GUILayout.BeginHorizontal();
            // A button is used only to show the icon; its click result is ignored.
            GUILayout.Button(GetTextureByLogType(log.Type), GUILayout.Width(m_LogIconSize), GUILayout.Height(m_LogIconSize));
            GUILayout.TextField(log.Message.Truncate(200), GUILayout.Height(50));
            GUILayout.EndHorizontal();

            if (m_IsStackTrace)
            {
                // GUI.skin is shared, so the font is shrunk to 90% just for the stack trace and
                // restored at once, e.g. 20 becomes 18 and then 20 again.
                var currentSize = GUI.skin.textField.fontSize;
                GUI.skin.textField.fontSize = (int)(currentSize * 0.9f);
                GUILayout.TextField(log.StackTrace.Truncate(1000));
                GUI.skin.textField.fontSize = currentSize;
            }
        }
    }
}
