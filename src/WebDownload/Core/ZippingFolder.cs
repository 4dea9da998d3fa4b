/*
 * Carries the settings and progress of one job that zips a folder: the folder path, the program
 * names, and a total size computed once from every file under the folder, which completion is
 * measured against.
 */
using System.IO;
using System.IO.Compression;
using WebDownload.DownBlockModules;

namespace WebDownload
{
    /// <summary>
    /// 压缩目录
    /// </summary>
    class ZipingFolder
    {
        /// <summary>
        /// Running total filled by GetDirectorySize; each recursive call adds into this field
        /// instead of returning a separate sum.
        /// </summary>
        long _size;

        internal bool IsZipFinish { get { return DownloadSize == Size; } }
        internal bool SupportMultiThread { get; private set; }

        /// <summary>
        /// 进行压缩的目录
        /// </summary>
        internal string LocalFolderZiped { get; private set; }

        internal string ProgramExeName { get; private set; }

        internal string ProgramName { get; private set; }
        /// <summary>
        /// 文件大小
        /// </summary>
        internal long Size { get; private set; }

        internal long DownloadSize { get; set; }
        internal int Percent { get; set; }

        internal ZipingFolder(string zipingFolder, string programExeName,string programName)
        {
            LocalFolderZiped = zipingFolder;
            ProgramExeName = programExeName;
            ProgramName = programName;
            Size =  GetDirectorySize(LocalFolderZiped);
            SupportMultiThread = false;
            Percent = 0;
            DownloadSize = 0;
        }

        /// <summary>
        /// Walks the subfolders first, then adds the lengths of this folder's own files. For
        /// example, a folder holding a 10-byte file and a subfolder with a 5-byte file ends at 15.
        /// The constructor calls it once, while the field still starts from 0.
        /// </summary>
        private long GetDirectorySize(string directory)
        {
            DirectoryInfo[] dis = new DirectoryInfo(directory).GetDirectories();
            if (dis.Length > 0)
            {
                for (int i = 0; i < dis.Length; i++)
                {
                    GetDirectorySize(dis[i].FullName);
                }
            }
            FileInfo[] fis = new DirectoryInfo(directory).GetFiles();
            foreach (FileInfo temp in fis)
            {
                _size += temp.Length;
            }
            return _size;
        }
    }
}
