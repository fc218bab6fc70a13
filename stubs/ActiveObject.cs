// Stand-in for the platform's active objects (Ixvera.IFace.AO): each active object has one
// background worker thread that runs the scheduled actions one at a time, in order.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Ixvera.IFace.AO
{
    public interface IActiveObject
    {
        void Schedule(Action action);

        /// <summary>True only on the active object's own worker thread.</summary>
        bool IsScheduled { get; }

        Inner<T> CreateInner<T>(T value);
    }

    /// <summary>Holds a value that belongs to one active object.</summary>
    public class Inner<T>
    {
        public T Value { get; }

        internal Inner(T value)
        {
            Value = value;
        }
    }

    public static class ActiveObjectFactory
    {
        public static IActiveObject CreateActiveObject()
        {
            return new ActiveObject();
        }

        private class ActiveObject : IActiveObject
        {
            private readonly BlockingCollection<Action> mActions = new BlockingCollection<Action>();
            private readonly Thread mWorker;

            internal ActiveObject()
            {
                mWorker = new Thread(Run) { IsBackground = true, Name = "ActiveObject" };
                mWorker.Start();
            }

            public bool IsScheduled => Thread.CurrentThread == mWorker;

            public void Schedule(Action action)
            {
                mActions.Add(action);
            }

            public Inner<T> CreateInner<T>(T value)
            {
                return new Inner<T>(value);
            }

            /// <summary>An action that throws is reported on standard error; the next one still runs.</summary>
            private void Run()
            {
                foreach (Action action in mActions.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("Active object action failed: " + e);
                    }
                }
            }
        }
    }
}
