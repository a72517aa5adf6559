/*
 * Shows a modal license-request dialog. It builds the request string with LicenseManager from
 * AppInfo's product id and version, and displays it read-only in a text area. A row of buttons
 * copies the string to the clipboard, opens the activation page in the browser, or calls two
 * LicenseManager singleton methods directly. The whole layout is built once in the constructor.
 */
using Eto.Drawing;
using Eto.Forms;
using System;
using System.Diagnostics;

namespace ZenviNia.Forms
{
    public class requestLicense : Dialog<bool>
    {
        private TextArea txtMat;
        private Eto.Forms.Label lblMat;
        public requestLicense()
        {
            txtMat = new TextArea();
            lblMat = new Eto.Forms.Label();
            this.Title = "License Request";
            this.Padding = new Eto.Drawing.Padding(5);
            // Result starts false, and nothing in this class sets it to true.
            this.Result = false;
            this.Height = 600;
            this.Width = 1000;

            this.WindowStyle = WindowStyle.Utility;
            this.Content = InformationTable();
        }
        /// <summary>
        /// Builds the request string again instead of reading the text area. It pipes the string to
        /// clip.exe through redirected standard input; closing stdin marks the end of the input. If
        /// the process cannot start, it falls back to valleBex.SetClipboardText and shows a hint in
        /// the label.
        /// </summary>
        private void CopyMat()
        {
            string mat = LicenseManager.BuildLicenseRequest(AppInfo.ProductId, AppInfo.ProductVersion);
            txtMat.Text = "Material ID copied to clipboard:" + mat;
            try
            {
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName = "clip.exe";
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardInput = true;
                p.Start();
                p.StandardInput.Write(mat);
                p.StandardInput.Close();
            }
            catch
            {
                valleBex.SetClipboardText(mat);
                lblMat.Text = "accept pop-up operation to launch about addendum to copy code";
            }
        }
        private void WebLink()
        {
            // UseShellExecute must be true for a URL to open in the default browser under .NET
            // Core and later.
            ProcessStartInfo stcInfo = new ProcessStartInfo("http://licensing.example/product-activation/") { UseShellExecute = true }; Process.Start(stcInfo);
        }
        TableLayout InformationTable()
        {
            Eto.Drawing.Padding pad = new Eto.Drawing.Padding(5, 10, 5, 5);
            Size siz = new Size(5, 5);

            Button btnInfo = new Button { Text = "Click To Copy Material ID" };
            btnInfo.Click += CopyBtn_Click;
            Button btnProteus = new Button { Text = "Click To request Proteus License" };
            btnProteus.Click += LinkBtn_Click;
            Button btnQuickFix = new Button { Text = "Click To request Bullant/Quickfix License" };
            btnQuickFix.Click += (sender, e) => LicenseManager.Instance.OpenDataFolder();
            Button btnQuickRB = new Button { Text = "Click To request MicroPad License" };
            btnQuickRB.Click += (sender, e) => LicenseManager.Instance.ImportLicenseFile();
            // The trailing null in the row adds an empty last cell that takes the spare width, so
            // the buttons keep their natural size.
            TableLayout bv = new TableLayout
            {
                Padding = pad,
                Spacing = siz,
                Rows =
                {
                    new TableRow(btnInfo, btnProteus, btnQuickFix, btnQuickRB,null)
                }
            };
            // The text area is read-only, so the request can be selected and copied but not
            // edited.
            string mat = LicenseManager.BuildLicenseRequest(AppInfo.ProductId, AppInfo.ProductVersion);
            txtMat.Text = "Material ID:" + mat;
            txtMat.ReadOnly = true;
            lblMat.Text = "";
            TableLayout act = new TableLayout
            {
                Padding = pad,
                Spacing = siz,
                Rows =
                {
                    new TableRow(txtMat)
                }
            };
            // Stacks the button row, then the status label (empty until the clipboard fallback
            // runs), then the request text.
            return new TableLayout
            {
                Padding = new Eto.Drawing.Padding(5),
                Spacing = new Size(5, 5),
                Rows =
                {
                    new TableRow(bv),
                    new TableRow(lblMat),
                    new TableRow(act)
                }
            };

        }
        void CopyBtn_Click(object sender, EventArgs e)
        {
            CopyMat();
        }

        void LinkBtn_Click(object sender, EventArgs e)
        {
            WebLink();
        }

    }
}
