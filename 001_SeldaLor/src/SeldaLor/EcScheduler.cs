/*
 * Runs jobs through two processing phases under one shared lock. CreateJob registers a handler and
 * returns its Job, which starts in EStopped, and StartJob puts the job into the first phase.
 * ProcessWithoutGuiAccess runs the handler's first callback and moves the job to the second phase;
 * ProcessWithGuiAccess runs the second callback and sets the job back to EStopped. StopJob only
 * raises an abort flag, which is checked once after the first callback. Job state is read and
 * written under syncRoot, while handler callbacks run outside the lock on snapshots of the list.
 */
namespace SeldaLor
{
    using EcResources.Logger;
    using System;
    using System.Collections.Generic;
    using System.IO.Ports;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Threading;

    public class EcScheduler
    {
        /// <summary>
        /// Registered jobs. syncRoot guards this list together with each job's Status, Abort and
        /// Modified.
        /// </summary>
        private readonly List<Job> jobs = new List<Job>();
        private readonly object syncRoot = new object();

        public void ProcessWithoutGuiAccess()
        {
            try
            {
                // The filtered snapshot lets callbacks run without holding the lock, so other
                // threads can add, remove, start or stop jobs in the meantime.
                List<Job> jobsByStatus = this.GetJobsByStatus(EJobStatus.EStep1WithoutGui);
                foreach (Job job in jobsByStatus)
                {
                    this.SetJobStatus(job, EJobStatus.ERunning);
                    try
                    {
                        job.Handler.OnProcessWithoutGuiAccess();
                    }
                    catch (Exception exception)
                    {
                        // A failing first callback stops its job, and the loop continues with the
                        // next job.
                        LogManager.GlobalLogger.LogException(AppStrings.ResourceStrings.eE(), exception);
                        this.SetJobStatus(job, EJobStatus.EStopped);
                        continue;
                    }
                    // Abort is read only here, after the callback returns. A StopJob call made
                    // while the callback runs still lets the callback finish; the job then ends in
                    // EStopped instead of reaching the second phase.
                    if (this.IsAbortRequested(job))
                    {
                        this.SetJobStatus(job, EJobStatus.EStopped);
                    }
                    else
                    {
                        this.SetJobStatus(job, EJobStatus.EStep2WithGui);
                    }
                }
            }
            catch (Exception exception)
            {
                LogManager.GlobalLogger.LogException(AppStrings.ResourceStrings.eE(), exception);
            }
        }

        public void ProcessWithGuiAccess()
        {
            try
            {
                List<Job> jobsByStatus = this.GetJobsByStatus(EJobStatus.EStep2WithGui);
                foreach (Job job in jobsByStatus)
                {
                    this.SetJobStatus(job, EJobStatus.ERunning);
                    // This phase does not check the abort flag. An exception from this callback
                    // reaches the outer catch, which ends this call's loop and leaves that job in
                    // ERunning.
                    job.Handler.OnProcessWithGuiAccess();
                    this.SetJobStatus(job, EJobStatus.EStopped);
                }
            }
            catch (Exception exception)
            {
                LogManager.GlobalLogger.LogException(AppStrings.ResourceStrings.ee(), exception);
            }
        }

        private List<Job> GetJobsByStatus(EJobStatus status)
        {
            // Monitor.Enter with Exit in finally works like a lock statement, so the lock is
            // released even when the query throws.
            Monitor.Enter(this.syncRoot);
            try
            {
                return (from j in this.jobs
                        where j.Status == status
                        select j).ToList();
            }
            finally
            {
                Monitor.Exit(this.syncRoot);
            }
        }

        private bool IsAbortRequested(Job job)
        {
            if (InternalError.Assert(job != null, AppStrings.ResourceStrings.eF()))
            {
                return false;
            }
            Monitor.Enter(this.syncRoot);
            try
            {
                return job.Abort;
            }
            finally
            {
                Monitor.Exit(this.syncRoot);
            }
        }

