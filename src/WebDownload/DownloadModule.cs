/*
 * Lists the possible states of a download and of a zip job, including error cases.
 */
using System.IO.Compression;

namespace WebDownload
{
    public enum DownloadState
    {
        Waiting, RequestingServer, RequestingBlock, Downloading, Finish, Pause,
        IOError, RequestingServerError, NoJob
    }
    public enum ZipState
    {
        Waiting, Ziping, Finish, IOError, NoJob
    }
 
}
