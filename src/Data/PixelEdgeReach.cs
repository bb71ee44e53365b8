using System.Collections.Generic;

namespace LANNOLOR.CBS.Data
{
	/// <summary>
	/// Consecutive ring edges whose own pixels have InnerId and whose pixels on the other side have
	/// OuterId (-1: off the raster, DelVal, or a catchment that has left the model).
	/// </summary>
	public class PixelEdgeReach
	{
		public PixelEdgeReach(int innerId, int outerId)
		{
			InnerId = innerId;
			OuterId = outerId;
		}

		public int InnerId { get; }
		public int OuterId { get; set; }
		public List<PixelEdge> Edges { get; } = new List<PixelEdge>();
	}
}
