/*
 * Extends appSettings with public double, int and bool option fields that start at fixed defaults.
 */
namespace ZenviNia
{
	public class SDRDocOptions : appSettings
	{
		public double dSpectrumLow=0.0, dSpectrumHi=1.0, dNetworkFilletRadius=0.0, dNetworkFilletWidth=1.0, dCellFilletLenTol=0.0, dCellThick = 0.0, dStreamSpac = 1.0, dSmoothFactor = 1.0;
		public int iNetworkFilletMaxEdge=20;
		public bool bCellCurve = true;
		/// <summary>
		/// Internal constructors mean only this assembly can create instances; each forwards to the
		/// matching base constructor.
		/// </summary>
		internal SDRDocOptions() : base() { }
		internal SDRDocOptions(string name) : base(name) { }
	}
}
