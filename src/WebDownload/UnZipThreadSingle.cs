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
        private UnZipFileToFolder unZipFile;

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
            // Progress size starts at 30% of Size, e.g. Size 1000 gives DownloadSize 300. Percent
            // restarts at 0 and then follows the entries handled.
            unZipFile.DownloadSize = (long)(unZipFile.Size * 0.3);
            unZipFile.Percent = 0;
            string currentFile = "";
            try
            {
                // The exe must be found directly in ToFolder exactly once. Zero or several matches
                // end in IOError before anything is touched.
                string[] file = Directory.GetFiles(unZipFile.ToFolder, unZipFile.ProgramExeName,
                    SearchOption.TopDirectoryOnly);

                if (file.Length == 1)
                {
                    // change exe
                    System.Diagnostics.FileVersionInfo f = System.Diagnostics.FileVersionInfo.GetVersionInfo(file[0]);

                    // the exe is not replaced or deleted: it is renamed to .old
                    currentFile = file[0];
                    // The archive is opened before the exe is renamed, so an unreadable zip leaves
                    // the exe in place, and the log names the exe through currentFile.
                    using (ZipArchive archive =
                        System.IO.Compression.ZipFile.OpenRead(unZipFile.FromZipFilePath))
                    {
                        if (File.Exists(file[0].Replace(".exe", f.FileVersion + ".old")))
                        {
                            File.Delete(file[0].Replace(".exe", f.FileVersion + ".old"));
                        }
                        File.Move(file[0], file[0].Replace(".exe", f.FileVersion + ".old"));

                        string relativePath = "";
                        // The first entry's name is the root prefix removed from every entry: with
                        // a first entry "Prog/", "Prog/data.txt" lands as data.txt in ToFolder. An
                        // empty archive throws here, after the rename, and ends in IOError.
                        string rootPath = archive.Entries[0].FullName;

                        int totalCount = archive.Entries.Count;
                        int z = 0;
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {

                            relativePath = entry.FullName.Replace(rootPath, "");

                            // The root entry itself becomes empty and is skipped. An entry
                            // resolving outside ToFolder, such as "../evil.txt", is skipped
                            // without a log.
                            if (!string.IsNullOrEmpty(relativePath)
                                && IsInsideFolder(unZipFile.ToFolder, Path.Combine(unZipFile.ToFolder, relativePath)))
                            {
                                {
                                    // Any zero-length entry, an empty file included, is created as
                                    // a directory.
                                    if (entry.Length == 0)
                                    {
                                        if (!System.IO.Directory.Exists(
                                            Path.Combine(unZipFile.ToFolder, relativePath)))
                                        {
                                            System.IO.Directory.CreateDirectory(
                                                Path.Combine(unZipFile.ToFolder, relativePath));
                                        }
                                    }
                                    else
                                    {
                                        currentFile = Path.Combine(unZipFile.ToFolder, relativePath);

                                        bool createFile = true;
                                        // 書き込む相当ファイルが存在する
                                        if (System.IO.File.Exists(currentFile))
                                        {
                                            FileInfo fiinfo = new FileInfo(currentFile);
                                            // Read-only is cleared before the checks below, so it
                                            // is also cleared on files that are then skipped.
                                            fiinfo.IsReadOnly = false;
                                            // Thumbs.db, in any letter case, and files with the
                                            // System attribute are never overwritten. Each skip is
                                            // logged.
                                            if (fiinfo.Name.ToUpper() == "Thumbs.db".ToUpper())
                                            {
                                                createFile = false;
                                                new DolphinLogs.CreateLogFile("A "+ currentFile + " file felüríása nem történt meg!");
                                            }
                                            else if ((fiinfo.Attributes & System.IO.FileAttributes.System) == System.IO.FileAttributes.System)
                                            {
                                                createFile = false;
                                                new DolphinLogs.CreateLogFile("A " + currentFile + " file felüríása nem történt meg, mert rendszer file!");
                                            }
                                        }


                                            if (createFile)
                                            {

                                                // A file that fails to extract is logged and the
                                                // loop goes on, so the job can still end in Finish.
                                                try
                                                {
                                                    entry.ExtractToFile(
                                                        Path.Combine(unZipFile.ToFolder, relativePath),
                                                        true);
                                                }
                                                catch (Exception ex)
                                                {
                                                    new DolphinLogs.CreateLogFile("A "+ currentFile + " fileval kapcsolatos hiba:  " + ex.Message);
                                                }
                                            }

                                    }
                                }
                            }

                            z++;
                            // Integer percent of entries handled, skipped ones included: 3 of 4
                            // gives 75.
                            unZipFile.Percent = z * 100 / totalCount;

                        }
                    }
                    unZipFile.DownloadSize = unZipFile.Size;
                    unZipFile.Percent = 100;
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
                new DolphinLogs.CreateLogFile("A " + currentFile + " fileval kapcsolatos hiba:  " + ioex.Message);
                State = ZipState.IOError;
                DownloadError();
                return;
            }
            catch (ThreadAbortException)
            {
                // An abort, as MultiThreadUnZip sends at its end, is reported as Finish.
                DownloadFinish();

                return;
            }
            catch (Exception ex)
            {
                new DolphinLogs.CreateLogFile("A " + currentFile + " fileval kapcsolatos hiba:  " + ex.Message);
                State = ZipState.IOError;
                DownloadError();
                return;
            }

            DownloadFinish();

        }
        /// <summary>
        /// Compares full paths. The added trailing separator keeps C:\App from matching
        /// C:\AppOld\x, and letter case is ignored.
        /// </summary>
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

        internal UnZipThreadSingle(UnZipFileToFolder unZipFile)
        {
            this.unZipFile = unZipFile;
            State = ZipState.Waiting;
        }
    }
}
