using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace CallaRel
{
    /// <summary>
    /// The single instance rule without WPF: a named mutex marks the first instance, and a named
    /// pipe on this machine carries a later launch's command line to it. The names carry the user
    /// name, so each user has an own first instance. Nothing goes over the network.
    /// </summary>
    public static class SingleInstanceChannel
    {
        /// <summary>
        /// How long a later launch tries to reach the first instance's pipe.
        /// </summary>
        private const int iConnectTimeoutMs = 3000;

        /// <summary>
        /// Upper limit of arguments read from one message.
        /// </summary>
        private const int iMaxArguments = 1000;

        private static readonly object objSync = new object();

        /// <summary>
        /// Handle opened by IsFirstInstance, released by Cleanup.
        /// </summary>
        private static Mutex objCheckMutex;

        /// <summary>
        /// Handle held while this process is the registered first instance.
        /// </summary>
        private static Mutex objInstanceMutex;

        private static NamedPipeServerStream objListener;
        private static Thread objListenerThread;
        private static string strPipeName;
        private static Action<IList<string>> objOnArgumentsReceived;
        private static bool bStopping;

        /// <summary>
        /// Checks whether no instance is registered under the given name. The handle opened for
        /// the check stays open until <see cref="Cleanup"/>.
        /// </summary>
        /// <param name="uniqueName">The application's unique name.</param>
        /// <returns>true if no other instance holds the name.</returns>
        public static bool IsFirstInstance(string uniqueName)
        {
            lock (objSync)
            {
                if (objInstanceMutex != null)
                {
                    // This process is registered itself.
                    return false;
                }

                bool bCreatedNew;
                Mutex mutex = new Mutex(false, GetMutexName(uniqueName), out bCreatedNew);
                if (objCheckMutex != null)
                {
                    objCheckMutex.Dispose();
                }
                objCheckMutex = mutex;
                return bCreatedNew;
            }
        }

        /// <summary>
        /// Registers this process as the first instance and starts listening for the command lines
        /// of later launches. If another instance holds the name, the given command line is sent to
        /// it instead and false is returned.
        /// </summary>
        /// <param name="uniqueName">The application's unique name.</param>
        /// <param name="commandLine">This process's command line (sent if it is not the first).</param>
        /// <param name="onArgumentsReceived">Called on the listener thread with each command line received.</param>
        /// <returns>true if this process is now the first instance.</returns>
        public static bool InitializeAsFirstInstance(string uniqueName, IList<string> commandLine, Action<IList<string>> onArgumentsReceived)
        {
            lock (objSync)
            {
                if (objInstanceMutex == null)
                {
                    bool bCreatedNew;
                    Mutex mutex = new Mutex(false, GetMutexName(uniqueName), out bCreatedNew);
                    if (bCreatedNew)
                    {
                        objInstanceMutex = mutex;
                        objOnArgumentsReceived = onArgumentsReceived;
                        strPipeName = GetPipeName(uniqueName);
                        bStopping = false;
                        // The first listener is created here, so a later launch finds the pipe as
                        // soon as this method has returned.
                        objListener = CreateListener(strPipeName);
                        objListenerThread = new Thread(ListenLoop);
                        objListenerThread.IsBackground = true;
                        objListenerThread.Name = "SingleInstanceListener";
                        objListenerThread.Start();
                        return true;
                    }
                    mutex.Dispose();
                }
            }

            SendToFirstInstance(GetPipeName(uniqueName), commandLine);
            return false;
        }

        /// <summary>
        /// Releases the check handle and, if this process is registered, the registration and the
        /// listener.
        /// </summary>
        public static void Cleanup()
        {
            Thread listenerThread = null;
            lock (objSync)
            {
                if (objCheckMutex != null)
                {
                    objCheckMutex.Dispose();
                    objCheckMutex = null;
                }

                if (objInstanceMutex != null)
                {
                    bStopping = true;
                    if (objListener != null)
                    {
                        // On Windows, Dispose alone does not end a running WaitForConnection (the
                        // handle stays in use until the call returns), so a short connection
                        // wakes the listener first.
                        WakeListener(strPipeName);
                        objListener.Dispose();
                        objListener = null;
                    }
                    listenerThread = objListenerThread;
                    objListenerThread = null;
                    objOnArgumentsReceived = null;
                    objInstanceMutex.Dispose();
                    objInstanceMutex = null;
                }
            }

            if (listenerThread != null && listenerThread != Thread.CurrentThread)
            {
                listenerThread.Join(iConnectTimeoutMs);
            }
        }

        /// <summary>
        /// Writes a command line to the pipe: the number of entries, then each entry.
        /// </summary>
        /// <param name="stream">The pipe.</param>
        /// <param name="args">The command line.</param>
        public static void WriteArguments(Stream stream, IList<string> args)
        {
            BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
            int iCount = args == null ? 0 : args.Count;
            writer.Write(iCount);
            for (int i = 0; i < iCount; i++)
            {
                writer.Write(args[i] ?? string.Empty);
            }
            writer.Flush();
        }

        /// <summary>
        /// Reads a command line written by <see cref="WriteArguments"/>.
        /// </summary>
        /// <param name="stream">The pipe.</param>
        /// <returns>The command line, or null if the message is not valid.</returns>
        public static IList<string> ReadArguments(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
            int iCount = reader.ReadInt32();
            if (iCount < 0 || iCount > iMaxArguments)
            {
                return null;
            }

            List<string> args = new List<string>(iCount);
            for (int i = 0; i < iCount; i++)
            {
                args.Add(reader.ReadString());
            }
            return args;
        }

        private static string GetMutexName(string uniqueName)
        {
            return uniqueName + "_" + Environment.UserName;
        }

        private static string GetPipeName(string uniqueName)
        {
            return uniqueName + "_" + Environment.UserName + "_Args";
        }

        private static NamedPipeServerStream CreateListener(string pipeName)
        {
            return new NamedPipeServerStream(pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.None);
        }

        private static void SendToFirstInstance(string pipeName, IList<string> commandLine)
        {
            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    client.Connect(iConnectTimeoutMs);
                    WriteArguments(client, commandLine);
                }
            }
            catch (Exception)
            {
                // The first instance is not listening (for example it is just ending); the command
                // line of this launch is then dropped.
            }
        }

        /// <summary>
        /// Connects to the own pipe without sending anything, so a waiting listener returns.
        /// </summary>
        private static void WakeListener(string pipeName)
        {
            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    client.Connect(100);
                }
            }
            catch (Exception)
            {
                // No listener is waiting.
            }
        }

        /// <summary>
        /// Listener thread: takes one connection after the other until Cleanup.
        /// </summary>
        private static void ListenLoop()
        {
            while (true)
            {
                NamedPipeServerStream listener;
                Action<IList<string>> onArgumentsReceived;
                lock (objSync)
                {
                    if (bStopping)
                    {
                        return;
                    }
                    if (objListener == null)
                    {
                        objListener = CreateListener(strPipeName);
                    }
                    listener = objListener;
                    onArgumentsReceived = objOnArgumentsReceived;
                }

                IList<string> args = null;
                try
                {
                    listener.WaitForConnection();
                    args = ReadArguments(listener);
                }
                catch (Exception)
                {
                    // Disposed by Cleanup, or a broken message: the loop checks bStopping.
                }
                finally
                {
                    lock (objSync)
                    {
                        if (objListener == listener)
                        {
                            objListener = null;
                        }
                    }
                    listener.Dispose();
                }

                if (args != null && onArgumentsReceived != null)
                {
                    try
                    {
                        onArgumentsReceived(args);
                    }
                    catch (Exception)
                    {
                        // A failing receiver must not end the listener.
                    }
                }
            }
        }
    }
}
