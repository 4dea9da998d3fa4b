/*
 * Worker that compresses a program folder into a zip placed beside that folder, named from the
 * date, the folder name, the program file's version and the time. It reports progress through the
 * shared ZipingFolder: 30% before starting, and 100% once the new archive is found on disk. It
 * signals MultiThreadZip through State, which becomes Finish on success or abort and IOError on
 * failure.
 */
using System;
using System.Threading;
using System.IO;

namespace WebDownload
{
    /// <summary>
    /// 压缩线程实现类  
    /// 继承Runnable
    /// </summary>
    class ZipThreadSingle : Runnable
    {
        private ZipingFolder zipingFolder;

        // 已经压缩完量
        public long downloadLength { get; private set; }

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
            // Example: a 1,000,000-byte folder shows 300,000 bytes and 30% while it is being
            // compressed.
            zipingFolder.DownloadSize = (long)(zipingFolder.Size * 0.3);
            zipingFolder.Percent = 30;

            try
            {
                // The program file must match exactly one entry at the folder's top level; no
                // match, or several matches when the name has wildcards, ends as IOError.
                string[] file = Directory.GetFiles(zipingFolder.LocalFolderZiped, zipingFolder.ProgramExeName,
                    SearchOption.TopDirectoryOnly);

                if (file.Length == 1)
                {
                    System.Diagnostics.FileVersionInfo f = System.Diagnostics.FileVersionInfo.GetVersionInfo(file[0]);

                    // The archive goes into the parent of the zipped folder, so it is not inside
                    // the folder being compressed.
                    string fileDir = Directory.GetParent(zipingFolder.LocalFolderZiped).FullName;
                    // Because the search is top-level only, this is the zipped folder's own name.
                    string folderName = (new DirectoryInfo(Path.GetDirectoryName(file[0]))).Name;
                    string fileName = (DateTime.Now.ToString("yyyyMMdd")
                        + "_" + folderName + "(" + f.FileVersion + ")"
                        + "_" + DateTime.Now.ToString("HH_mm_ss") + ".zip");
                    // Passing true for includeBaseDirectory puts every entry under the folder's
                    // name inside the archive.
                    System.IO.Compression.ZipFile.CreateFromDirectory(zipingFolder.LocalFolderZiped, Path.Combine(fileDir, fileName)
                        , System.IO.Compression.CompressionLevel.Optimal, true);
                    // Success is confirmed by finding the new file name exactly once under the
                    // parent folder, including its subfolders; only then does DownloadSize reach
                    // Size, which lets the coordinator finish.
                    if (Directory.GetFiles(fileDir, fileName, SearchOption.AllDirectories).Length == 1)
                    { 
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
                else
                {
                    DownloadError();
                    return;
                }

            }
            catch (IOException ioex)
            {
                // IO failures during the search, the version read or compression are logged and
                // reported as IOError.
                new DolphinLogs.CreateLogFile(ioex.Message);
                State = ZipState.IOError;
                DownloadError();
                return;
            }
            catch (ThreadAbortException)
            {
                // An abort from Pause or from the coordinator's cleanup is reported as Finish.
                DownloadFinish();

                return;
            }


            DownloadFinish();

        }
        private void DownloadError()
        {
            State = ZipState.IOError;
        }
        private void DownloadFinish()
        {
            State = ZipState.Finish;
        }

        internal ZipThreadSingle(ZipingFolder zipingFolder)
        {
            this.zipingFolder = zipingFolder;
            State = ZipState.Waiting;
        }
        internal void Pause()
        {
            Abort();
        }
    }
}
