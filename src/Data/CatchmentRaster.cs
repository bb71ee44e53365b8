using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LANNOLOR.CBS.Data
{
	/// <summary>
	/// The catchment ID of each pixel, -1 where there is none.
	/// </summary>
	public class CatchmentRaster : Raster
	{
		private readonly ElevationRaster _elevationRaster;
		private readonly DirectionRaster _directionRaster;
		private readonly int[] _ids;

		public CatchmentRaster(ElevationRaster elevationRaster, DirectionRaster directionRaster)
			: base(elevationRaster)
		{
			_elevationRaster = elevationRaster;
			_directionRaster = directionRaster;
			_ids = Enumerable.Repeat(-1, nx * ny).ToArray();
		}

		/// <summary>
		/// Marks locMin and every pixel whose flow path ends there with the ID.
		/// </summary>
		public void MarkCatchmentPixels(Pixel locMin, int id)
		{
			var queue = new Queue<int>();
			queue.Enqueue(PixelToKey(locMin));
			while (queue.Count > 0)
			{
				int key = queue.Dequeue();
				_ids[key] = id;
				foreach (DirectionRaster.directionEnum direction in DirectionRaster.EightCompassDirections)
				{
					int neighbor = NeighborKey(key, direction);
					if (neighbor != -1 && _directionRaster.GetDirection(neighbor) == ((int)direction + 4) % 8)
						queue.Enqueue(neighbor);
				}
			}
		}

		/// <summary>
		/// The pixels with locMin's ID, keyed by pixel key.
		/// </summary>
		public Hashtable GetCatchmentPixels(Pixel locMin)
		{
			int id = GetCatchmentNumber(locMin);
			return Flood(PixelToKey(locMin), key => _ids[key] == id);
		}

		public int GetCatchmentNumber(Pixel pixel)
		{
			return _ids[PixelToKey(pixel)];
		}

		public int GetCatchmentNumber(int key)
		{
			return _ids[key];
		}

		/// <summary>
		/// The neighbour's catchment ID, -1 outside the raster.
		/// </summary>
		public int GetNeighborPixelCatchmentNumber(Pixel pixel, DirectionRaster.directionEnum direction)
		{
			Pixel neighbor = DirectionRaster.GoInDirection(pixel, direction);
			return IsInside(neighbor) ? GetCatchmentNumber(neighbor) : -1;
		}

		public void ChangeID(Hashtable pixels, int id)
		{
			foreach (int key in pixels.Keys)
				_ids[key] = id;
		}

		/// <summary>
		/// True on the raster's edge or beside a DelVal pixel.
		/// </summary>
		public bool IsAtBoundary(int ix, int iy)
		{
			return _elevationRaster.IsAtBoundary(ix, iy);
		}

		/// <summary>
		/// The lowest way out of the pixels: over each pixel and neighbour outside the set, the higher
		/// of the two elevations, into the neighbour's catchment. A neighbour off the raster or DelVal
		/// is a way off the raster (ID -1) at the pixel's own elevation.
		/// </summary>
		public void GetCathmentSpillProperties(Hashtable pixels, out float outletLevel, out int spillToCatchmentID, out Pixel outletPixel)
		{
			outletLevel = float.MaxValue;
			spillToCatchmentID = -1;
			outletPixel = null;
			float delVal = _elevationRaster.DelVal;
			foreach (int key in pixels.Keys)
			{
				float z = _elevationRaster.GetValue(key);
				foreach (DirectionRaster.directionEnum direction in DirectionRaster.EightCompassDirections)
				{
					int neighbor = NeighborKey(key, direction);
					if (neighbor != -1 && pixels.ContainsKey(neighbor))
						continue;

					bool offRaster = neighbor == -1 || _elevationRaster.GetValue(neighbor) == delVal;
					float level = offRaster ? z : Math.Max(z, _elevationRaster.GetValue(neighbor));
					if (level < outletLevel)
					{
						outletLevel = level;
						spillToCatchmentID = offRaster ? -1 : _ids[neighbor];
						outletPixel = KeyToPixel(key);
					}
				}
			}
		}

		/// <summary>
		/// The volume between the level and the pixels below it.
		/// </summary>
		public double GetVolumeBelowLevel(Hashtable pixels, float level)
		{
			double depthSum = 0;
			foreach (int key in pixels.Keys)
				depthSum += Math.Max(0, (double)level - _elevationRaster.GetValue(key));
			return depthSum * dx * dy;
		}

		/// <summary>
		/// The outer boundary of locMin's catchment, traced as 8-connected: one anticlockwise ring.
		/// </summary>
		public List<PixelEdgeRing> TraceCatchmentOuterPixelEdgeRings(Pixel locMin)
		{
			int id = GetCatchmentNumber(locMin);
			int first = GetCatchmentPixels(locMin).Keys.Cast<int>().Min();
			PixelEdgeRing ring = PixelEdgeRing.Trace(KeyToPixel(first), pixel => IsInside(pixel) && GetCatchmentNumber(pixel) == id, true,
				edge => id, edge => GetNeighborPixelCatchmentNumber(edge.Pixel, DirectionRaster.TurnRight(edge.EdgeDirection)));
			return new List<PixelEdgeRing> { ring };
		}
	}
}
