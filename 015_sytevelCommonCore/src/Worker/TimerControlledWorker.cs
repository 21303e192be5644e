using System;
using System.Threading;
using System.Threading.Tasks;

namespace sytevel.Common.Core.Worker
{
    /// <summary>
    /// Base of the background workers: a timer calls <see cref="Work"/> every <see cref="Frequency"/>
    /// seconds. Subclasses do the work and keep <see cref="IsWorking"/> themselves to drop ticks that
    /// arrive while a run is still going. Runs of all workers in a process take turns: they share the
    /// process's cached service clients, and each run closes the one it used.
    /// </summary>
    public abstract class TimerControlledWorker : IDisposable
    {
        private static readonly SemaphoreSlim runs = new SemaphoreSlim(1, 1);

        private int frequency;

        /// <summary>
        /// The timer starts here already (first tick after <paramref name="frequencySeconds"/> seconds);
        /// zero or less starts none.
        /// </summary>
        protected TimerControlledWorker(int frequencySeconds, string caption)
        {
            Caption = caption;
            AutoEvent = new AutoResetEvent(false);
            // A tick waits for the other worker's run without holding a thread; an async Work returns at its
            // first await, its run lasts until it clears IsWorking.
            TimerDelegate = async state =>
            {
                if (IsWorking)
                {
                    return;
                }
                await runs.WaitAsync();
                try
                {
                    Work(state);
                    while (IsWorking)
                    {
                        await Task.Delay(100);
                    }
                }
                finally
                {
                    runs.Release();
                }
            };
            Frequency = frequencySeconds;
        }

        public string Caption { get; protected set; }

        public bool IsWorking { get; protected set; }

        protected Timer Timer { get; set; }

        protected TimeSpan DueTime { get; set; }

        protected TimerCallback TimerDelegate { get; set; }

        protected AutoResetEvent AutoEvent { get; set; }

        /// <summary>
        /// Seconds between two runs. A new positive value replaces the running timer; zero or less
        /// only stores the value.
        /// </summary>
        public virtual int Frequency
        {
            get
            {
                return frequency;
            }
            set
            {
                frequency = value;
                if (frequency > 0)
                {
                    Timer?.Dispose();
                    DueTime = TimeSpan.FromSeconds(frequency);
                    Timer = new Timer(TimerDelegate, AutoEvent, DueTime, DueTime);
                }
            }
        }

        public virtual void Work(object stateInfo)
        {
        }

        public virtual void Dispose()
        {
            Timer?.Dispose();
            Timer = null;
        }
    }
}
