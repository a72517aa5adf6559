// Stand-in for the CAD program's SDK: dialogs answered on the command line (a file name, or Enter/cancel).
using System;
using System.IO;
using Rhino.StandIn;

namespace Rhino.UI
{
    public enum ShowMessageButton
    {
        OK = 0,
        OKCancel = 1,
        AbortRetryIgnore = 2,
        YesNoCancel = 3,
        YesNo = 4,
        RetryCancel = 5
    }

    public enum ShowMessageIcon
    {
        None = 0,
        Error = 0x10,
        Question = 0x20,
        Warning = 0x30,
        Information = 0x40
    }

    public enum ShowMessageResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Abort = 3,
        Retry = 4,
        Ignore = 5,
        Yes = 6,
        No = 7
    }

    public static class Dialogs
    {
        // The message prints; with an OK button alone nothing is asked, otherwise the typed button name
        // (Enter takes the first button) is the answer.
        public static ShowMessageResult ShowMessage(string message, string title, ShowMessageButton buttons, ShowMessageIcon icon)
        {
            // Nothing is shown in a window: the icon is only printed by its enum name beside the
            // title, where Rhino shows a message box with that icon.
            Console.WriteLine("[" + icon + "] " + title + ": " + message);
            string[] names;
            switch (buttons)
            {
                case ShowMessageButton.OK:
                    return ShowMessageResult.OK;
                case ShowMessageButton.OKCancel:
                    names = new[] { "OK", "Cancel" };
                    break;
                case ShowMessageButton.AbortRetryIgnore:
                    names = new[] { "Abort", "Retry", "Ignore" };
                    break;
                case ShowMessageButton.YesNoCancel:
                    names = new[] { "Yes", "No", "Cancel" };
                    break;
                case ShowMessageButton.YesNo:
                    names = new[] { "Yes", "No" };
                    break;
                default:
                    names = new[] { "Retry", "Cancel" };
                    break;
            }
            while (true)
            {
                string line = CommandLine.Ask(title + " ( " + string.Join("  ", names) + " )");
                if (line == null)
                    return Array.IndexOf(names, "Cancel") >= 0 ? ShowMessageResult.Cancel : ShowMessageResult.No;
                string answer = line.Length == 0 ? names[0] : line;
                foreach (string name in names)
                {
                    if (string.Equals(name, answer, StringComparison.OrdinalIgnoreCase))
                        return (ShowMessageResult)Enum.Parse(typeof(ShowMessageResult), name);
                }
            }
        }
    }

    public class OpenFileDialog
    {
        public string Title { get; set; } = "File name to open";
        /// <summary>
        /// Filter is stored but never used, so any existing file is accepted; Rhino's
        /// OpenFileDialog lists only files that match the filter.
        /// </summary>
        public string Filter { get; set; } = "";
        public string FileName { get; set; } = "";

        // Reads a path; it must name an existing file. Enter or cancel closes the dialog.
        public bool ShowOpenDialog()
        {
            while (true)
            {
                string line = CommandLine.Ask(Title);
                if (CommandLine.IsCancel(line) || line.Length == 0)
                    return false;
                string path = line.Trim('"');
                if (File.Exists(path))
                {
                    FileName = Path.GetFullPath(path);
                    return true;
                }
                Console.WriteLine("File not found: " + path);
            }
        }
    }
}
