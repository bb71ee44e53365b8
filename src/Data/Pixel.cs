namespace LANNOLOR.CBS.Data
{
	/// <summary>
	/// A position on a raster: column ix (west to east) and row iy (north to south).
	/// </summary>
	public class Pixel
	{
		public Pixel(int ix, int iy)
		{
			this.ix = ix;
			this.iy = iy;
		}

		public int ix { get; }
		public int iy { get; }
	}
}
