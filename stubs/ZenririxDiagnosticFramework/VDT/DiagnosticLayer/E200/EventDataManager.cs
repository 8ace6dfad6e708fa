// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: descriptions of E200 events from the event description files).
using VDT.DiagnosticLayer.Defines;
using VDT.DiagnosticLayer.EventINIFile;

namespace VDT.DiagnosticLayer.E200
{
    /// <summary>
    /// Gives the description of an E200 event: codes, priority and frequency are the event's own,
    /// the texts come from the E200 project's event description file (see EventINIManager), where
    /// the event's code is its error location times 256 plus its error type (location 187h, type 05h:
    /// section [018705]). An event the file does not describe keeps the texts "not available".
    /// </summary>
    public class EventDataManager
    {
        private readonly EventINIManager objINIManager = new EventINIManager();

        public E200_EventData GetEventData(E200_EcuEvent objEvent)
        {
            E200_EventData objData = new E200_EventData();
            if (objEvent != null)
            {
                objData.Priority = objEvent.Priority;
                objData.Frequency = objEvent.Frequency;
                objData.ErrorLocation = objEvent.ErrorLocation;
                objData.ErrorTyp = objEvent.ErrorTyp;
                EventINIDesciprtionData objDescription = objINIManager.GetEventINIData(objEvent.ErrorLocation * 256 + objEvent.ErrorTyp, ECUHardwareTyp.ECU_HW_E200, ProjectTyp.KWP_DIWA3_E200);
                objData.Fehlerort = objDescription.FaultLocation;
                objData.Fehlerart = objDescription.FaultType;
            }
            return objData;
        }
    }
}
