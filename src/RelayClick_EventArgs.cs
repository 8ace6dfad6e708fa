namespace CallaRel.Pages
{
    using System;
    using VDT.ApplicationFramework.CommunicationLayer;
    using VDT.DiagnosticLayer;

    /// <summary>
    /// Router Event for Click
    /// </summary>
    public class RelayClick_EventArgs : EventArgs
    {
    }
}
