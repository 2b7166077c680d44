using System;
using System.Collections.Generic;
using Autodesk.Revit.UI;
using Serilog;

namespace Flex.Desktop.Addin.ExternalEvents
{
    /// <summary>
    /// Hands arguments from any thread to Revit, which runs the handler later on its own API
    /// thread through the ExternalEvent, once for each argument in the order raised.
    /// </summary>
    public abstract class FlexEventWrapper<T> : IExternalEventHandler
    {
        private readonly object @lock;
        private readonly Queue<T> savedArgs = new Queue<T>();
        private ExternalEvent revitEvent;
        private readonly ILogger log;

        public abstract void Execute(UIApplication app, ILogger logger, T args);

        public FlexEventWrapper()
        {
            this.revitEvent = ExternalEvent.Create(this);
            @lock = new object();
            this.log = Log.ForContext(this.GetType());
        }

        public void Execute(UIApplication app)
        {
            T[] queued;
            // Taking and clearing under the lock means a Raise arriving during a run is kept for
            // the next run, not delivered twice.
            lock (@lock)
            {
                queued = this.savedArgs.ToArray();
                this.savedArgs.Clear();
            }
            // A fresh correlation id per run groups that run's log lines.
            var innerLogger = this.log.ForContext("CorrelationId", Guid.NewGuid());
            foreach (var args in queued)
            {
                this.Execute(app, innerLogger, args);
            }
        }

        public string GetName()
        {
            return GetType().Name;
        }

        public void Raise(T args)
        {
            // Every Raise before Execute is queued; the next run hands each to the handler.
            lock (@lock)
            {
                this.savedArgs.Enqueue(args);
            }
            this.revitEvent.Raise();
        }
    }
}
