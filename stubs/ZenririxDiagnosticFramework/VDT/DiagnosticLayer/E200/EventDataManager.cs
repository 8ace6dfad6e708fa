// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): descriptions of E200 events.
namespace VDT.DiagnosticLayer.E200
{
    /// <summary>
    /// Gives the description of an E200 event. The maker's E200 description tables are not part
    /// of the stand-in: codes and texts are "not available"; priority is the event's own.
    /// </summary>
    public class EventDataManager
    {
        public E200_EventData GetEventData(E200_EcuEvent objEvent)
        {
            E200_EventData objData = new E200_EventData();
            if (objEvent != null)
            {
                objData.Priority = objEvent.Priority;
            }
            return objData;
        }
    }
}
