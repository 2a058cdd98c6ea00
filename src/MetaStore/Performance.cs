/*
 * Times an action with a stopwatch and returns Elapsed.Seconds, which is only the seconds
 * component: a 61.5-second run returns 1.
 */
using System;

namespace Spark.MetaStore
{
    internal static class Performance
    {
        public static int Measure(Action action)
        {
            var watch = new System.Diagnostics.Stopwatch();

            watch.Start();

            action();

            watch.Stop();

            return watch.Elapsed.Seconds;
        }
    }
}
