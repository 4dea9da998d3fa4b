/*
 * Holds three private event-handler methods shaped for a BackgroundWorker and a plain EventArgs
 * event. The DoWork handler blocks its thread for one second, and the other two have empty bodies.
 */
using System;
using System.ComponentModel;
using BrisaLio.Managers;
using System.Windows;
using BrisaLio.Model;
using WebDownload;

namespace BrisaLio.VM
{
    class old
    {
        private void DownloadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            System.Threading.Thread.Sleep(1000);
        }
        private void DownloadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

        }
        private void letolt_DownloadSucces(object sender, EventArgs e)
        {

        }
    }
}
