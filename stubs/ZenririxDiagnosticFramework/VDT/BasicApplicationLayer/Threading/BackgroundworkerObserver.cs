// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: keeps the workers to stop at program end).
using System;
using System.ComponentModel;

namespace VDT.BasicApplicationLayer.Threading
{
    /// <summary>
    /// Remembers background workers of the whole program (all instances share one list), so
    /// that KillAllWorkers can ask the running ones to stop when the program closes.
    /// </summary>
    public class BackgroundworkerObserver
    {
        private static readonly WeakList<BackgroundWorker> lstWorkers = new WeakList<BackgroundWorker>();

        public void AddBackgroundWorker(BackgroundWorker worker)
        {
            lstWorkers.Add(worker);
        }

        /// <summary>
        /// Asks every busy worker that supports cancellation to stop.
        /// </summary>
        public void KillAllWorkers()
        {
            foreach (BackgroundWorker worker in lstWorkers.Alive(true))
            {
                try
                {
                    if (worker.IsBusy && worker.WorkerSupportsCancellation)
                    {
                        worker.CancelAsync();
                    }
                }
                catch (InvalidOperationException)
                {
                    // The worker ended meanwhile.
                }
            }
        }
    }
}
