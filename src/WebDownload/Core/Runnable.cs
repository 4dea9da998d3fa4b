/*
 * Base for classes whose Execute body runs on its own thread: the constructor binds a thread to
 * Execute and Start runs it. NewThread replaces that thread so a finished or aborted run can be
 * started again, since a Thread object can only be started once.
 */
using System;
using System.Threading;

namespace WebDownload
{
    public abstract class Runnable
    {
        Thread _thread;

        public Runnable()
        {
            NewThread();
        }

        internal abstract void Execute();

        public void Start()
        {
            if (_thread != null)
            {
                _thread.Start();
                return;
            }
            throw new Exception("Szállkezelési hiba Module:" + this.ToString() + " Hiba a Start Thread method-ban!");
        }

        internal void Abort()
        {
            _thread.Abort();
        }

        internal Thread NewThread()
        {
            _thread = new System.Threading.Thread(Execute);
            return _thread;
        }
    }
}
