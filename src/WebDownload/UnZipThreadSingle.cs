using System;
using System.Threading;
using System.IO;
using System.IO.Compression;

namespace WebDownload
{
    /// <summary>
    /// 解压缩线程实现类  
    /// 继承Runnable
    /// </summary>
    class UnZipThreadSingle : Runnable
    {
        private UnZipFileToFolder zipingFolder;

        /// <summary>
        /// 获取当前下载线程状态
        /// </summary>
        internal ZipState State { get; set; }

        /// <summary>
        /// 线程执行体
        /// </summary>
        internal override void Execute()
        {
            State = ZipState.Ziping;
            zipingFolder.DownloadSize = (long)(zipingFolder.Size * 0.3);
            zipingFolder.Percent = 0;
            string op = "";
            try
            {
                string[] file = Directory.GetFiles(zipingFolder.ToFolder, zipingFolder.ProgramExeName,
                    SearchOption.TopDirectoryOnly);

                if (file.Length == 1)
                {
                    // change exe
                    System.Diagnostics.FileVersionInfo f = System.Diagnostics.FileVersionInfo.GetVersionInfo(file[0]);

                    // is not replace delete or move instead of changing file name 
                    op = file[0];
                    using (ZipArchive archive =
                        System.IO.Compression.ZipFile.OpenRead(zipingFolder.FromZipFilePath))
                    {
                        if (File.Exists(file[0].Replace(".exe", f.FileVersion + ".old")))
                        {
                            File.Delete(file[0].Replace(".exe", f.FileVersion + ".old"));
                        }
                        File.Move(file[0], file[0].Replace(".exe", f.FileVersion + ".old"));

                        string hogehoge = "";
                        string rootPath = archive.Entries[0].FullName;

                        int totalCount = archive.Entries.Count;
                        int z = 0;
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {

                            hogehoge = entry.FullName.Replace(rootPath, "");

                            if (!string.IsNullOrEmpty(hogehoge)
                                && IsInsideFolder(zipingFolder.ToFolder, Path.Combine(zipingFolder.ToFolder, hogehoge)))
                            {
                                {
                                    if (entry.Length == 0)
                                    {
                                        if (!System.IO.Directory.Exists(
                                            Path.Combine(zipingFolder.ToFolder, hogehoge)))
                                        {
                                            System.IO.Directory.CreateDirectory(
                                                Path.Combine(zipingFolder.ToFolder, hogehoge));
                                        }
                                    }
                                    else
                                    {
                                        op = Path.Combine(zipingFolder.ToFolder, hogehoge);

                                        bool createFile = true;
                                        // 書き込む相当ファイルが存在する
                                        if (System.IO.File.Exists(op))
                                        {
                                            FileInfo fiinfo = new FileInfo(op);
                                            fiinfo.IsReadOnly = false;
                                            if (fiinfo.Name.ToUpper() == "Thumbs.db".ToUpper())
                                            {
                                                createFile = false;
                                                new DolphinLogs.CreateLogFile("A "+ op + " file felüríása nem történt meg!");
                                            }
                                            else if ((fiinfo.Attributes & System.IO.FileAttributes.System) == System.IO.FileAttributes.System)
                                            {
                                                createFile = false;
                                                new DolphinLogs.CreateLogFile("A " + op + " file felüríása nem történt meg, mert rendszer file!");
                                            }
                                        }


                                            if (createFile)
                                            {

                                                try
                                                {
                                                    entry.ExtractToFile(
                                                        Path.Combine(zipingFolder.ToFolder, hogehoge),
                                                        true);
                                                }
                                                catch (Exception f2)
                                                {
                                                    new DolphinLogs.CreateLogFile("A "+ op + " fileval kapcsolatos hiba:  " + f2.Message);
                                                }
                                            }

                                    }
                                }
                            }

                            z++;
                            zipingFolder.Percent = z * 100 / totalCount;

                        }
                    }
                    zipingFolder.DownloadSize = zipingFolder.Size;
                    zipingFolder.Percent = 100;
                    DownloadFinish();
                }
                else
                {
                    DownloadError();
                    return;
                }

            }
            catch (IOException ioex)
            {
                new DolphinLogs.CreateLogFile("A " + op + " fileval kapcsolatos hiba:  " + ioex.Message);
                State = ZipState.IOError;
                DownloadError();
                return;
            }
            catch (ThreadAbortException)
            {
                DownloadFinish();

                return;
            }
            catch (Exception ex)
            {
                new DolphinLogs.CreateLogFile("A " + op + " fileval kapcsolatos hiba:  " + ex.Message);
                State = ZipState.IOError;
                DownloadError();
                return;
            }

            DownloadFinish();

        }
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string root = Path.GetFullPath(baseFolder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private void DownloadError()
        {
            State = ZipState.IOError;
        }
        private void DownloadFinish()
        {
            State = ZipState.Finish;
        }

        internal UnZipThreadSingle(UnZipFileToFolder UnZipFile)
        {
            zipingFolder = UnZipFile;
            State = ZipState.Waiting;
        }
    }
}
