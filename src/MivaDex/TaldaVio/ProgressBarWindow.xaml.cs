/*
 * Shows a titled window centred on its owner while an action runs on a BackgroundWorker thread,
 * and closes the window when the action ends. The worker starts inside the constructor, so the
 * action may already be running before the window is shown.
 */
namespace MivaDex.TaldaVio {
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Interop;
    using System.Windows.Media.Animation;
    
    
    /// <summary>
    /// ProgressBarWindow
    /// </summary>
    internal partial class ProgressBarWindow : System.Windows.Window {
        private Action _work;
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 524288;

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern int GetWindowLong(IntPtr hWnd, int index);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(IntPtr hWnd, int index, int value);

        public ProgressBarWindow(string title, System.Windows.Window owner, Action work) {
            InitializeComponent();
            Title = title;
            Owner = owner;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _work = work;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += Worker_DoWork;
            worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            // RunWorkerCompleted is raised on the creating thread's synchronization context, so
            // Close runs on the UI thread when this window is created there.
            worker.RunWorkerAsync();
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e) {
            // A null action finishes at once, which closes the window immediately.
            if (_work != null) {
                _work();
            }
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            // Runs on success and on failure alike; any exception from the action is carried in
            // e.Error.
            Close();
        }

        /// <summary>
        /// Strips the system menu once the native handle exists, so the title bar offers no close
        /// button while the work runs.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e) {
            base.OnSourceInitialized(e);
            IntPtr handle = new WindowInteropHelper(this).Handle;
            int style = GetWindowLong(handle, GWL_STYLE);
            style &= ~WS_SYSMENU;
            SetWindowLong(handle, GWL_STYLE, style);
        }
    }
}
