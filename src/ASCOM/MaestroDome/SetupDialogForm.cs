/*
 * Shows a modal setup dialog with the caller's driver version, and opens a web page when the logo
 * is clicked.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ASCOM.MaestroDome
{
    [ComVisible(false)]					// Form not registered for COM!
    public partial class SetupDialogForm : Form
    {
        public SetupDialogForm(string driver_version)
        {
            InitializeComponent();
            // Replaces the designer's placeholder text with the version passed to the constructor.
            labelDriverVersion.Text = "Driver version: " + driver_version;
        }

        private void cmdOK_Click(object sender, EventArgs e) // OK button event handler
        {
            // The button's DialogResult is OK, so closing here makes ShowDialog return OK to the
            // caller.
            Close();
        }

        private void BrowseToAscom(object sender, EventArgs e) // Click on ASCOM logo event handler
        {
            try
            {
                System.Diagnostics.Process.Start("http://ascom-standards.org/");
            }
            catch (System.ComponentModel.Win32Exception noBrowser)
            {
                // Only this error code shows a message, and any other Win32Exception ends
                // silently.
                if (noBrowser.ErrorCode == -2147467259)
                    MessageBox.Show(noBrowser.Message);
            }
            catch (System.Exception other)
            {
                MessageBox.Show(other.Message);
            }
        }
    }
}
