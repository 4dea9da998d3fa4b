/*
 * Keeps one shared, process-wide list of MultiThreadDownload jobs. NewDownload builds and starts
 * each job before recording it, and Remove and RemoveAll drop jobs from the list. Adding and
 * removing lock on the list itself.
 */
using System;
using System.Collections.Generic;
using WebDownload;
using System.IO;

namespace BrisaLio.Managers
{
    public class DownloadManager
    {
        /// <summary>
        /// Created when the type initializes. The constructor is public, so separately constructed
        /// managers each get their own list.
        /// </summary>
        private static DownloadManager _instance = new DownloadManager();
        private List<MultiThreadDownload> listMultiThreadDownloads;
        public static DownloadManager Instance
        {
            get { return _instance; }
        }
        public List<MultiThreadDownload> Lists
        {
            get
            {
                return listMultiThreadDownloads;
            }
        }
        public int NumDownloads
        {
            get
            {
                return listMultiThreadDownloads.Count;
            }
        }
        /// <summary>
        /// An index below zero or at or past Count throws ArgumentOutOfRangeException, which is
        /// turned into a null result. For example, index 3 with three downloads returns null.
        /// </summary>
        public MultiThreadDownload GetDownload(int index)
        {
            try
            {
                return listMultiThreadDownloads[index];
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }
        public DownloadManager()
        {
            listMultiThreadDownloads = new List<MultiThreadDownload>();
        }
        public MultiThreadDownload NewDownload(string webSource, string localSavePath, int threadNumber)
        {
            MultiThreadDownload mtd = new MultiThreadDownload(webSource, localSavePath, threadNumber);
            // Start runs before Add, so if Start throws, the list is left unchanged.
            mtd.Start();
            lock (listMultiThreadDownloads)
            {
                listMultiThreadDownloads.Add(mtd);
            }
            return mtd;
        }
        public void Remove(MultiThreadDownload download)
        {
            lock (listMultiThreadDownloads)
            {
                // Only unfinished downloads are removed. One whose State is Finish stays in the
                // list.
                if (download.State != DownloadState.Finish)
                {
                    listMultiThreadDownloads.Remove(download);
                }
            }
        }
        internal void RemoveAll(MultiThreadDownload download)
        {
            lock (listMultiThreadDownloads)
            {
                if (download.State != DownloadState.Finish)
                {
                    // An unfinished download is paused before its file at FullPath is deleted. The
                    // entry is then removed whatever its state.
                    download.Pause();
                }
                File.Delete(download.FullPath);
                listMultiThreadDownloads.Remove(download);
            }
        }
    }

}
