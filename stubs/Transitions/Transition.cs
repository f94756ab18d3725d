// Stand-in for the Transitions animation library, which no package registry serves. It holds only
// what the notifier and the pop-up forms call: a linear transition of numeric properties (Opacity,
// Top) of controls over a given time, run on each target's UI thread, and one completion event.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Transitions
{
    public interface ITransitionType
    {
        /// <summary>
        /// Share of the way done, 0 to 1, after the given milliseconds; completed when done.
        /// </summary>
        double Progress(double elapsedMs, out bool completed);
    }

    public class TransitionType_Linear : ITransitionType
    {
        private readonly double m_TransitionTime;

        public TransitionType_Linear(int transitionTimeMs)
        {
            m_TransitionTime = Math.Max(1, transitionTimeMs);
        }

        public double Progress(double elapsedMs, out bool completed)
        {
            completed = elapsedMs >= m_TransitionTime;
            return completed ? 1.0 : elapsedMs / m_TransitionTime;
        }
    }

    public class Transition
    {
        public class Args : EventArgs
        {
        }

        private class Animated
        {
            public object Target;
            public PropertyInfo Property;
            public double Start;
            public double End;
        }

        private const int cIntervalMs = 15;

        public event EventHandler<Args> TransitionCompletedEvent;

        private readonly ITransitionType m_Type;
        private readonly List<Animated> m_Properties = new List<Animated>();
        private System.Threading.Timer m_Timer;
        private DateTime m_StartTime;
        private int m_Completed, m_Busy;

        public Transition(ITransitionType type)
        {
            m_Type = type;
        }

        public void add(object target, string propertyName, object destinationValue)
        {
            PropertyInfo property = target.GetType().GetProperty(propertyName);
            if (property == null)
                throw new ArgumentException("No property " + propertyName + " on " + target.GetType());
            m_Properties.Add(new Animated
            {
                Target = target,
                Property = property,
                End = Convert.ToDouble(destinationValue)
            });
        }

        public void run()
        {
            onTarget(a => a.Start = Convert.ToDouble(a.Property.GetValue(a.Target, null)));
            m_StartTime = DateTime.Now;
            m_Timer = new System.Threading.Timer(onTick, null, 0, cIntervalMs);
        }

        private void onTick(object state)
        {
            // One tick at a time: a tick that waits for a busy UI thread holds a pool thread, and
            // the ticks behind it are skipped instead of holding more.
            if (m_Completed != 0 || Interlocked.Exchange(ref m_Busy, 1) != 0)
                return;
            try
            {
                tick();
            }
            finally
            {
                Interlocked.Exchange(ref m_Busy, 0);
            }
        }

        private void tick()
        {
            bool completed;
            double progress = m_Type.Progress((DateTime.Now - m_StartTime).TotalMilliseconds, out completed);
            if (completed && Interlocked.Exchange(ref m_Completed, 1) != 0)
                return;
            onTarget(a =>
            {
                double value = a.Start + (a.End - a.Start) * progress;
                a.Property.SetValue(a.Target, Convert.ChangeType(a.Property.PropertyType == typeof(int) ? Math.Round(value) : value, a.Property.PropertyType), null);
            });
            if (completed)
            {
                m_Timer.Dispose();
                var handler = TransitionCompletedEvent;
                if (handler != null)
                    handler(this, new Args());
            }
        }

        /// <summary>
        /// Runs the action for every property, on the UI thread of its target when it is a control.
        /// </summary>
        private void onTarget(Action<Animated> action)
        {
            foreach (var animated in m_Properties)
            {
                var control = animated.Target as Control;
                try
                {
                    if (control != null && control.InvokeRequired)
                        control.Invoke(action, animated);
                    else if (control == null || !control.IsDisposed)
                        action(animated);
                }
                catch (ObjectDisposedException)
                {
                }
                catch (InvalidOperationException)
                {
                }
            }
        }
    }
}
