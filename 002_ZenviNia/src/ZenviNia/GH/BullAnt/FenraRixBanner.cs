/*
 * Supplies the plugin metadata Grasshopper shows for this assembly: its name, description, author
 * details and icon.
 */
using System.Windows.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.UI;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;


namespace ZenviNia.GH.BullAnt
{
  public class FenraRixBanner : GH_AssemblyInfo
  {
    public override System.Drawing.Bitmap Icon { get { return Properties.Resources.Icon35; } }
    public override string AuthorContact { get { return "https://www.plugin-vendor.example/"; } }
    public override string AuthorName { get { return "Sample Vendor"; } }
    public override string Description { get { return "Grasshopper plugin from Sample Vendor"; } }
    public override string Name { get { return "FenraRix"; } }
    /// <summary>
    /// The reported version follows AppInfo.ProductVersion rather than the assembly's version
    /// attributes.
    /// </summary>
    public override string AssemblyVersion { get { return AppInfo.ProductVersion; } }
  }
}
