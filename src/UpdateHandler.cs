using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Updater
{
    /// <summary>
    /// Fetches a manifest and compares each listed file's MD5 with the expected hash. It downloads
    /// the mismatched or missing files, then starts AntiCheat.exe and shuts the app down. Every
    /// network and disk step retries indefinitely.
    /// </summary>
    public class UpdateHandler
    {
        private const string FileWithHashesForUpdate = "NeedDownloadAntiCheatv3";
        private const string FileWithDownloadSteam = "NeedDownloadSteam";


        private HttpClient _Client;
        private MainWindow _MainWindow;
        private Timer _TimerKillProcess;
        public UpdateHandler(MainWindow mainWindow)
        {
            _MainWindow = mainWindow;
            _Client = new HttpClient()
            {
                Timeout = TimeSpan.FromSeconds(5)
            };
            // Created stopped. The state is this process, so its own Id can be excluded when
            // killing by name.
            _TimerKillProcess = new Timer(Do_KillProcess,Process.GetCurrentProcess(), Timeout.Infinite, Timeout.Infinite);
        }
        public void StartHandle()
        {    
            // Every second while updating, other processes named WardenWise or AntiCheat are
            // killed, so no other copy runs while files are compared and rewritten.
            _TimerKillProcess.Change(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
            // Task.Run keeps the loop off the UI thread, and MainWindow methods marshal back
            // through the Dispatcher.
            Task.Run(Handle);
        }
        /// <summary>
        /// Leaves the loop only after a full successful update. Any exception waits 10 s and starts
        /// again from the status step.
        /// </summary>
        private async Task Handle()
        {
            while (true)
            {
                try
                {
                    await _MainWindow.UpdateLabelStatus(2f, Lang.LangKey.CheckForUpdates);
                    await UpdateFilesAntiCheat();

                    _MainWindow.Activate_Window();

                    await _MainWindow.UpdateLabelStatus(2f, Lang.LangKey.launchAntiCheat);
                    break;          
                }
                catch(Exception ex)
                {
                    await RestartOnError(ex, Lang.LangKey.UnknownError,10);
                }
            }
            // Must stop before AntiCheat.exe is launched, otherwise the next tick would kill the
            // process just started.
            _TimerKillProcess.Change(Timeout.Infinite, Timeout.Infinite);

            StartAntiCheat();
            // Shutdown has to run on the UI thread.
            Application.Current.Dispatcher.Invoke(Application.Current.Shutdown);
        }

        private void StartAntiCheat()
        {
            try
            {
                // Resolved from the working directory. A failed start is ignored and shutdown
                // still happens.
                Process.Start($"{Environment.CurrentDirectory}{Path.DirectorySeparatorChar}AntiCheat.exe");
            }
            catch
            {

            }
        }
        /// <summary>
        /// Counts down from wait_sec to 1, one second per step, then restores the previous status
        /// text. The log file is overwritten each time, so it holds only the last error. Any
        /// failure here is swallowed so the caller's retry loop continues.
        /// </summary>
        private async Task RestartOnError(Exception ex, Lang.LangKey key ,int wait_sec = 10, params object[] args)
        {
            try
            {
                _MainWindow.Activate_Window();

                string message = string.Format(Lang.GetText(key), args);

                try
                {
                    File.WriteAllText("log_updater.txt", ex.Message + $"\n{ex}");
                }
                catch
                {

                }

                // LabelStatus belongs to the UI thread, so it is read through the Dispatcher.
                string old = _MainWindow.Dispatcher.Invoke(() => _MainWindow.LabelStatus.Text);
                for (int i = wait_sec; i > 0; i--)
                {
                    await _MainWindow.UpdateLabelStatus(1f, Lang.LangKey.ErrorRetry, message, i);
                }
                _MainWindow.UpdateLabelStatus(old);

            }
            catch
            {

            }
        }

        private async Task UpdateFilesAntiCheat()
        {
            while (true)
            {
                _MainWindow.UpdateLabelStatus(Lang.LangKey.CheckForUpdates);
                string data = await GetGHData(FileWithHashesForUpdate, Lang.LangKey.DownloadName_InfoUpdate);
                // Each non-blank line is "path<---|--->hash<---|--->url". A line with fewer than
                // three parts throws, which ends up as UnknownError, and the whole manifest is
                // fetched again.
                string[] files = data.Split('\n');
                try
                {
                    List<NeedFiles> NeedFiles = new List<NeedFiles>();
                    for (int i = 0; i < files.Length; i++)
                    {
                        string now = files[i];
                        if (string.IsNullOrWhiteSpace(now))
                            continue;

                        string[] now_split = now.Split(new string[] { "<---|--->" }, StringSplitOptions.None);

                        NeedFiles need = new NeedFiles(now_split[0], now_split[1], now_split[2]);

                        // Entries that resolve outside the working directory, for example through
                        // "..\", are skipped.
                        if (!IsInsideDirectory(need.Path, Environment.CurrentDirectory))
                            continue;
                        
                        if (!File.Exists(need.Path))
                        {
                            NeedFiles.Add(need);
                            continue;
                        }

                        // CalculateMD5 yields lowercase hex and the comparison is case-sensitive,
                        // so manifest hashes must be lowercase. Trim also drops the "\r" left by
                        // splitting on '\n' alone.
                        string print = CalculateMD5(need.Path);
                        if (print.Trim() != need.Hash.Trim())
                        {
                            NeedFiles.Add(need);
                            continue;
                        }


                    }
                    // If anything throws, the manifest is checked again from scratch, and files
                    // already written then match their hashes and are skipped.
                    await DownloadAllFiles(NeedFiles);

                }
                catch (InfoException ex)
                {
                    await RestartOnError(ex, ex._LangKey, 10, ex._Args);
                    continue;
                }
                catch(Exception ex)
                {
                    await RestartOnError(ex, Lang.LangKey.UnknownError, 10);
                    continue;
                }
                break;
            }
        }

        private async Task DownloadAllFiles(List<NeedFiles> files)
        {
            await _MainWindow.UpdateLabelStatus(2f, Lang.LangKey.Downloading);
            for (int i = 0; i < files.Count; i++)
            {
                _MainWindow.UpdateLabelStatus(Lang.LangKey.Downloading);

                NeedFiles need = files[i];

                await DownloadFileAndSave(need.Path, need.DownloadUrl);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread once per timer tick.
        /// </summary>
        private void Do_KillProcess(object o)
        {
            Process now_p = o as Process;
            if (now_p == null)
                return;

            KillProcessWithName(now_p,"WardenWise");
            KillProcessWithName(now_p,"AntiCheat");
        }
        private void KillProcessWithName(Process now,string name)
        {
            try
            {
                var all_process = Process.GetProcessesByName(name);
                foreach (var p in all_process)
                {
                    try
                    {
                        // The current process is excluded in case it carries one of these names.
                        if (p.Id != now.Id)
                        {
                            p.Kill();
                        }
                    }
                    catch
                    {

                    }               
                    finally
                    {
                        // Each Process handle from GetProcessesByName is released whether or not
                        // Kill succeeded.
                        p.Dispose();
                    }
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// The whole file is held in memory first. Only the write is retried, every 5 s, so a disk
        /// failure does not repeat the download.
        /// </summary>
        private async Task DownloadFileAndSave(string PathSave, string DownloadUrl)
        {
            string FileName = Path.GetFileName(PathSave);
            byte[] Data = await GetData(DownloadUrl, FileName);

            while (true)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(PathSave));
                    File.WriteAllBytes(PathSave, Data);
                    return;
                }
                catch(Exception ex)
                {
                    await RestartOnError(ex, Lang.LangKey.FailSaveDownload, 5, FileName);
                }
            }
        }
        /// <summary>
        /// Retries until the manifest text is received.
        /// </summary>
        private async Task<string> GetGHData(string path, Lang.LangKey name_download)
        {
            while (true)
            {

                try
                {
                    return await DownloadFileWithRange_GetResponse("https://files.example/updates/main/" + path + ".txt", name_download);
                }
                catch(InfoException ex)
                {
                    await RestartOnError(ex, ex._LangKey, 5, ex._Args);
                    continue;
                }
                catch (Exception ex)
                {
                    await RestartOnError(ex, Lang.LangKey.UnknownError, 10);
                    continue;
                }
            }

        }
        private async Task<byte[]> GetData(string path, string FileName)
        {
            while (true)
            {

                try
                {
                    return await DownloadFileWithRange_GetResponse(path, FileName);
                }
                catch (InfoException ex)
                {
                    await RestartOnError(ex, ex._LangKey, 5, ex._Args);
                    continue;
                }
                catch (Exception ex)
                {
                    await RestartOnError(ex, Lang.LangKey.UnknownError, 5);
                    continue;
                }
            }
        }
        /// <summary>
        /// Resumable download. MaxContentLength 0 means the total is not known yet, and the first
        /// response's Content-Length becomes it. Later requests ask for the rest with a Range
        /// header. Errors while reading the body are swallowed, so the next pass resumes from
        /// totalBytesRead.
        /// </summary>
        private async Task<byte[]> DownloadFileWithRange_GetResponse(string Url, string FileName)
        {
            using (var stream = new MemoryStream())
            {
                _MainWindow.UpdateDownloadBar(FileName,0,0);

                long totalBytesRead = 0;

                long MaxContentLength = 0;

                byte[] buffer = new byte[1024];

                try
                {
                    while (MaxContentLength == 0 || (totalBytesRead < MaxContentLength))
                    {
                        try
                        {

                            using (var request = new HttpRequestMessage(HttpMethod.Get, Url))
                            {
                                if (totalBytesRead > 0L)
                                {
                                    request.Headers.Range = new RangeHeaderValue(totalBytesRead, MaxContentLength);
                                }

                                using (HttpResponseMessage response =
                                    await _Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                                {
                                    response.EnsureSuccessStatusCode();

                                    var ContentLength = response.Content.Headers.ContentLength;

                                    if (ContentLength == null)
                                        throw new Exception("ContentLength == null");

                                    // For example, with a total of 1000 and 400 read, a partial
                                    // response of 600 passes. A length above the first total
                                    // counts as a changed file and goes to the caller as
                                    // InfoException.
                                    if (MaxContentLength == 0)
                                        MaxContentLength = ContentLength.Value;
                                    else if (ContentLength > MaxContentLength)
                                        throw new InfoException(Lang.LangKey.DownloadingFileChangeSize);

                                    // A server that ignores Range answers 200 with the full body,
                                    // so the bytes gathered so far are dropped and counting
                                    // restarts.
                                    if (totalBytesRead > 0 && response.StatusCode != System.Net.HttpStatusCode.PartialContent)
                                    {
                                        stream.SetLength(0);
                                        totalBytesRead = 0;
                                    }

                                    try
                                    {
                                        using (Stream responseStream = await response.Content.ReadAsStreamAsync())
                                        {
                                            int bytesRead;
                                            while ((bytesRead = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                                            {
                                                await stream.WriteAsync(buffer, 0, bytesRead);

                                                totalBytesRead += bytesRead;
                                                _MainWindow.UpdateDownloadBar(FileName, MaxContentLength, totalBytesRead);
                                            }
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }

                                // Also ends an empty file, whose total of 0 would otherwise keep
                                // the loop condition true.
                                if (totalBytesRead >= MaxContentLength)
                                {
                                    break;
                                }
                            }
                        }
                        catch(InfoException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            await RestartOnError(ex, Lang.LangKey.UnknownError, 5);
                        }
                    }

                }
                finally
                {
                    _MainWindow.HideDownloadBar();
                }

                return stream.ToArray();
            }

        }
        private async Task<string> DownloadFileWithRange_GetResponse(string Url, Lang.LangKey name_download)
        {
            StringBuilder builder = new StringBuilder();
            _MainWindow.UpdateDownloadBar(name_download, 0, 0);

            long totalBytesRead = 0;

            long MaxContentLength = 0;

            byte[] buffer = new byte[1024];
            // The decoder keeps state across 1024-byte reads, so a multi-byte UTF-8 character
            // split between reads still decodes. It is reset together with the builder when a
            // download restarts.
            Decoder decoder = Encoding.UTF8.GetDecoder();
            char[] chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];

            try
            {
                while (MaxContentLength == 0 || (totalBytesRead < MaxContentLength))
                {
                    try
                    {

                        using (var request = new HttpRequestMessage(HttpMethod.Get, Url))
                        {
                            if (totalBytesRead > 0L)
                            {
                                request.Headers.Range = new RangeHeaderValue(totalBytesRead, MaxContentLength);
                            }

                            using (HttpResponseMessage response =
                                await _Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                            {
                                response.EnsureSuccessStatusCode();

                                var ContentLength = response.Content.Headers.ContentLength;

                                if (ContentLength == null)
                                    throw new Exception("ContentLength == null");

                                if (MaxContentLength == 0)
                                    MaxContentLength = ContentLength.Value;
                                else if (ContentLength > MaxContentLength)
                                    throw new InfoException(Lang.LangKey.DownloadingFileChangeSize);

                                if (totalBytesRead > 0 && response.StatusCode != System.Net.HttpStatusCode.PartialContent)
                                {
                                    builder.Clear();
                                    decoder.Reset();
                                    totalBytesRead = 0;
                                }

                                try
                                {

                                    using (Stream responseStream = await response.Content.ReadAsStreamAsync())
                                    {
                                        int bytesRead;
                                        while ((bytesRead = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                                        {
                                            builder.Append(chars, 0, decoder.GetChars(buffer, 0, bytesRead, chars, 0));
                                            totalBytesRead += bytesRead;

                                            _MainWindow.UpdateDownloadBar(name_download, MaxContentLength, totalBytesRead);

                                        }
                                    }

                                }
                                catch
                                {

                                }
                            }

                            if (totalBytesRead >= MaxContentLength)
                            {
                                break;
                            }
                        }
                    }
                    catch(InfoException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        await RestartOnError(ex, Lang.LangKey.UnknownError, 10);
                    }
                }

            }
            finally
            {
                _MainWindow.HideDownloadBar();
            }


            return builder.ToString();

        }

        /// <summary>
        /// The trailing separator stops "C:\app" from matching "C:\app2\x". Case is ignored, as in
        /// Windows paths.
        /// </summary>
        private static bool IsInsideDirectory(string path, string baseDir)
        {
            string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private string CalculateMD5(string path)
        {
            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(path))
                {
                    var hash = md5.ComputeHash(stream);
                    return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                }
            }
        }
    }
    /// <summary>
    /// Carries a LangKey and format arguments so catchers can show a localized message instead of
    /// the exception text.
    /// </summary>
    public class InfoException : Exception
    {
        public readonly Lang.LangKey _LangKey;
        public readonly object[] _Args;
        public InfoException(Lang.LangKey key, params object[] args)
        {
            _LangKey = key;
            _Args = args;
        }
    }
}
