/*
 * Shows a modal license dialog whose bool result is true only when the user clicks Accept. The
 * license text is read from a text file beside the executing assembly, and if that read fails the
 * text area keeps its fallback message. Accept starts disabled and is enabled by ticking the
 * acceptance checkbox.
 */
using Rhino;
using Rhino.Runtime;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Input;
using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;

namespace ZenviNia.Forms
{
    internal class EulaForm : Dialog<bool>
    {
        public EulaForm()
        {
            Padding = new Eto.Drawing.Padding(5);
            // The dialog gives false when closed by any route other than the two buttons, for
            // example from the title bar.
            Result = false;
            Title = "ZenviNia EULA";
            Height = 600;
            Width = 1000;
            WindowStyle = WindowStyle.Default;
            var padding = new Padding(5, 10, 5, 5);
            var spacing = new Size(5, 5);

            DefaultButton = new Button { Text = "Accept"};
            DefaultButton.Click += (sender, e) => Close(true);
            // Accept stays disabled until Cb_CheckedChanged sees the checkbox ticked, so the
            // dialog cannot return true before that.
            DefaultButton.Enabled = false;
            AbortButton = new Button { Text = "Cancel" };
            AbortButton.Click += (sender, e) => Close(false);
            
            // This text stays in place whenever the file read below throws.
            TextArea eda = new TextArea { ReadOnly = true, Text = "EULA not found, please review from https://eula.example/review" };
            try
            {
                // The file is looked up in the folder of the assembly that contains this form. Any
                // exception from building the path or reading the file is swallowed, which leaves
                // the fallback text shown.
                var loc = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                loc = System.IO.Path.Combine(loc, "ZenviNia Pty Ltd EULA.txt");
                eda.Text = System.IO.File.ReadAllText(loc);
            }
            catch (Exception)
            {
            }

            TableLayout EDALayout = new TableLayout { Padding = padding, Spacing = spacing,
                Rows = { new TableRow( new TableCell(eda)) } };
            
            var cb = new CheckBox { Text = "I accept the terms in the License Agreement", Checked = false };
            cb.CheckedChanged += Cb_CheckedChanged;
            TableLayout ButtonLayout = new TableLayout
            {
                Padding = padding,
                Spacing = spacing,
                Rows = { new TableRow(DefaultButton, AbortButton, cb) }
            };

            // The buttons and checkbox row is placed first, so it sits above the license text.
            TableRow[] rows = new TableRow[2]
            {new TableRow(ButtonLayout), new TableRow(EDALayout)};
            
            Content = new TableLayout { Padding = new Padding(5), Spacing = new Size(5, 5), Rows = { rows[0], rows[1] } };
        }

        private void Cb_CheckedChanged(object sender, EventArgs e)
        {
            // Accept is enabled once the sender is a checkbox that reports itself checked.
            if (sender is CheckBox cb && cb.Checked.Value)
                DefaultButton.Enabled = true;
        }
    }
}
