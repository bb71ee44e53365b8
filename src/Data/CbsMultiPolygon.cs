using System.Collections.Generic;

namespace LANNOLOR.CBS.Data
{
	/// <summary>
	/// The shape of a catchment.
	/// </summary>
	public class CbsMultiPolygon
	{
		public List<CbsPolygon> Polygons { get; } = new List<CbsPolygon>();
	}
}
