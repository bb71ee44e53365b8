using System.Collections.Generic;

namespace LANNOLOR.CBS.Data
{
	/// <summary>
	/// An outer ring and its holes in map coordinates, each with the polygon on its left.
	/// </summary>
	public class CbsPolygon
	{
		public CbsPolygon(List<CbsPoint> outerRing)
		{
			OuterRing = outerRing;
		}

		public List<CbsPoint> OuterRing { get; }
		public List<List<CbsPoint>> Holes { get; } = new List<List<CbsPoint>>();
	}
}
