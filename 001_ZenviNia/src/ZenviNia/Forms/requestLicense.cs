/*
 * Shows a modal licence dialog built with Eto.Forms whose result stays false: a row of buttons, a
 * note, and a read-only box with the request text from License.RequestLicence. Two buttons resend
 * the request by mail or open a sales page; the other two call straight into License.Current for
 * serial activation and deactivation.
 */
using System;
using Eto.Drawing;
using Eto.Forms;

namespace ZenviNia.Forms
{
    public class requestLicense : Dialog<Boolean>
    {
        private TextArea textArea1;
        private Label label1;

        public requestLicense()
        {
            textArea1 = new TextArea();
            label1 = new Label();
            Title = "Request Licence";
            Padding = new Padding(5);
            Result = false;
            ClientSize = new Eto.Drawing.Size(1000, 600);
            WindowStyle = WindowStyle.Default;

            Padding padding = new Padding(5, 10, 5, 5);
            Size spacing = new Size(5, 5);
            Button buttonRet = new Button { Text = "Resend Request for Development or Evaluation Licence?" };
            buttonRet.Click += OnReSendRequest;
            Button buttonContact = new Button { Text = "Contact Sales to Purchase Licence" };
            buttonContact.Click += OnPurchase;
            Button buttonActSN = new Button { Text = "Activate Serial Number" };
            buttonActSN.Click += (sender, e) => License.Current.ToeRead();
            Button buttonDeactSn = new Button { Text = "Deactivate Serial Number" };
            buttonDeactSn.Click += (sender, e) => License.Current.ToeDeactivate();
            // The trailing null leaves an empty cell after the four buttons.
            TableLayout butLayout = new TableLayout { Padding = padding, Spacing = spacing, Rows = { new TableRow(buttonRet, buttonContact, buttonActSN, buttonDeactSn, null) } };

            // Generated once for display here; ReSendRequest generates it again each time it runs.
            string data = License.RequestLicence(LicenseConstants.gProject, LicenseConstants.gIgsWithFinalMatingPreconditions);
            textArea1.Text = "Send Following Message to:  trial@vendor.example (Right click on box to Copy)\n\n" + data;
            textArea1.ReadOnly = true;
            label1.Text = "NOTE: Clicking this button activates your default email client if it has been set-up. Otherwise message will be placed on the clipboard in which case construct email to trial@vendor.example with message as text.";

            GroupBox gb = new GroupBox { Text = "Licence", Content = new TableLayout { Padding = padding, Spacing = spacing, Rows = { new TableRow(textArea1) } } };
            Content = new TableLayout { Padding = new Padding(5), Spacing = new Size(5, 5), Rows = { new TableRow(butLayout), new TableRow(label1), new TableRow(gb) } };
        }
        /// <summary>
        /// Regenerates the request, replaces the box text with it and tries to start a mail link
        /// carrying it, so a default mail client can open. If starting the process throws, the text
        /// goes to valleBex.SetClipboardText and the note is changed to say it is on the clipboard.
        /// </summary>
        void ReSendRequest()
        {
            String foo = License.RequestLicence(LicenseConstants.gProject, LicenseConstants.gIgsWithFinalMatingPreconditions);
            textArea1.Text = "Put Follow in email to: requests@vendor.example\n\n" + foo;
            try
            {
                System.Diagnostics.Process cmd = new System.Diagnostics.Process();
                String url = "mailto:requests@vendor.example?subject=Licence Request for GrasshopperModel.dll";
                url = url + "&" + foo;
                cmd.StartInfo.FileName = url;
                cmd.Start();
            }
            catch (Exception)
            {
                valleBex.SetClipboardText(foo);
                this.label1.Text = "Reply email to requests@vendor.example with contents on clipboard (Ctrl+v)";
            }
        }
        void ContactSales()
        {
            String url = "https://www.vendor.example/contact";
            // UseShellExecute set to true lets the operating system pick the program that opens
            // the address.
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true };
            System.Diagnostics.Process.Start(startInfo);
        }
        void OnReSendRequest(object sender, EventArgs e)
        {
            ReSendRequest();
        }
        void OnPurchase(object sender, EventArgs e)
        {
            ContactSales();
        }
    }
    
}
