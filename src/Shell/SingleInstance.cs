using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace Microsoft.Shell
{
    /// <summary>
    /// Keeps one running instance of the application per user session. A later start hands its
    /// command line to the first over a named pipe of the same name.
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

        /// <summary>
        /// Runs received, on a background thread, with each command line a later start sends.
        /// </summary>
        public static void Listen(string name, Action<string[]> received)
        {
            new Thread(() =>
            {
                while (true)
                {
                    string text;
                    using (var pipe = new NamedPipeServerStream(pipeName(name), PipeDirection.In))
                    {
                        pipe.WaitForConnection();
                        text = new StreamReader(pipe).ReadToEnd();
                    }
                    received(text.Length == 0 ? new string[0] : text.Split('\n'));
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Sends the arguments, one a line, to the first instance; a first instance that does not
        /// answer within a few seconds is given up.
        /// </summary>
        public static void Send(string name, string[] args)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", pipeName(name), PipeDirection.Out))
                {
                    pipe.Connect(5000);
                    using (var writer = new StreamWriter(pipe))
                        writer.Write(string.Join("\n", args));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("SingleInstance: " + ex.Message);
            }
        }

        /// <summary>
        /// Pipes are seen by every session of the machine, so the name carries this session's id,
        /// as the mutex is local to it.
        /// </summary>
        private static string pipeName(string name)
        {
            return name + "." + Process.GetCurrentProcess().SessionId;
        }
    }
}
