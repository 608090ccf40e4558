// Replacement for the host's wait form, which cannot be had: it shows itself modally while its
// DoWork handlers run on a BackgroundWorker and closes when they end.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

namespace CMT.Gui
{
    public class FrmWait : Form
    {
        private readonly IWin32Window _owner;
        private readonly Label _message = new Label();
        private Exception _error;

        public FrmWait(IWin32Window owner)
        {
            _owner = owner;
            Text = "Please wait";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(260, 60);
            _message.Dock = DockStyle.Fill;
            _message.TextAlign = ContentAlignment.MiddleCenter;
            _message.Text = "Please wait...";
            Controls.Add(_message);
        }

        public event DoWorkEventHandler DoWork;

        /// <summary>
        /// Shows the form modally while DoWork runs; an exception from DoWork is thrown again
        /// after the form closes.
        /// </summary>
        public DialogResult ShowDialogEx(IWin32Window owner, string text)
        {
            if (text != null)
            {
                _message.Text = text;
            }

            using (BackgroundWorker worker = new BackgroundWorker())
            {
                worker.DoWork += (sender, e) =>
                {
                    if (DoWork != null)
                    {
                        DoWork(this, e);
                    }
                };
                // Completion may be raised off the UI thread, so closing is marshalled to it.
                worker.RunWorkerCompleted += (sender, e) =>
                {
                    _error = e.Error;
                    BeginInvoke((MethodInvoker)Close);
                };
                Shown += (sender, e) => worker.RunWorkerAsync();

                DialogResult result = ShowDialog(owner ?? _owner);
                if (_error != null)
                {
                    ExceptionDispatchInfo.Capture(_error).Throw();
                }

                return result;
            }
        }
    }
}
