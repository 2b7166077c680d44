/*
 * Makes a SynchronizationContext awaitable, so awaiting it resumes the rest of the async method on
 * that context.
 */
using System;
using System.IO.Packaging;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Flex.Desktop.Addin.Utilities
{
    public static class SynchronizationContextExtensions
    {
        public static SynchronizationContextAwaiter GetAwaiter(this SynchronizationContext context)
        {
            return new SynchronizationContextAwaiter(context);
        }
    }

    public struct SynchronizationContextAwaiter : INotifyCompletion
    {
        private static readonly SendOrPostCallback _postCallback = state => ((Action) state)();

        private readonly SynchronizationContext _context;

        public SynchronizationContextAwaiter(SynchronizationContext context)
        {
            _context = context;
        }

        /// <summary>
        /// When code is already running on that context, the continuation runs inline without a
        /// post.
        /// </summary>
        public bool IsCompleted => _context == SynchronizationContext.Current;

        public void OnCompleted(Action continuation)
        {
            // Otherwise the continuation is posted as the callback state and invoked by the shared
            // static delegate.
            _context.Post(_postCallback, continuation);
        }

        public void GetResult()
        {
        }
    }
}
