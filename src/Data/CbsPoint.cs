namespace LANNOLOR.CBS.Data
{
	/// <summary>
	/// A map point.
	/// </summary>
	public class CbsPoint
	{
		public CbsPoint(double x, double y)
		{
			X = x;
			Y = y;
		}

		public double X { get; }
		public double Y { get; }
	}
}
