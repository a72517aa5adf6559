/*
 * Holds option values with defaults on top of appSettings, built either empty or from an XML
 * string handed to the base constructor.
 */
namespace ZenviNia
{
	/// <summary>
	/// SDRDocOptions stores user settings.
	/// </summary>
	public class SDRDocOptions : appSettings
	{
		internal double dSpectrumLow = 0, dSpectrumHi = 1;
		internal double dNetworkFilletRadius = 0;
		internal double dNetworkFilletWidth = 1;
		internal int iNetworkFilletMaxEdge = 20;
		internal double dCellFilletLenTol = 0;
		internal bool bCellCurve = true;
		internal double dCellThick = 0, dStreamSpac= 1;
		internal double dSmoothFactor = 1;
		internal SDRDocOptions() : base()
		{ }
		/// <summary>
		/// The XML string goes to the appSettings constructor unchanged; this class adds no
		/// parsing.
		/// </summary>
		internal SDRDocOptions(string xmlString) : base(xmlString)
        { }
    }
}
