using System;
using LANNOLOR.CBS.Data;

namespace LANNOLOR.CBS.Tests
{
	/// <summary>
	/// DEMs built in code for the tests; DelVal is -9999 and the grid's south-west corner is at 0, 0.
	/// </summary>
	internal static class TestDems
	{
		public const float DelVal = -9999f;

		public static ElevationRaster Grid(int nx, int ny, double d, Func<int, int, float> z)
		{
			var values = new float[nx * ny];
			for (int iy = 0; iy < ny; iy++)
				for (int ix = 0; ix < nx; ix++)
					values[iy * nx + ix] = z(ix, iy);
			return new ElevationRaster(nx, ny, d, d, 0, 0, DelVal, values);
		}

		/// <summary>
		/// Three rows: the given row between two rows of 9.
		/// </summary>
		public static ElevationRaster Strip(double d, params float[] row)
		{
			return Grid(row.Length, 3, d, (ix, iy) => iy == 1 ? row[ix] : 9);
		}
	}
}
