using System;
using System.Collections;
using System.Collections.Generic;

namespace LANNOLOR.CBS.Data
{
	/// <summary>
	/// The grid that the rasters of a model share: nx x ny pixels of dx x dy map units, stored row
	/// by row (key = iy * nx + ix). Row 0 is the northern row, so iy grows towards smaller map y.
	/// </summary>
	public abstract class Raster
	{
		protected Raster(int nx, int ny, double dx, double dy, double xllCorner, double yllCorner)
		{
			this.nx = nx;
			this.ny = ny;
			this.dx = dx;
			this.dy = dy;
			XllCorner = xllCorner;
			YllCorner = yllCorner;
		}

		protected Raster(Raster grid)
			: this(grid.nx, grid.ny, grid.dx, grid.dy, grid.XllCorner, grid.YllCorner)
		{
		}

		public int nx { get; }
		public int ny { get; }
		public double dx { get; }
		public double dy { get; }

		/// <summary>
		/// Map x of the raster's western side.
		/// </summary>
		public double XllCorner { get; }

		/// <summary>
		/// Map y of the raster's southern side.
		/// </summary>
		public double YllCorner { get; }

		public int PixelToKey(Pixel pixel)
		{
			return pixel.iy * nx + pixel.ix;
		}

		public Pixel KeyToPixel(int key)
		{
			return new Pixel(key % nx, key / nx);
		}

		public bool IsInside(Pixel pixel)
		{
			return pixel.ix >= 0 && pixel.ix < nx && pixel.iy >= 0 && pixel.iy < ny;
		}

		/// <summary>
		/// The pixel holding the map point; it lies outside the raster when the point does.
		/// </summary>
		public Pixel MapToPixel(double x, double y)
		{
			return new Pixel((int)Math.Floor((x - XllCorner) / dx), ny - 1 - (int)Math.Floor((y - YllCorner) / dy));
		}

		/// <summary>
		/// Map point of a position counted in pixel sides from the raster's north-west corner.
		/// </summary>
		internal CbsPoint CornerToMap(double cx, double cy)
		{
			return new CbsPoint(XllCorner + cx * dx, YllCorner + (ny - cy) * dy);
		}

		/// <summary>
		/// The pixels reached from start through 8-neighbours that are included, keyed by pixel key.
		/// </summary>
		internal Hashtable Flood(int start, Func<int, bool> include)
		{
			var pixels = new Hashtable { { start, null } };
			var queue = new Queue<int>();
			queue.Enqueue(start);
			while (queue.Count > 0)
			{
				int key = queue.Dequeue();
				foreach (DirectionRaster.directionEnum direction in DirectionRaster.EightCompassDirections)
				{
					int neighbor = NeighborKey(key, direction);
					if (neighbor != -1 && !pixels.ContainsKey(neighbor) && include(neighbor))
					{
						pixels.Add(neighbor, null);
						queue.Enqueue(neighbor);
					}
				}
			}
			return pixels;
		}

		/// <summary>
		/// Key of the neighbour in the direction, or -1 outside the raster.
		/// </summary>
		internal int NeighborKey(int key, DirectionRaster.directionEnum direction)
		{
			// Worked out without Pixel objects: this is the inner loop of every search over pixels.
			int ix = key % nx + DirectionRaster.StepX[(int)direction];
			int iy = key / nx + DirectionRaster.StepY[(int)direction];
			return ix >= 0 && ix < nx && iy >= 0 && iy < ny ? iy * nx + ix : -1;
		}
	}
}
