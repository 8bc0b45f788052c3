/*
 * Counts renderer events by string key under a SpinLock, so several threads can add to the
 * counters at once. Reset moves the running counts into a last-frame snapshot and starts again
 * from zero, and Print reports only that snapshot, never the frame in progress. The named helper
 * methods each forward a fixed key to Inc.
 */
using System.Collections.Generic;

using Jallador.Runtime;
using System.Threading;

namespace Jallador.Rendering
{
    public class RendererStatistics
    {
       private class Property
        {
            public const string BindBufferCount = "BindBufferCount";
            public const string BindTextureCount = "BindTextureCount";
            public const string StateChangeCount = "StateChangeCount";
            public const string ShaderParameterChangeCount = "ShaderParameterChangeCount";
            public const string DrawCallCount = "DrawCallCount";
            public const string PrimitiveCount = "PrimitiveCount";
        }
        
        /// <summary>
        /// Kept as a mutable, non-readonly field because SpinLock is a struct; entering a copy
        /// would not exclude other threads.
        /// </summary>
        private SpinLock m_lock;

    
        public void Inc(string key)
        {
            // lockTaken lets the finally block call Exit only if Enter actually acquired the lock.
            bool lockTaken = false;
            try
            {
                m_lock.Enter(ref lockTaken);
                // A missing key is seeded with 0, so the first Inc of a new key stores 1.
                if (!m_statistics.ContainsKey(key))
                    m_statistics[key] = 0;
                m_statistics[key] = m_statistics[key] + 1;
            }
            finally
            {
                if (lockTaken) m_lock.Exit();
            }
        }
      
        public void Inc(string key, int value)
        {
            bool lockTaken = false;
            try
            {
                m_lock.Enter(ref lockTaken);
                if (!m_statistics.ContainsKey(key))
                    m_statistics[key] = 0;
                // The int amount is added to a long total, so large primitive counts can
                // accumulate across a frame without int overflow.
                m_statistics[key] = m_statistics[key] + value;
            }
            finally
            {
                if (lockTaken) m_lock.Exit();
            }
        }

        public void Print(int verbosity)
        {
            bool lockTaken = false;
            try
            {
                m_lock.Enter(ref lockTaken);
                Report.Line(verbosity, "Renderer statistics: ");
                // Before the first Reset the snapshot is empty, so only the header line is
                // written.
                foreach (var kv in m_statisticsLastFrame)
                    Report.Line(verbosity, kv.Key+": "+kv.Value);
            }
            finally
            {
                if (lockTaken) m_lock.Exit();
            }
        }

        public void Reset()
        {
            bool lockTaken = false;
            try
            {
                m_lock.Enter(ref lockTaken);
                // Copies rather than aliases, so clearing the running counts leaves the snapshot
                // intact; for example, three DrawCallCountInc calls followed by Reset leave
                // DrawCallCount at 3 in the snapshot and nothing in the running counts.
                m_statisticsLastFrame = new Dictionary<string, long>(m_statistics);
                m_statistics.Clear();
            }
            finally
            {
                if (lockTaken) m_lock.Exit();
            }
        }

        public void Print()
        {
            Print(0);
        }

        private Dictionary<string, long> m_statistics = new Dictionary<string, long>();
        private Dictionary<string, long> m_statisticsLastFrame = new Dictionary<string, long>();

 
        public void BindBufferCountInc()
        {
            this.Inc(Property.BindBufferCount);
        }

        public void BindTextureCountInc()
        {
            this.Inc(Property.BindTextureCount);
        }

        public void StateChangeCountInc()
        {
            this.Inc(Property.StateChangeCount);
        }

        public void ShaderParamterChangeCountInc()
        {
            this.Inc(Property.ShaderParameterChangeCount);
        }

        public void DrawCallCountInc()
        {
            this.Inc(Property.DrawCallCount);
        }
        /// <summary>
        /// Adds cnt in a single locked step instead of incrementing once per primitive.
        /// </summary>
        public void IncreasePrimitiveCount(int cnt)
        {
            this.Inc(Property.PrimitiveCount, cnt);
        }

    }
}
