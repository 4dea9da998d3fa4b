/*
 * Holds the state of one HTTP download: the remote and local paths, the total size learned from a
 * first ranged GET, the shared block list and the output file stream. InitFile must run before any
 * worker calls WriteData, because it creates both the block list sized from the response and the
 * file. Workers call GetServerResponse with their block to get a stream starting at that block,
 * then call WriteData to place bytes at absolute file offsets. Close releases the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using WebDownload.DownBlockModules;

namespace WebDownload
{
    class DownloadFile
    {
        /// <summary>
        /// 存储文件流
        /// </summary>
        private FileStream fstream = null;

        /// <summary>
        /// Finished means the block list's downloaded byte count equals Size exactly; the
        /// coordinator keeps polling until this holds.
        /// </summary>
        internal bool IsDownloadFinish { get { return downBlocks.DownSize == Size; } }
        /// <summary>
        /// Only ever set to true, in the constructor; CreateDownloadThread reads it to decide
        /// whether more than one worker may run.
        /// </summary>
        internal bool SupportMultiThread { get; private set; }

        /// <summary>
        /// 网络文件的地址
        /// </summary>
        internal string RemoteAddr { get; private set; }

        /// <summary>
        /// 保存到本地的地址
        /// </summary>
        internal string LocalAddr { get; private set; }

        /// <summary>
        /// 文件大小
        /// </summary>
        internal long Size { get; private set; }

        private DownBlockList downBlocks;
        internal DownBlockList DownBlocks { get { return downBlocks; } }

        /// <summary>
        /// 初始化文件信息以及存储用的文件
        /// </summary>
        /// <returns></returns>

        internal void InitFile()
        {
            HttpWebResponse rps = GetServerResponse();
            if (rps != null)
            {
                // Both 200 and 206 are accepted because the probe asks for the range from byte 0,
                // which a server may answer with the whole body or with a partial response
                // covering all of it. Any other status leaves Size at 0, which the coordinator
                // treats as nothing to download.
                if ((rps.StatusCode == HttpStatusCode.OK) || (rps.StatusCode == HttpStatusCode.PartialContent))

                {
                    Size = rps.ContentLength;
                }
                else
                {
                    Size = 0;
                }
                // The probe response is used only for its length and is closed before any body is
                // read.
                rps.Close();
                downBlocks = new DownBlockList(Size);
                try
                {
                    // FileMode.Create truncates any existing file at LocalAddr, so each InitFile
                    // starts from an empty file.
                    fstream = new System.IO.FileStream(LocalAddr, FileMode.Create);
                }
                catch (Exception ex)
                {
                    Logger.log(ex);
                    // nincs hova menteni: nincs mit letölteni
                    Size = 0;
                }
            }
            else
            {
                Logger.log("Server response failed");
            }
        }

        object requestLock = new object();

        internal DownloadFile(string remoteAddr, string LocalAddr)
        {
            RemoteAddr = remoteAddr;
            this.LocalAddr = LocalAddr;
            Size = 0;
            SupportMultiThread = true;
            // An empty list lets the progress properties be read before InitFile replaces it with
            // one sized to the file.
            this.downBlocks = DownBlockList.Empty();
        }



        internal bool WriteData(long position, byte[] buffer, int bufferReadStart, int bufferReadLength)
        {
            // Seek and Write share one stream position, so the lock keeps another worker's seek
            // from landing between them.
            lock (fstream)//Lock
            {
                try
                {
                    fstream.Seek(position, SeekOrigin.Begin);
                    fstream.Write(buffer, bufferReadStart, bufferReadLength);
                }
                catch (Exception ex)
                {
                    Logger.log(ex);
                    return false;
                }
                return true;
            }

        }

       



        /// <summary>
        /// 获取用于下载的响应流
        /// </summary>
        /// <param name="block"></param>
        /// <returns></returns>
        internal HttpWebResponse GetServerResponse(DownBlock block = null)
        {
            // Requests are built and sent one at a time under this lock, and GetResponse waits for
            // the headers inside it.
            lock (requestLock)
            {
                HttpWebRequest rqst;
                try
                {
                    rqst = WebRequest.Create(new Uri(RemoteAddr)) as HttpWebRequest;
                }
                catch (NotSupportedException)
                {
                    return null;
                }
                rqst.Method = "GET";

                // A single value asks for an open-ended range from that offset to the end of the
                // file.
                if (block != null)
                {
                    rqst.AddRange(block.Start);
                }
                else
                {
                    rqst.AddRange(0);
                }
                // Raising the per-host connection limit lets one ranged response per worker stay
                // open at the same time.
                rqst.ServicePoint.ConnectionLimit = 1000;
                try
                {
                    return rqst.GetResponse() as HttpWebResponse;
                }
                catch (WebException webEx)
                {
                    Logger.log(webEx);
                    return null;
                }
            }
        }
        internal void Close()
        {
            // file not exist, not even create

            if (fstream != null)
            {
                fstream.Close();
            }
        }
    }
}
