/*
 * Collects per-name timing statistics from Stopwatch timestamps: total time, call count, maximum
 * time and a five-bucket histogram of durations. Get returns one timer per name from a static
 * table, creating it on first request. Measure hands out a pooled IDisposable scope that calls
 * Enter when acquired and Exit when disposed, so a using block times its body.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

public sealed class PerformanceTimer
{
    #region Fields
    internal string name;
    internal long totalTicks;
    internal long callCount;
    internal long maxTicks;
    /// <summary>
    /// Bucket i counts calls shorter than bucketThresholds[i] that did not fit an earlier bucket.
    /// Bucket 4 takes every call at or above the last threshold.
    /// </summary>
    internal int[] bucketCounts = new int[5];
    internal static long[] bucketThresholds = new long[4];
    #endregion


    internal PerformanceTimer(string name)
    {
        this.name = name;
        // The thresholds are 0.1 ms, 1 ms, 10 ms and 100 ms expressed in Stopwatch ticks. They are
        // static, and every constructor rewrites them with the same values.
        bucketThresholds[0] = Stopwatch.Frequency / 10000L;
        bucketThresholds[1] = Stopwatch.Frequency / 1000L;
        bucketThresholds[2] = Stopwatch.Frequency / 100L;
        bucketThresholds[3] = Stopwatch.Frequency / 10L;
    }

    #region Profiler methods
    internal void ResetCounters()
    {
        totalTicks = 0L;
        callCount = 0L;
        maxTicks = 0L;
        bucketCounts = new int[5];
    }


    private int _depth;
    private long _startTime;
    public void Enter()
    {
        // A nested Enter only deepens the count, so only the outermost Enter/Exit pair is timed
        // and counted.
        if (_depth == 0)
            _startTime = Stopwatch.GetTimestamp();

        ++_depth;
    }

    public void Exit()
    {
        --_depth;
        if (_depth == 0)
        {
            ++callCount;

            long elapsed = Stopwatch.GetTimestamp() - _startTime;

            totalTicks += elapsed;

            if (elapsed > maxTicks)
                maxTicks = elapsed;

            // Picks the first threshold above the elapsed time. A 5 ms call passes 0.1 ms and 1
            // ms, stops at 10 ms, and lands in bucket 2.
            int i = 0;
            for (; i < 4; ++i)
            {
                if (bucketThresholds[i] > elapsed)
                    break;
            }
            bucketCounts[i]++;
        }
    }

    public IDisposable Measure()
    {
        return TimerScope.Acquire(this);
    }
    #endregion

    #region Static methods
    static Dictionary<string, PerformanceTimer> _timerTable = new Dictionary<string, PerformanceTimer>();

    public static PerformanceTimer Get(string valueName)
    {
        PerformanceTimer counter;
        if (_timerTable.TryGetValue(valueName, out counter))
        {
            return counter;
        }
        else
        {
            counter = new PerformanceTimer(valueName);
            _timerTable.Add(valueName, counter);
            return counter;
        }
    }

    public static void Refresh()
    {
        RefreshAll(false);
    }

    /// <summary>
    /// Clear all timers.
    /// </summary>
    public static void ResetAll()
    {
        RefreshAll(true);
    }


    internal static void RefreshAll(bool clear)
    {
        // With clear set to false, the loop changes no counters.
        foreach (PerformanceTimer timer in _timerTable.Values)
        {
            if (clear)
                timer.ResetCounters();
        }
    }
    #endregion

    internal sealed class TimerScope : IDisposable
    {
        // freelist
        TimerScope _next;

        private TimerScope() { }

        TimerScope(PerformanceTimer profiler)
        {
            _profiler = profiler;
            profiler.Enter();
        }

        /// <summary>
        /// Free list of scopes. It starts with one instance that holds no timer.
        /// </summary>
        static TimerScope _freeList = new TimerScope();
        PerformanceTimer _profiler;

        public void Dispose()
        {
            // The null check makes a second Dispose do nothing, so a scope goes back onto the free
            // list only once.
            if (_profiler != null)
            {
                _profiler.Exit();
                _profiler = null;
                _next = _freeList;
                _freeList = this;
            }
        }


        ~TimerScope()
        {
        }

        // creates a new scope.
        internal static TimerScope Acquire(PerformanceTimer p)
        {
            // With an empty free list, a new scope is built, and its constructor calls Enter
            // itself.
            if (_freeList == null)
                return new TimerScope(p);
            // Pop the element off of the free list.
            TimerScope ret = _freeList;
            _freeList = ret._next;
            ret._next = null;
            ret._profiler = p;
            p.Enter();
            return ret;
        }
    }
}
