/*
 * A WPF user control that shows the progress of an online update. Two dependency properties drive
 * it: State and Progress. Changing State runs OnStateChanged, which shows the panel that matches
 * the new update phase and collapses the others. Changing Progress runs OnProgressChanged, which
 * shows or hides a percentage text box. Both callbacks log any exception and do not rethrow it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.OnlineUpdates;
using VDT.OnlineUpdates.ResourceNetworkUpdate;

namespace CallaRel.OnlineUpdates {
  /// <summary>
  /// Interaction logic for UpdateVisual.xaml
  /// </summary>
  public partial class UpdateVisual : UserControl {
    /// <summary>
    /// Registered with a change callback so that setting State from code or from a binding updates
    /// panel visibility.
    /// </summary>
    public static readonly DependencyProperty StateProperty =
      DependencyProperty.Register("State", typeof(UpdateState), typeof(UpdateVisual),
        new PropertyMetadata(OnStateChanged));

    /// <summary>
    /// The default is 0, and WPF only calls OnProgressChanged when the value really changes, so the
    /// initial 0 never shows the percentage box.
    /// </summary>
    public static readonly DependencyProperty ProgressProperty =
      DependencyProperty.Register("Progress", typeof(int), typeof(UpdateVisual),
        new PropertyMetadata(OnProgressChanged));

    public UpdateState State {
      get { return (UpdateState)GetValue(StateProperty); }
      set { SetValue(StateProperty, value); }
    }

    public int Progress {
      get { return (int)GetValue(ProgressProperty); }
      set { SetValue(ProgressProperty, value); }
    }

    /// <summary>
    /// The Searching, Downloading and Unpacking cases leave InformationBox untouched, so a
    /// percentage shown by OnProgressChanged stays visible during those phases. Any state not
    /// listed in the switch leaves all visibilities as they were.
    /// </summary>
    public static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      try {
        UpdateState state = (UpdateState)e.NewValue;
        UpdateVisual uv = (UpdateVisual)d;

        switch (state) {
          case UpdateState.Searching:
            uv.SearchForUpdates.Visibility = Visibility.Visible;
            uv.DownloadUpdates.Visibility = Visibility.Collapsed;
            uv.DownloadError.Visibility = Visibility.Collapsed;
            uv.FileCopyFile.Visibility = Visibility.Collapsed;
            break;

          case UpdateState.Downloading:
            uv.SearchForUpdates.Visibility = Visibility.Collapsed;
            uv.DownloadUpdates.Visibility = Visibility.Visible;
            uv.DownloadError.Visibility = Visibility.Collapsed;
            uv.FileCopyFile.Visibility = Visibility.Collapsed;
            break;

          // Unpacking shows the same SearchForUpdates panel as Searching; no separate panel is
          // used for this phase.
          case UpdateState.Unpacking:
            uv.SearchForUpdates.Visibility = Visibility.Visible;
            uv.DownloadUpdates.Visibility = Visibility.Collapsed;
            uv.DownloadError.Visibility = Visibility.Collapsed;
            uv.FileCopyFile.Visibility = Visibility.Collapsed;
            break;

          // The None, Ready, Error and Installing cases also collapse InformationBox, which hides
          // any percentage left over from the download.
          case UpdateState.None:
            uv.SearchForUpdates.Visibility = Visibility.Collapsed;
            uv.DownloadUpdates.Visibility = Visibility.Collapsed;
            uv.InformationBox.Visibility = Visibility.Collapsed;
            uv.DownloadError.Visibility = Visibility.Collapsed;
            uv.FileCopyFile.Visibility = Visibility.Collapsed;
            break;

          case UpdateState.Ready:
            uv.SearchForUpdates.Visibility = Visibility.Collapsed;
            uv.DownloadUpdates.Visibility = Visibility.Collapsed;
            uv.InformationBox.Visibility = Visibility.Collapsed;
            uv.DownloadError.Visibility = Visibility.Collapsed;
            uv.FileCopyFile.Visibility = Visibility.Collapsed;
            break;

          case UpdateState.Error:
            uv.SearchForUpdates.Visibility = Visibility.Collapsed;
            uv.DownloadUpdates.Visibility = Visibility.Collapsed;
            uv.InformationBox.Visibility = Visibility.Collapsed;
            uv.DownloadError.Visibility = Visibility.Visible;
            uv.FileCopyFile.Visibility = Visibility.Collapsed;
            break;

          case UpdateState.Installing:
            uv.SearchForUpdates.Visibility = Visibility.Collapsed;
            uv.DownloadUpdates.Visibility = Visibility.Collapsed;
            uv.InformationBox.Visibility = Visibility.Collapsed;
            uv.DownloadError.Visibility = Visibility.Collapsed;
            uv.FileCopyFile.Visibility = Visibility.Visible;
            break;
        }
      }
      catch (Exception exc) {
        // A failed cast, for example d not being an UpdateVisual, ends here. The visibility
        // changes already made stay in place.
        Logger logger = new Logger();
        logger.Log(exc);
      }

    }

    public static void OnProgressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      try {
        int progress = (int)e.NewValue;
        UpdateVisual uv = (UpdateVisual)d;

        // Only values from 0 to 100 inclusive are shown. For example, 42 gives the text "42 %",
        // while -1 or 101 hides the box.
        if (progress >= 0 && progress <= 100) {
          uv.InformationBox.Visibility = Visibility.Visible;
          uv.InformationBox.Text = progress.ToString() + " %";
        }
        else {
          uv.InformationBox.Visibility = Visibility.Collapsed;
        }
      }
      catch (Exception exc) {
        Logger logger = new Logger();
        logger.Log(exc);
      }
    }

    public UpdateVisual() {
      InitializeComponent();
      // WPF raises OnStateChanged only if None differs from the current value, so the panels are
      // also collapsed explicitly below.
      State = UpdateState.None;
      SearchForUpdates.Visibility = Visibility.Collapsed;
      DownloadUpdates.Visibility = Visibility.Collapsed;
      InformationBox.Visibility = Visibility.Collapsed;
      DownloadError.Visibility = Visibility.Collapsed;
      FileCopyFile.Visibility = Visibility.Collapsed;
    }
  }
}
