using System;

namespace CallaRel.Pages
{
    /// <summary>
    /// Arguments of the digital I/O, braking and transmission monitor state events: the step the
    /// measurement worker has reached.
    /// </summary>
    public class DigitalIO_StateChangedEvent : EventArgs
    {
        public DigitalIOStates State { get; set; }
    }
}
