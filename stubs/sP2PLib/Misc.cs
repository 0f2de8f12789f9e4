// Stand-in for the sP2PLib peer-to-peer library and its server (the real ones cannot be had):
// the library's exception, its delay helper and the stream type the app names.
using System;
using System.Threading;

namespace sP2PLib
{
    public class sP2PException : Exception
    {
        /// <summary>Message of every network call made while the manager is not connected.</summary>
        internal const string Unreachable = "A socket operation was attempted to an unreachable host.";

        public sP2PException(string message, int exceptionCode = 0) : base(message)
        {
            ExceptionCode = exceptionCode;
        }

        public int ExceptionCode { get; }
    }

    public static class Helper
    {
        public delegate void noArgCallbackFunction();

        /// <summary>
        /// Calls callback on a background thread after the given time.
        /// </summary>
        public static void Delay(int milliseconds, noArgCallbackFunction callback)
        {
            new Thread(() => { Thread.Sleep(milliseconds); callback(); }) { IsBackground = true }.Start();
        }
    }
}

namespace sP2PLib.Security
{
    /// <summary>
    /// Encrypted network stream of the real library; only named as a type by the app.
    /// </summary>
    public class AESNetworkStream { }
}
