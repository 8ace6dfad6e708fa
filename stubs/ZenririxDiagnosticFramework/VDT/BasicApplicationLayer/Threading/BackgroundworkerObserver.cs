// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: keeps the workers to stop at program end).
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace VDT.BasicApplicationLayer.Threading
{
    /// <summary>
    /// Remembers background workers of the whole program (all instances share one list), so
    /// that KillAllWorkers can ask the running ones to stop when the program closes.
    /// </summary>
    public class BackgroundworkerObserver
    {
        private static readonly List<WeakReference> lstWorkers = new List<WeakReference>();

        public void AddBackgroundWorker(BackgroundWorker worker)
        {
            if (worker == null)
            {
                return;
            }
            lock (lstWorkers)
            {
                lstWorkers.RemoveAll(w => !w.IsAlive);
                lstWorkers.Add(new WeakReference(worker));
            }
        }

        /// <summary>
        /// Asks every busy worker that supports cancellation to stop.
        /// </summary>
        public void KillAllWorkers()
        {
            List<BackgroundWorker> workers = new List<BackgroundWorker>();
            lock (lstWorkers)
            {
                foreach (WeakReference reference in lstWorkers)
                {
                    BackgroundWorker worker = reference.Target as BackgroundWorker;
                    if (worker != null)
                    {
                        workers.Add(worker);
                    }
                }
                lstWorkers.Clear();
            }
            foreach (BackgroundWorker worker in workers)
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
