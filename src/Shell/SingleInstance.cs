using System.Threading;

namespace Microsoft.Shell
{
    /// <summary>
    /// Keeps one running instance of the application per user session.
    /// </summary>
    public static class SingleInstance
    {
        private static Mutex mutex;

        /// <summary>
        /// True for the first instance, which then holds the name until it exits.
        /// </summary>
        public static bool Claim(string name)
        {
            bool created;
            mutex = new Mutex(true, @"Local\" + name, out created);
            return created;
        }
    }
}
