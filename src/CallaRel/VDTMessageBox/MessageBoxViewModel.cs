/*
 * Backs the custom message box window. The constructor turns the chosen button set into one
 * Visibility per button and builds one command for each possible result, ready for the window's
 * buttons to bind to. Every command goes through Answer, which writes its fixed result onto the
 * window and then closes it, so the window's Result holds the answer of the button that was
 * pressed. Texts passed as null are stored as empty strings, and the details area is collapsed
 * when the details text is empty. All properties are set once in the constructor and raise no
 * change notifications, so later changes would not reach bindings.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace CallaRel.VDTMessageBox
{
    /// <summary>
    /// Data context of <see cref="VDTMessageBox"/>: the texts, which buttons are shown, and the
    /// commands that set the box's Result and close it.
    /// </summary>
    public class MessageBoxViewModel
    {
        /// <summary>
        /// The window being answered; every command writes its Result and closes this same
        /// instance.
        /// </summary>
        private readonly VDTMessageBox objMessageBox;

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBoxViewModel"/> class.
        /// </summary>
        /// <param name="messageBox">The window whose Result the buttons set.</param>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="details">The details (hidden when empty).</param>
        /// <param name="buttonOption">The buttons to show.</param>
        /// <param name="image">The image.</param>
        public MessageBoxViewModel(VDTMessageBox messageBox, string title, string message, string details, VDTMessageBoxButtons buttonOption, VDTMessageBoxImage image)
        {
            objMessageBox = messageBox;
            // Null texts become empty strings, so bindings show nothing and the Details length
            // check below never meets null.
            Title = title ?? string.Empty;
            Message = message ?? string.Empty;
            Details = details ?? string.Empty;
            Image = image;

            // A button is Visible only when buttonOption is one of the sets listed for it. For
            // example, OKCancel shows OK and Cancel and collapses Yes, No, Close, Overwrite and
            // Append. A value found in none of the lists collapses every button.
            YesVisibility = ShowFor(buttonOption, VDTMessageBoxButtons.YesNo, VDTMessageBoxButtons.YesNoCancel);
            NoVisibility = ShowFor(buttonOption, VDTMessageBoxButtons.YesNo, VDTMessageBoxButtons.YesNoCancel);
            CancelVisibility = ShowFor(buttonOption, VDTMessageBoxButtons.YesNoCancel, VDTMessageBoxButtons.OKCancel, VDTMessageBoxButtons.OverwriteAppendCancel);
            OKVisibility = ShowFor(buttonOption, VDTMessageBoxButtons.OKCancel, VDTMessageBoxButtons.OKClose, VDTMessageBoxButtons.OK);
            CloseVisibility = ShowFor(buttonOption, VDTMessageBoxButtons.OKClose, VDTMessageBoxButtons.Close);
            OverwriteVisibility = ShowFor(buttonOption, VDTMessageBoxButtons.OverwriteAppendCancel);
            AppendVisibility = ShowFor(buttonOption, VDTMessageBoxButtons.OverwriteAppendCancel);
            // Empty details, including details passed as null, hide the details area.
            DetailsVisibility = Details.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

            // Commands are built for every result, whatever buttons the chosen set shows.
            YesCommand = new ResultCommand(this, VDTMessageBoxResult.Yes);
            NoCommand = new ResultCommand(this, VDTMessageBoxResult.No);
            OKCommand = new ResultCommand(this, VDTMessageBoxResult.Ok);
            CancelCommand = new ResultCommand(this, VDTMessageBoxResult.Cancel);
            CloseCommand = new ResultCommand(this, VDTMessageBoxResult.Close);
            OverwriteCommand = new ResultCommand(this, VDTMessageBoxResult.Overwrite);
            AppendCommand = new ResultCommand(this, VDTMessageBoxResult.Append);
        }

        public string Title { get; private set; }
        public string Message { get; private set; }
        public string Details { get; private set; }
        public VDTMessageBoxImage Image { get; private set; }

        /// <summary>
        /// Gets a short sign for the image (plain text instead of a picture).
        /// </summary>
        public string ImageText
        {
            get
            {
                // Any image value without a case here gets an empty sign.
                switch (Image)
                {
                    case VDTMessageBoxImage.Information:
                        return "i";
                    case VDTMessageBoxImage.Question:
                        return "?";
                    case VDTMessageBoxImage.Error:
                        return "X";
                    case VDTMessageBoxImage.OK:
                        return "OK";
                    case VDTMessageBoxImage.Alert:
                        return "!";
                    default:
                        return string.Empty;
                }
            }
        }

        public Visibility YesVisibility { get; private set; }
        public Visibility NoVisibility { get; private set; }
        public Visibility OKVisibility { get; private set; }
        public Visibility CancelVisibility { get; private set; }
        public Visibility CloseVisibility { get; private set; }
        public Visibility OverwriteVisibility { get; private set; }
        public Visibility AppendVisibility { get; private set; }
        public Visibility DetailsVisibility { get; private set; }

        public ICommand YesCommand { get; private set; }
        public ICommand NoCommand { get; private set; }
        public ICommand OKCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand CloseCommand { get; private set; }
        public ICommand OverwriteCommand { get; private set; }
        public ICommand AppendCommand { get; private set; }

        private static Visibility ShowFor(VDTMessageBoxButtons buttonOption, params VDTMessageBoxButtons[] options)
        {
            // IndexOf returns -1 when buttonOption is absent from options, which maps to
            // Collapsed.
            return Array.IndexOf(options, buttonOption) >= 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Sets the result on the box and closes it.
        /// </summary>
        private void Answer(VDTMessageBoxResult result)
        {
            // Result is set before Close, so code that runs while or after the window closes
            // already sees this button's answer.
            objMessageBox.Result = result;
            objMessageBox.Close();
        }

        /// <summary>
        /// Command of one button: answers the box with a fixed result.
        /// </summary>
        private class ResultCommand : ICommand
        {
            private readonly MessageBoxViewModel objOwner;
            private readonly VDTMessageBoxResult eResult;

            public ResultCommand(MessageBoxViewModel owner, VDTMessageBoxResult result)
            {
                objOwner = owner;
                eResult = result;
            }

            /// <summary>
            /// CanExecute never changes, so there is nothing to report; added handlers are simply
            /// dropped.
            /// </summary>
            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            public bool CanExecute(object parameter)
            {
                // Every button can always be pressed; there is no condition that disables one.
                return true;
            }

            public void Execute(object parameter)
            {
                // Each command carries its fixed result and answers the owning view model with it.
                objOwner.Answer(eResult);
            }
        }
    }
}
