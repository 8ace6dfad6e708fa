using System.Collections.Generic;

namespace CallaRel
{
    /// <summary>
    /// An application that runs as the first (registered) instance and takes over the command
    /// lines of later launches.
    /// </summary>
    public interface ISingleInstanceApp
    {
        /// <summary>
        /// Gets the command line of a later launch, in the form of Environment.GetCommandLineArgs
        /// (the executable path first).
        /// </summary>
        /// <param name="args">The command line of the later launch.</param>
        /// <returns>true if the arguments were handled.</returns>
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
