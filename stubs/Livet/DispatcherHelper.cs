// Stand-in for Livet's DispatcherHelper (package not served here): holds the UI thread's dispatcher.
using System.Windows.Threading;

namespace Livet
{
    public static class DispatcherHelper
    {
        /// <summary>
        /// Set by each program at start-up to its application's dispatcher.
        /// </summary>
        public static Dispatcher UIDispatcher { get; set; }
    }
}
