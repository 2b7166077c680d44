using System;
using Autodesk.Revit.UI;
using Serilog;

namespace Flex.Desktop.Addin.ExternalEvents
{
    /// <summary>
    /// Hands one argument from any thread to Revit, which runs the handler later on its own API
    /// thread through the ExternalEvent.
    /// </summary>
    public abstract class FlexEventWrapper<T> : IExternalEventHandler
    {
        private readonly object @lock;
        private T savedArgs;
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
            T args;
            // Taking and clearing under the lock means a Raise arriving during a run is kept for
            // the next run, not delivered twice.
            lock (@lock)
            {
                args = this.savedArgs;
                this.savedArgs = default;
            }
            // A fresh correlation id per run groups that run's log lines.
            var innerLogger = this.log.ForContext("CorrelationId", Guid.NewGuid());
            this.Execute(app, innerLogger, args);
        }

        public string GetName()
        {
            return GetType().Name;
        }

        public void Raise(T args)
        {
            // A second Raise before Execute overwrites the earlier args; only the latest reaches
            // the handler.
            lock (@lock)
            {
                this.savedArgs = args;
            }
            this.revitEvent.Raise();
        }
    }
}
