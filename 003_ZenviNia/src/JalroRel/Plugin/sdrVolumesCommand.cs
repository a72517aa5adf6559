/*
 * Declares three commands: ggContour, which passes the command's Settings to BullAntUtil.contour,
 * and two hidden commands. ggMACAddress gathers the physical addresses of the machine's network
 * interfaces and prints them through valleBex.printMessage. ggLicenseFolder forwards to
 * BullAntUtil.openLicenseFolder.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using ZenviNia.BullAnt;

namespace ZenviNia.JalroRel.Plugin
{
	public class sdrContourLayer : Rhino.Commands.Command
	{
		public override Guid Id { get {return new Guid("{861D060D-9582-43ac-A4DC-FD0EAAAD4AB5}");} }
		public override string EnglishName{get {return "ggContour"; }}
        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            return BullAntUtil.contour(Settings);
        }
    }
    /// <summary>
    /// Hidden style keeps the command out of command-line autocompletion, so it has to be typed in
    /// full.
    /// </summary>
    [Rhino.Commands.CommandStyle(Style.Hidden)]
    public class sdrMACAddress : Rhino.Commands.Command
    {
        public override Guid Id { get { return new Guid("{9A9BB958-2063-45e6-A754-4AD53F2B74EA}"); } }
        public override string EnglishName { get { return "ggMACAddress"; } }
        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            // This is the header line; each address found is appended after it on its own
            // CRLF-terminated line.
            string mac = "MAC Addresses\r\n";
            try
            {
                foreach (System.Net.NetworkInformation.NetworkInterface nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    // PhysicalAddress.ToString gives hex digits with no separators, and interfaces
                    // without an address yield an empty string, which is skipped.
                    var str = nic.GetPhysicalAddress().ToString();
                    if (!string.IsNullOrEmpty(str))
                        mac += str + "\r\n";

                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop but keeps the addresses already gathered, with the
                // error message appended after them.
                mac += ex.Message;
            }
            valleBex.printMessage(mac);
            return Result.Success;
        }
    }
    [Rhino.Commands.CommandStyle(Style.Hidden)]
    public class ggLicenseFolder : Command
    {
        /// <summary>
        /// The Id string has no braces; the Guid constructor accepts both forms.
        /// </summary>
        public override System.Guid Id { get { return new System.Guid("2DDD3F0B-553C-4A43-A7EB-EE6ED1BE2FFF"); } }
        public override string EnglishName { get { return "ggLicenseFolder"; } }
        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            return (Rhino.Commands.Result)BullAntUtil.openLicenseFolder();
        }
    }
}
