/*
 * Keeps an abort flag in a ManualResetEvent: signaled means running, reset means aborted, and
 * Aborted polls it with a zero timeout instead of waiting.
 */
using System.Threading;


namespace GALRALIX.DatabaseModel.Disk
{
    public abstract class AAbortObserver
    {
        ManualResetEvent event_ = new ManualResetEvent(true);

        /// <summary>
        /// Gets observer state
        /// </summary>
        public bool Aborted
        {
            get { return !event_.WaitOne(0, false); }
            set { if (value)
                    event_.Reset();
                  else
                    event_.Set();
            }
        }
    }
}
