using System.Linq;

namespace LANNOLOR.CBS.Data
{
	/// <summary>
	/// Elevations (or any float values) by pixel; DelVal marks pixels without data.
	/// </summary>
	public class ElevationRaster : Raster
	{
		public ElevationRaster(int nx, int ny, double dx, double dy, double xllCorner, double yllCorner, float delVal, float[] values)
			: base(nx, ny, dx, dy, xllCorner, yllCorner)
		{
			DelVal = delVal;
			fArrar = values;
		}

		public float DelVal { get; }

		/// <summary>
		/// The values by key.
		/// </summary>
		public float[] fArrar { get; }

		public float GetValue(int key)
		{
			return fArrar[key];
		}

		public float GetValue(Pixel pixel)
		{
			return fArrar[PixelToKey(pixel)];
		}

		public void SetValue(int key, float value)
		{
			fArrar[key] = value;
		}

		public void SetValue(int ix, int iy, float value)
		{
			fArrar[iy * nx + ix] = value;
		}

		/// <summary>
		/// The neighbour's value, DelVal outside the raster.
		/// </summary>
		public float GetNeighborPixelValue(Pixel pixel, DirectionRaster.directionEnum direction)
		{
			Pixel neighbor = DirectionRaster.GoInDirection(pixel, direction);
			return IsInside(neighbor) ? GetValue(neighbor) : DelVal;
		}

		/// <summary>
		/// True on the raster's edge or beside a DelVal pixel.
		/// </summary>
		public bool IsAtBoundary(int ix, int iy)
		{
			var pixel = new Pixel(ix, iy);
			return DirectionRaster.EightCompassDirections.Any(direction => GetNeighborPixelValue(pixel, direction) == DelVal);
		}
	}
}
