/*
 * Hosts the app's window, which stays hidden unless its UI was requested or it runs in screensaver
 * mode. A pool-thread loop accepts pipe connections, and each one, with nothing read from it,
 * queues ShowUI onto the UI thread. In screensaver mode the window covers the primary screen and
 * closes on a key, click or mouse move past a small tolerance.
 */
using IxtelinSequoia.ILogger;
using System;
using System.Drawing;
using System.IO.Pipes;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SequoiaClientHost
{
    public class HostWin : Form
    {
        /// <summary>
        /// Shared with Program.SendShowUIMessage, so both pipe ends use the same name.
        /// </summary>
        internal const string ShowUIPipeName = "GalsaRio.ShowUI";
        private const int MouseMoveTolerance = 5;

        private readonly ISequoiaLogger? _logger;
        private NamedPipeServerStream? _showUIServer;
        private volatile bool _closed;
        private bool _autoClose;
        private Point? _firstMousePosition;

        public HostWin(ISequoiaLogger? logger)
        {
            _logger = logger;
            Text = "GalsaRio";
            Size = new Size(1024, 680);
            StartPosition = FormStartPosition.CenterScreen;
            KeyPreview = true;
            // Forces the handle to exist now, because the listener's BeginInvoke needs one even
            // while the form has never been shown.
            CreateHandle();
            Task.Run(ListenShowUIRequestsAsync);
        }

        public bool IsShowUI { get; set; }

        public bool AutoCloseAppWhenMouseOrKeyBoradAction
        {
            get => _autoClose;
            set
            {
                _autoClose = value;
                if (value)
                {
                    FormBorderStyle = FormBorderStyle.None;
                    StartPosition = FormStartPosition.Manual;
                    Bounds = Screen.PrimaryScreen.Bounds;
                    TopMost = true;
                }
            }
        }

        protected override void SetVisibleCore(bool value)
        {
            // Every show is turned into a hide unless the UI was requested or screensaver mode is
            // on.
            base.SetVisibleCore(value && (IsShowUI || _autoClose));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Mono's pipe server ignores cancellation: disposing it ends the wait.
            _closed = true;
            _showUIServer?.Dispose();
            base.OnFormClosed(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            CloseOnUserAction();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            CloseOnUserAction();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Example: the first event at (200,200) sets the reference; (204,204) stays within 5
            // on both axes, while (206,200) exceeds it on X and closes.
            _firstMousePosition ??= e.Location;
            if (Math.Abs(e.X - _firstMousePosition.Value.X) > MouseMoveTolerance
                || Math.Abs(e.Y - _firstMousePosition.Value.Y) > MouseMoveTolerance)
            {
                CloseOnUserAction();
            }
        }

        private void CloseOnUserAction()
        {
            if (_autoClose)
            {
                _logger?.Info("Screensaver input, close");
                Close();
            }
        }

        private void ShowUI()
        {
            IsShowUI = true;
            Show();
            WindowState = FormWindowState.Normal;
            Activate();
            BringToFront();
        }

        private async Task ListenShowUIRequestsAsync()
        {
            while (!_closed)
            {
                try
                {
                    // A fresh single-instance server per request; the using disposes it once a
                    // client connects, and the field lets OnFormClosed dispose the pending one.
                    using (_showUIServer = new NamedPipeServerStream(ShowUIPipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    {
                        await _showUIServer.WaitForConnectionAsync();
                    }
                    _logger?.Info("Show UI request");
                    BeginInvoke(new Action(ShowUI));
                }
                catch (Exception ex)
                {
                    // After closing, the exception is the expected end of the wait and is not
                    // logged; in either case the loop stops listening.
                    if (!_closed)
                    {
                        _logger?.Warn(ex, "Listen for show UI requests failed.");
                    }
                    return;
                }
            }
        }
    }
}