        private void SetJobStatus(Job job, EJobStatus status)
        {
            if (InternalError.Assert(job != null, AppStrings.ResourceStrings.ef()))
            {
                return;
            }
            Monitor.Enter(this.syncRoot);
            try
            {
                job.Status = status;
                // Every status change stamps Modified, which IsJobStopped uses to measure how long
                // a job has been stopped.
                job.Modified = DateTime.Now;
            }
            finally
            {
                Monitor.Exit(this.syncRoot);
            }
        }

        public Job CreateJob(IJobHandler jobHandler)
        {
            if (InternalError.Assert(jobHandler != null, AppStrings.ResourceStrings.eG()))
            {
                return null;
            }
            Monitor.Enter(this.syncRoot);
            try
            {
                // A new Job keeps the default status EStopped, the first enum value, and Abort
                // false, so it does nothing until StartJob is called.
                Job item = new Job
                {
                    Handler = jobHandler
                };
                this.jobs.Add(item);
                return item;
            }
            finally
            {
                Monitor.Exit(this.syncRoot);
            }
        }

        public void RemoveJob(Job job)
        {
            if (InternalError.Assert(job != null, AppStrings.ResourceStrings.eg()))
            {
                return;
            }
            Monitor.Enter(this.syncRoot);
            try
            {
                // Removing a job that is not in the list does nothing. A job removed while it is
                // in a snapshot is still processed in that pass.
                this.jobs.Remove(job);
            }
            finally
            {
                Monitor.Exit(this.syncRoot);
            }
        }

        public void StartJob(Job job)
        {
            if (InternalError.Assert(job != null, AppStrings.ResourceStrings.eH()))
            {
                return;
            }
            Monitor.Enter(this.syncRoot);
            try
            {
                // Starting a job clears any earlier abort request, so StopJob only takes effect
                // when it is called after StartJob.
                job.Status = EJobStatus.EStep1WithoutGui;
                job.Abort = false;
                job.Modified = DateTime.Now;
            }
            finally
            {
                Monitor.Exit(this.syncRoot);
            }
        }

        public void StopJob(Job job)
        {
            if (InternalError.Assert(job != null, AppStrings.ResourceStrings.eh()))
            {
                return;
            }
            Monitor.Enter(this.syncRoot);
            try
            {
                job.Abort = true;
            }
            finally
            {
                Monitor.Exit(this.syncRoot);
            }
        }

        /// <summary>
        /// Returns true only for a job in EStopped. When sinceMinSeconds is given, it also requires
        /// that more than that many seconds have passed since Modified. For example, a job stopped
        /// at 10:00:00 with sinceMinSeconds 5 returns false at 10:00:05 and true just after.
        /// </summary>
        public bool IsJobStopped(Job job, int? sinceMinSeconds = new int?())
        {
            if (InternalError.Assert(job != null, AppStrings.ResourceStrings.eI()))
            {
                return false;
            }
            Monitor.Enter(this.syncRoot);
            try
            {
                if (job.Status != EJobStatus.EStopped)
                {
                    return false;
                }
                if (sinceMinSeconds == null)
                {
                    return true;
                }
                // AddSeconds throws if the result leaves the DateTime range, for example a
                // negative value on a new job whose Modified is still DateTime.MinValue. That case
                // is treated as not stopped long enough and returns false.
                try
                {
                    if (DateTime.Now > job.Modified.AddSeconds((double) sinceMinSeconds.Value))
                    {
                        return true;
                    }
                }
                catch
                {
                }
                return false;
            }
            finally
            {
                Monitor.Exit(this.syncRoot);
            }
        }

        public enum EJobStatus
        {
            EStopped,
            ERunning,
            EStep1WithoutGui,
            EStep2WithGui
        }

        public class Job
        {
            private EJobStatus status;
            private bool abort;
            private DateTime modified;
            private IJobHandler handler;

            public Job()
            {
            }

            public EJobStatus Status
            {
                get => this.status;
                set => this.status = value;
            }

            public bool Abort
            {
                get => this.abort;
                set => this.abort = value;
            }

            public DateTime Modified
            {
                get => this.modified;
                set => this.modified = value;
            }

            public IJobHandler Handler
            {
                get => this.handler;
                set => this.handler = value;
            }
        }

        public interface IJobHandler
        {
            void OnProcessWithoutGuiAccess();
            void OnProcessWithGuiAccess();
        }
    }
}
