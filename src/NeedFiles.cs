using System;
using System.IO;
namespace Updater
{
    public class NeedFiles
    {
        public string Path;
        public string Hash;
        public string DownloadUrl;
        public NeedFiles(string path, string hash, string download)
        {
            // Path is resolved against the working directory, with forward slashes turned into
            // backslashes first.
            Path = System.IO.Path.GetFullPath(System.IO.Path.Combine(Environment.CurrentDirectory, path.Replace('/','\\')));
            Hash = hash;
            DownloadUrl = download;
        }
    }
}
