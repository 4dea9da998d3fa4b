/*
 * Carries the settings and progress of one unzip job: the archive path, the target folder, the
 * program names, and a byte count that is compared against the archive's length to decide
 * completion.
 */
using System.IO;
using System.IO.Compression;
using WebDownload.DownBlockModules;

namespace WebDownload
{
    /// <summary>
    /// 解压缩文件
    /// </summary>
    class UnZipFileToFolder
    {
        internal bool IsZipFinish { get { return DownloadSize == Size; } }
        internal bool SupportMultiThread { get; private set; }

        /// <summary>
        /// 解压到的目录
        /// </summary>
        internal string ToFolder { get; private set; }

        /// <summary>
        /// 需要解压的文件
        /// </summary>
        internal string FromZipFilePath { get; private set; }

        internal string ProgramExeName { get; private set; }

        internal string ProgramName { get; private set; }
        /// <summary>
        /// 文件大小
        /// </summary>
        internal long Size { get; private set; }

        internal long DownloadSize { get; set; }
        internal int Percent { get; set; }

        /// <summary>
        /// FileInfo.Length throws when the archive does not exist, so construction fails for a
        /// missing zip.
        /// </summary>
        internal UnZipFileToFolder(string zipFile, string programPath, string programExeName, string programName)
        {
            FromZipFilePath = zipFile;
            ToFolder = programPath;
            ProgramExeName = programExeName;
            ProgramName = programName;
            Size = new FileInfo(FromZipFilePath).Length;
            // With this false, MultiThreadUnZip starts at most one worker for the job.
            SupportMultiThread = false;
            Percent = 0;
            DownloadSize = 0;
        }

    }
}
