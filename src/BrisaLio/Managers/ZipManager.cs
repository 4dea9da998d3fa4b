/*
 * Creates and starts zip and unzip jobs and keeps each kind in its own list, locking that list
 * while adding. Each job starts before it is recorded, so a Start that throws leaves its list
 * unchanged.
 */
using System.Collections.Generic;
using System.IO.Compression;
using WebDownload;

namespace BrisaLio.Managers
{
    public class ZipManager
    {
        private static ZipManager _instance = new ZipManager();
        private List<MultiThreadZip> listMultiThreadZips;
        private List<MultiThreadUnZip> listMultiThreadUnZips;
        public static ZipManager Instance
        {
            get { return _instance; }
        }
        public ZipManager()
        {
            listMultiThreadZips = new List<MultiThreadZip>();
            listMultiThreadUnZips = new List<MultiThreadUnZip>();
        }
        public MultiThreadZip NewZipFolder(string programPath, string programExeName, string programName)
        {
            MultiThreadZip mtz = new MultiThreadZip(programPath, programExeName, programName, 1);
            mtz.Start();
            lock (listMultiThreadZips)
            {
                listMultiThreadZips.Add(mtz);
            }
            return mtz;
        }
        /// <summary>
        /// Takes the archive path as its first argument. The returned job is already running and is
        /// also kept in listMultiThreadUnZips.
        /// </summary>
        public MultiThreadUnZip NewUnZipFileToFolder(string zipFile, string programPath, string programExeName, string programName)
        {
            MultiThreadUnZip mtdu = new MultiThreadUnZip(zipFile, programPath, programExeName, programName);
            mtdu.Start();
            lock (listMultiThreadUnZips)
            {
                listMultiThreadUnZips.Add(mtdu);
            }
            return mtdu;
           
        }
    }
}
