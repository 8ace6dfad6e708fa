// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System.Windows.Controls;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// List of progress and state messages. Without art each line shows its icon's name in
    /// brackets before the text; the newest line is kept in view.
    /// </summary>
    public class NewsTicker : ListBox
    {
        /// <summary>
        /// Adds a message without icon.
        /// </summary>
        public void NewMessage(string message)
        {
            NewMessage(message, StateIcons.None);
        }

        /// <summary>
        /// Adds a message with an icon.
        /// </summary>
        public void NewMessage(string message, StateIcons icon)
        {
            TickerLine line = new TickerLine(message, icon);
            Items.Add(line);
            ScrollIntoView(line);
        }

        /// <summary>
        /// Changes the icon of the newest message.
        /// </summary>
        public void UpdateMessage(StateIcons icon)
        {
            TickerLine last = LastLine();
            UpdateMessage(last != null ? last.Message : string.Empty, icon);
        }

        /// <summary>
        /// Changes the text of the newest message.
        /// </summary>
        public void UpdateMessage(string message)
        {
            TickerLine last = LastLine();
            UpdateMessage(message, last != null ? last.Icon : StateIcons.None);
        }

        /// <summary>
        /// Changes text and icon of the newest message; adds one when the list is empty.
        /// </summary>
        public void UpdateMessage(string message, StateIcons icon)
        {
            if (Items.Count == 0)
            {
                NewMessage(message, icon);
                return;
            }

            TickerLine line = new TickerLine(message, icon);
            Items[Items.Count - 1] = line;
            ScrollIntoView(line);
        }

        /// <summary>
        /// Removes all messages.
        /// </summary>
        public void Clear()
        {
            Items.Clear();
        }

        private TickerLine LastLine()
        {
            return Items.Count > 0 ? Items[Items.Count - 1] as TickerLine : null;
        }

        /// <summary>
        /// One shown message; replaced as a whole when it is updated.
        /// </summary>
        private sealed class TickerLine
        {
            public TickerLine(string message, StateIcons icon)
            {
                Message = message ?? string.Empty;
                Icon = icon;
            }

            public string Message { get; private set; }

            public StateIcons Icon { get; private set; }

            public override string ToString()
            {
                return "[" + Icon + "] " + Message;
            }
        }
    }
}
