// Stand-in for the host framework's active objects (Ixvera.IFace.AO): one worker thread per
// object that runs the scheduled actions one at a time, in order.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.AO
{
    public interface IActiveObject
    {
        /// <summary>True only when called on this object's own worker thread.</summary>
        bool IsScheduled { get; }

        void Schedule(Action action);
    }

    public static class ActiveObjectFactory
    {
        public static IActiveObject CreateActiveObject()
        {
            return new ActiveObject();
        }

        private class ActiveObject : IActiveObject
        {
            private readonly BlockingCollection<Action> _mQueue = new BlockingCollection<Action>();
            private readonly Thread _mWorker;

            public ActiveObject()
            {
                _mWorker = new Thread(Run) { IsBackground = true, Name = "ActiveObject" };
                _mWorker.Start();
            }

            public bool IsScheduled
            {
                get { return Thread.CurrentThread == _mWorker; }
            }

            public void Schedule(Action action)
            {
                _mQueue.Add(action);
            }

            private void Run()
            {
                foreach (Action action in _mQueue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        Dus.FatalException(ex);
                    }
                }
            }
        }
    }
}
