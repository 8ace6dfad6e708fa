using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace CallaRel
{
    /// <summary>
    /// Single instance handling for a WPF application. The rule itself (named mutex and local pipe)
    /// lives in <see cref="SingleInstanceChannel"/>, which uses no WPF type; this class only hands
    /// the command lines that arrive to the running application on its UI thread.
    /// </summary>
    /// <typeparam name="TApplication">The application class.</typeparam>
    public static class SingleInstance<TApplication>
        where TApplication : Application, ISingleInstanceApp
    {
        /// <summary>
        /// How long a command line that arrives before the application object exists waits for it.
        /// </summary>
        private const int iWaitForApplicationMs = 10000;

        /// <summary>
        /// Checks whether no instance is registered under the given name. The check holds a handle
        /// until <see cref="Cleanup"/> is called.
        /// </summary>
        /// <param name="uniqueName">The application's unique name.</param>
        /// <returns>true if this process would be the first instance.</returns>
        public static bool IsFirstInstance(string uniqueName)
        {
            return SingleInstanceChannel.IsFirstInstance(uniqueName);
        }

        /// <summary>
        /// Registers this process as the first instance. If another instance is registered
        /// already, this process's command line is handed to it and false is returned.
        /// </summary>
        /// <param name="uniqueName">The application's unique name.</param>
        /// <returns>true if this process is now the first instance.</returns>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            return SingleInstanceChannel.InitializeAsFirstInstance(uniqueName, Environment.GetCommandLineArgs(), DeliverToApplication);
        }

        /// <summary>
        /// Releases the check handle and the registration of this process.
        /// </summary>
        public static void Cleanup()
        {
            SingleInstanceChannel.Cleanup();
        }

        /// <summary>
        /// Runs on the channel's listener thread: passes the arguments to the application on its
        /// dispatcher.
        /// </summary>
        /// <param name="args">The command line of a later launch.</param>
        private static void DeliverToApplication(IList<string> args)
        {
            // The registration is made just before the application object is created, so a
            // command line can arrive a moment before Application.Current exists.
            Application application = Application.Current;
            int iWaited = 0;
            while (application == null && iWaited < iWaitForApplicationMs)
            {
                Thread.Sleep(50);
                iWaited += 50;
                application = Application.Current;
            }

            TApplication target = application as TApplication;
            if (target == null)
            {
                return;
            }

            target.Dispatcher.BeginInvoke(new Action(() => target.SignalExternalCommandLineArgs(args)));
        }
    }
}
