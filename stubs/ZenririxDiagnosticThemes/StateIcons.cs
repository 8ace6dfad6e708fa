// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Icon shown beside a message or state (the stand-in shows the name as text, no images).
    /// </summary>
    public enum StateIcons
    {
        info,
        error,
        ok,
        Stopped,
        TestError,
        Information,
        Testrunning,
        OK,
        TestReady,
        Info,
        Error,
        Warning,
        None,
        WORKING,
        SUCCESSFUL,
        DISABLE,
        Runing,
        Finished,
        WorkingOk,
        MinorOk,
        CriticalError,
        UnknownOk,
        Ok,
        Bullet,
        StateError,
        StateReady,
        Neutral,
        Run,
        Check,
        Critical,
        Progress,
        Yellow,
        Green,
        Red,
        Arrow,
        Loading,
        Well,
        Fault,
        lockdown,
        program,
        finished,
        Wait,
        Done,
        work,
        fail,
        Empty,
        dialog_warning,
        none
    }
}
