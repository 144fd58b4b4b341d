using System.Collections.Generic;
using System.Threading;
namespace Updater
{
    /// <summary>
    /// Holds the UI strings for the current culture. Init must run before GetText, because until
    /// then _Now is empty and every lookup throws KeyNotFoundException.
    /// </summary>
    public static class Lang
    {
        public static void Init()
        {
            // Russian and Ukrainian cultures get the Russian table. Every other culture, including
            // the invariant one, gets English.
            string lang = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
            switch (lang)
            {
                case "ru":
                case "uk":
                    _Now = _Ru;
                    break;
                default:
                    _Now = _En;
                    break;
            }
        }
        /// <summary>
        /// Every key must appear in both _Ru and _En, because GetText indexes the active table
        /// directly and a missing entry throws.
        /// </summary>
        public enum LangKey
        {
            CheckForUpdates,
            UnknownError,
            ErrorRetry,

            Download,
            Download_TextProgress,
            DownloadingFileChangeSize,
            IOException,
            NotSupportedException,
            DownloadName_InfoUpdate,
            Downloading,
            FailSaveDownload,

            CheckSteam,
            CheckSteam_Download,
            CheckSteam_Installation,
            CheckSteam_Start,
            CheckSteam_WaitAuth,
            SteamInstaller,
            launchAntiCheat,
        }
        private static Dictionary<LangKey, string> _Now = new Dictionary<LangKey, string>();
        /// <summary>
        /// Throws KeyNotFoundException for a key absent from the active table.
        /// </summary>
        public static string GetText(LangKey key) => _Now[key];

        /// <summary>
        /// Placeholder counts must match the English table. ErrorRetry takes the message and the
        /// seconds left, Download and FailSaveDownload take one value, and Download_TextProgress
        /// takes the name and the size.
        /// </summary>
        private static readonly Dictionary<LangKey, string> _Ru = new Dictionary<LangKey, string>
        {
            {LangKey.CheckForUpdates,"Проверка обновлений..."},
            {LangKey.ErrorRetry,"Ошибка ({0}), попробуем снова через {1} сек."},
            {LangKey.Download,"Скачиваю {0}..."},

            {LangKey.Downloading, "Скачивание обновления..."},

            { LangKey.CheckSteam,"Проверка steam..."},
            { LangKey.CheckSteam_Download,"Скачивание steam..."},
            { LangKey.CheckSteam_Installation,"Установка steam..."},
            { LangKey.CheckSteam_Start,"Запуск steam..."},
            { LangKey.CheckSteam_WaitAuth,"Ожидание авторизации игрока в стим..."},

            {LangKey.launchAntiCheat,"Запуск античита"},

            { LangKey.UnknownError, "неизвестная ошибка" },
            { LangKey.Download_TextProgress, "{0} - {1}" },
            { LangKey.DownloadingFileChangeSize, "изменился размер файла" },
            { LangKey.IOException, "ошибка ввода-вывода" },
            { LangKey.NotSupportedException, "не поддерживается" },
            { LangKey.DownloadName_InfoUpdate, "данные обновления" },
            { LangKey.FailSaveDownload, "не удалось сохранить данные - {0}" },
            {LangKey.SteamInstaller,"установщик steam"},
        };
        private static readonly Dictionary<LangKey, string> _En = new Dictionary<LangKey, string>
        {
            {LangKey.CheckForUpdates,"Checking for updates..."},
            {LangKey.ErrorRetry,"Error ({0}), try again in {1} seconds."},
            {LangKey.Download,"Downloading {0}..."},

            {LangKey.Downloading, "Downloading the update..."},

            { LangKey.CheckSteam,"Checking steam..."},
            { LangKey.CheckSteam_Download,"Steam download..."},
            { LangKey.CheckSteam_Start,"Steam start..."},
            { LangKey.CheckSteam_WaitAuth,"Waiting for player authorization on Steam..."},

            {LangKey.launchAntiCheat,"Launch anti-cheat" },

            { LangKey.CheckSteam_Installation ,"Steam installation..."},

            { LangKey.UnknownError, "unknown error" },
            { LangKey.Download_TextProgress, "{0} - {1}" },
            { LangKey.DownloadingFileChangeSize, "file size has changed" },
            { LangKey.IOException, "I/O error" },
            { LangKey.NotSupportedException, "not supported" },
            { LangKey.DownloadName_InfoUpdate, "update data" },
            { LangKey.FailSaveDownload, "failed to save data - {0}" },
            {LangKey.SteamInstaller,"steam installer"},
        };

    }

}
