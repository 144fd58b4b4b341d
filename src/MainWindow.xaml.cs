using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Updater
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private bool IsStart = false;
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// XAML loading calls BeginInit. IsStart makes sure language setup and the update run start
        /// once even if BeginInit is called again.
        /// </summary>
        public override void BeginInit()
        {
            base.BeginInit();
            if (IsStart)
                return;

            IsStart = true;

            Lang.Init();

            UpdateHandler updateHandler = new UpdateHandler(this);

            updateHandler.StartHandle();
        }

        /// <summary>
        /// Dispatcher.Invoke runs the change on the UI thread and blocks the caller until it is
        /// done, so this is callable from UpdateHandler's background task.
        /// </summary>
        public void UpdateLabelStatus(string status)
        {
            this.Dispatcher.Invoke(() =>
            {
                LabelStatus.Text = status;
            });
        }
        public void UpdateLabelStatus(Lang.LangKey key, params object[] args)
        {
            UpdateLabelStatus(string.Format(Lang.GetText(key), args));
        }

        /// <summary>
        /// Keeps the new text visible for at least TimeDelaySec; 2f waits 2000 ms.
        /// </summary>
        public async Task UpdateLabelStatus(float TimeDelaySec,Lang.LangKey key, params object[] args)
        {
            UpdateLabelStatus(string.Format(Lang.GetText(key), args));

            await Task.Delay((int)(TimeDelaySec*1000));
        }

        public void HideDownloadBar()
        {
            this.Dispatcher.Invoke(() =>
            {
                ProgressDownload_Panel.Visibility = Visibility.Hidden;
            });
        }
        public void UpdateDownloadBar(Lang.LangKey download_name, long MaxSize, long NowSize)
        {
            this.Dispatcher.Invoke(() =>
            {
                ProgressDownload_Panel.Visibility = Visibility.Visible;
                ProgressDownload_Text.Text = string.Format(Lang.GetText(Lang.LangKey.Download_TextProgress), Lang.GetText(download_name), GetSize(NowSize));
                ProgressDownload.Value = GetPercent(MaxSize, NowSize); 
            });
        }
        public void UpdateDownloadBar(string FileName, long MaxSize, long NowSize)
        {
            this.Dispatcher.Invoke(() =>
            {
                ProgressDownload_Panel.Visibility = Visibility.Visible;
                ProgressDownload_Text.Text = string.Format(Lang.GetText(Lang.LangKey.Download_TextProgress), FileName, GetSize(NowSize));
                ProgressDownload.Value = GetPercent(MaxSize, NowSize);
            });
        }

        public void Activate_Window()
        {
            this.Dispatcher.Invoke(Activate);
        }

        #region Replaces штуки
        /// <summary>
        /// Returns 0..100 for the bar, for example MaxSize 2048 and NowSize 512 give 512 / 20.48 =
        /// 25. A MaxSize of 0, meaning the length is not known yet, shows 0.
        /// </summary>
        private int GetPercent(long MaxSize, long NowSize)
        {
            if (MaxSize == 0)
                return 0;

            return (int)(NowSize / ((decimal)MaxSize / 100));
        }
        /// <summary>
        /// Divides by 1024 per step and stops at TB. For example, 1536 gives "1.5 KB" and 5242880
        /// gives "5 MB".
        /// </summary>
        private string GetSize(double len)
        {
            string[] sizes = { "B", "KB", "MB", "GB", "TB" };
            int order = 0;
            while (len >= 1024 && order < sizes.Length - 1)
            {
                order++;
                len = len / 1024;
            }
            return String.Format("{0:0.##} {1}", len, sizes[order]);
        }
        #endregion

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }
    }
}
