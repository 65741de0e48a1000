using System;
using System.Threading;

namespace cyviRix.Framework.Util
{
    /// <summary>
    /// Static class providing random number generation in a thread-safe
    /// and fast manner.
    /// Given an initial but randomly chosen set of seed values, each
    /// thread will get its own Random and they will be initialised with
    /// sequential states. Fast because no locking on a shared/static object.
    /// </summary>
    public static class RandomHelper
    {
        /// <summary>
        /// Random number generator specific to this thread.
        /// </summary>

        [ThreadStatic]
        private static Random _rng;

        /// <summary>
        /// The seed value to be given to successively created threads.
        /// </summary>

        private static int seedCounter = new Random().Next();

        /// <summary>
        /// Random number generator for this thread.
        /// </summary>
        public static Random Instance
        {
            get
            {
                if (_rng == null)
                {
                    int seed = Interlocked.Increment(ref seedCounter);
                    _rng = new Random(seed);
                }
                return _rng;
            }
        }
    }
}
