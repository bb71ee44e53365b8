namespace LANNOLOR.CBS.Data
{
	/// <summary>
	/// A map point whose catchment the drainage node engine delineates.
	/// </summary>
	public class DrainageNode
	{
		public double X { get; set; }
		public double Y { get; set; }

		/// <summary>
		/// The ID of the node's catchment, -1 while it has none.
		/// </summary>
		public int CatchmentID { get; set; } = -1;

		public CbsPoint OutletPoint { get; set; }
		public CbsMultiPolygon CatchmentShape { get; set; }
	}
}
