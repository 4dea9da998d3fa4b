/*
 * One worker of a download: it takes a block from the shared block list, opens a response ranged
 * from the block's start, and copies the stream into the file in 256-byte reads, growing the block
 * as it goes. The coordinator polls its State to decide when to replace it, and Pause aborts its
 * thread. The IO-error, web-error, abort and normal-end paths all hand the block to
 * BlockFinishCheck.
 */
using System.Threading;

namespace WebDownload
{
    /// <summary>
    /// 下载线程实现类  
    /// 继承Runnable
    /// </summary>
    class DownloadThreadSingle : Runnable
    {
        private DownloadFile downloadFile;
        System.Net.HttpWebResponse response;

        // 已经下载完的量
        public long downloadLength { get; private set; }

        /// <summary>
        /// 下载线程当前正在负责下载的数据块
        /// </summary>
        internal DownBlockModules.DownBlock jobBlock { get; private set; }

        /// <summary>
        /// 获取当前下载线程状态
        /// </summary>
        internal DownloadState State { get; set; }

        /// <summary>
        /// 线程执行体
        /// </summary>
        internal override void Execute()
        {
            // 下载过程中出现异常状态则退出下载
            // 切换到其他状态也是退出下载(暂停,结束)
            try
            {


                State = DownloadState.RequestingBlock;
                // 申请一个下载块(队列中已存在的、新扩充的)
                jobBlock = downloadFile.DownBlocks.AllocateDownBlock();
                // A null block means nothing is left to hand out. Returning from inside the try
                // skips DownloadFinish, so NoJob stays visible to the coordinator.
                if (jobBlock == null)
                {
                    State = DownloadState.NoJob;
                    return;
                }


                // 申请一个的连接流

                State = DownloadState.RequestingServer;

                response = downloadFile.GetServerResponse(jobBlock);
                // This return also skips DownloadFinish and leaves RequestingServerError set; the
                // coordinator counts that state but keeps the worker.
                if (response == null)
                {
                    State = DownloadState.RequestingServerError;
                    return;
                }



                // 为了记录上传量
                downloadLength = 0;

                State = DownloadState.Downloading;
                byte[] buffer = new byte[256];
                int readSize = 0;
                int readSized;
                do
                {
                    // 接受数据
                    long writeStart = jobBlock.End;
                    // writeStart is taken before Extend moves the block end, so each chunk lands
                    // where the block ended before this read. The failure path rolls End back to
                    // that value.
                    readSize = response.GetResponseStream().Read(buffer, 0, buffer.Length);
                    // 扩大已下载块的大小
                    // 扩大的长度是从响应流读到的长度（可能会比 buffer 的长度小）
                    readSized = downloadFile.DownBlocks.Extend(jobBlock, readSize);
                    // Extend returns how many of the read bytes the block may keep. When that is
                    // below 1, the loop ends and the thread goes through DownloadFinish.
                    if (readSized < 1)
                    {
                        break;
                    }
                    // 将 buffer 写入到文件的 writeStart 位置
                    // 只保存实际扩大了的部分
                    if (!downloadFile.WriteData(writeStart, buffer, 0, readSized))
                    {
                        // 写入失败: 已扩大的部分不算下载
                        jobBlock.End = writeStart;
                        throw new System.IO.IOException("WriteData failed");
                    }
                    downloadLength += readSized;
                }
                while (this.State == DownloadState.Downloading);

            }
            catch (System.IO.IOException)
            {
                State = DownloadState.IOError;

                DownloadError();
                return;
            }
            catch (System.Net.WebException)
            {
                State = DownloadState.RequestingServerError;

                DownloadError();
                return;
            }
            catch (ThreadAbortException)
            {
                // Pause aborts the thread, and the abort is handled like a normal finish, so the
                // partly filled block still goes through BlockFinishCheck.
                DownloadFinish();

                return;
            }


            DownloadFinish();

        }
        private void DownloadError()
        {
            if (response != null)
            {
                response.Close();
            }

            // バッファ過不足検査
            downloadFile.DownBlocks.BlockFinishCheck(jobBlock);

        }
        private void DownloadFinish()
        {
            {
                State = DownloadState.Finish;
                if (response != null)
                {
                    response.Close();
                }
                if (jobBlock == null)
                {
                    // Without a block, the worker calls Execute again on the same thread to
                    // request one.
                    Execute();
                    return;
                }
                // バッファ過不足検査
                downloadFile.DownBlocks.BlockFinishCheck(jobBlock);

            }
        }

        internal DownloadThreadSingle(DownloadFile downloadFile)
        {
            this.downloadFile = downloadFile;
            // Waiting is not a state the coordinator acts on, so a new worker is left alone until
            // its state changes.
            State = DownloadState.Waiting;
        }
        internal void Pause()
        {
            Abort();
        }
    }
}
