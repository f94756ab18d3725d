/*
 * Shows an error message dialog in which Close is always visible, while Send report and Try again
 * are shown according to the Buttons value. All three buttons share onButtonClick, which switches
 * on the button's Tag. Only "SendReport" does work there. Close and Try again end the dialog
 * through the DialogResult values the designer gives them.
 */
using System;
using System.Windows.Forms;

namespace Commons
{
    public partial class ErrorForm : Form
    {
        AppContext m_Context = null;

        public ErrorForm(AppContext context, string errorMessage, ErrorProcessor.Buttons buttons = ErrorProcessor.Buttons.NoButtons)
        {
            m_Context = context;

            // InitializeComponent creates the label and buttons, so it must run before they are
            // set.
            InitializeComponent();

            m_ErrorText.Text = errorMessage;

            // NoButtons, and any value other than Report and ReportRetry, leave both optional
            // buttons hidden as the designer created them.
            switch (buttons)
            {
                case ErrorProcessor.Buttons.Report:
                    m_SendReportButton.Visible = true;
                    break;
                case ErrorProcessor.Buttons.ReportRetry:
                    m_SendReportButton.Visible = true;
                    m_TryAgainButton.Visible = true;
                    break;
            }
        }

        private void onButtonClick(object sender, EventArgs e)
        {
            Button b = (Button)sender;
            string action = (string)b.Tag;

            switch (action)
            {
                case "SendReport":
                    sendReport();
                    break;

            }
        }

        private void sendReport()
        {
            // The report is sent on a long-running task so the dialog stays responsive. The
            // message tells whether SendErrorReport sent it.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                bool sent = ReportUtils.SendErrorReport(m_Context);
                // The result is shown through FormUtils.InvokeIfRequired with this form because
                // the task runs off the UI thread.
                FormUtils.InvokeIfRequired(this, (ErrorForm f) =>
                    {
                        MessageBox.Show(sent ? "Error Report has been successfully sent" : "Error Report could not be sent");
                    }
                );
            }, System.Threading.Tasks.TaskCreationOptions.LongRunning);
        }
    }
}
