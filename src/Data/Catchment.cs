using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LANNOLOR.CBS.Data
{
	/// <summary>
	/// The area draining to one local minimum, and what it holds; ordered by RainCheckPoint.
	/// </summary>
	public class Catchment : IComparable<Catchment>
	{
		private readonly CbsModel _model;

		public Catchment(Pixel locMin, CbsModel model)
		{
			_model = model;
			LocMin = locMin;
			ID = model.ElevationRaster.PixelToKey(locMin);
			ZMin = model.ElevationRaster.GetValue(locMin);
		}

		/// <summary>
		/// The key of LocMin.
		/// </summary>
		public int ID { get; }
		public Pixel LocMin { get; }
		public double ZMin { get; set; }
		public List<PixelEdgeRing> OuterPixelEdgeRings { get; set; }
		public Hashtable CatchmentPixelsHash { get; set; }
		public double MaxVolume { get; set; }
		public Pixel OutletPixel { get; set; }
		public double OutletLevel { get; set; }
		public int SpillToCatchmentID { get; set; }
		public List<LocalDepression> FilledLocalDepressions { get; } = new List<LocalDepression>();
		public double Area { get; private set; }

		/// <summary>
		/// Sets Area; nothing is cached from the pixels.
		/// </summary>
		public void SetAreaAndClearPixelCache(double area)
		{
			Area = area;
		}

		/// <summary>
		/// The accumulated rain at which the catchment is full and spills.
		/// </summary>
		public double RainCheckPoint
		{
			get { return (MaxVolume + FilledLocalDepressions.Sum(depression => depression.Volume)) / Area; }
		}

		/// <summary>
		/// Map point of the centre of OutletPixel.
		/// </summary>
		public CbsPoint OutletPoint
		{
			get { return _model.ElevationRaster.CornerToMap(OutletPixel.ix + 0.5, OutletPixel.iy + 0.5); }
		}

		public int CompareTo(Catchment other)
		{
			return RainCheckPoint.CompareTo(other.RainCheckPoint);
		}

		/// <summary>
		/// The pixels of the lake at OutletLevel: reached from LocMin through pixels of the catchment
		/// that are not above it.
		/// </summary>
		public Hashtable GetHashtablePixelsBelowSpillLevel()
		{
			ElevationRaster dem = _model.ElevationRaster;
			return dem.Flood(dem.PixelToKey(LocMin), key => CatchmentPixelsHash.ContainsKey(key) && dem.GetValue(key) <= OutletLevel);
		}

		/// <summary>
		/// Drops the depressions that the lake at the level covers.
		/// </summary>
		public void RemoveFilledLocalDepressionBelowLevel(float level)
		{
			FilledLocalDepressions.RemoveAll(depression => depression.Level <= level);
		}

		/// <summary>
		/// Adds from's pixels to to's and returns them.
		/// </summary>
		public static Hashtable MergeCatchmentPixelsHashTables(Catchment to, Catchment from)
		{
			foreach (int key in from.CatchmentPixelsHash.Keys)
				to.CatchmentPixelsHash[key] = null;
			return to.CatchmentPixelsHash;
		}

		/// <summary>
		/// The outer rings of to after from's pixels are relabelled to to.ID.
		/// </summary>
		public static List<PixelEdgeRing> CombineCatchmentOuterRings(CbsModel model, Catchment from, Catchment to)
		{
			List<PixelEdgeRing> rings = model.CatchmentRaster.TraceCatchmentOuterPixelEdgeRings(to.LocMin);
			var boundaryIds = new HashSet<int>(model.BoundaryCatchments.Select(catchment => catchment.ID));
			foreach (PixelEdgeReach reach in rings.SelectMany(ring => ring.Reaches))
			{
				if (boundaryIds.Contains(reach.OuterId))
					reach.OuterId = -1;
			}
			return rings;
		}

		/// <summary>
		/// Rings round the holes of the catchment (pixels of other catchments or DelVal that it
		/// encloses), each anticlockwise with the hole on the left.
		/// </summary>
		public List<PixelEdgeRing> GetCatchmentInnnerEdgeRings()
		{
			CatchmentRaster raster = _model.CatchmentRaster;
			List<Pixel> pixels = CatchmentPixelsHash.Keys.Cast<int>().Select(raster.KeyToPixel).ToList();
			// A box one pixel wider than the catchment; its cells are 1 for the catchment, 2 for what
			// its border reaches through pixel sides, and from 3 on the hole numbers.
			int x0 = pixels.Min(pixel => pixel.ix) - 1;
			int y0 = pixels.Min(pixel => pixel.iy) - 1;
			int width = pixels.Max(pixel => pixel.ix) - x0 + 2;
			int height = pixels.Max(pixel => pixel.iy) - y0 + 2;
			var cells = new int[width * height];
			foreach (Pixel pixel in pixels)
				cells[(pixel.iy - y0) * width + pixel.ix - x0] = 1;

			var open = new Queue<int>();
			for (int cell = 0; cell < cells.Length; cell++)
			{
				if (cell % width == 0 || cell % width == width - 1 || cell < width || cell >= cells.Length - width)
				{
					cells[cell] = 2;
					open.Enqueue(cell);
				}
			}
			FillCells(cells, width, open, 2);

			var rings = new List<PixelEdgeRing>();
			for (int cell = 0; cell < cells.Length; cell++)
			{
				if (cells[cell] != 0)
					continue;

				int hole = 3 + rings.Count;
				cells[cell] = hole;
				var queue = new Queue<int>();
				queue.Enqueue(cell);
				FillCells(cells, width, queue, hole);
				rings.Add(PixelEdgeRing.Trace(new Pixel(cell % width + x0, cell / width + y0),
					pixel => cells[(pixel.iy - y0) * width + pixel.ix - x0] == hole, false,
					edge => raster.GetCatchmentNumber(edge.Pixel), edge => ID));
			}
			return rings;
		}

		/// <summary>
		/// Sets the water depth on the lake pixels for the rain that the catchment holds now.
		/// </summary>
		public void UpdateWaterDepthRasterInCatchment()
		{
			double volume = _model.AccRain * Area - FilledLocalDepressions.Sum(depression => depression.Volume);
			volume = Math.Max(0, Math.Min(MaxVolume, volume));
			ElevationRaster dem = _model.ElevationRaster;
			Hashtable lake = GetHashtablePixelsBelowSpillLevel();
			List<double> elevations = lake.Keys.Cast<int>().Select(key => (double)dem.GetValue(key)).OrderBy(z => z).ToList();

			// With the n lowest pixels under water, the level h holds (n * h - their elevations) * dx * dy.
			double level = ZMin;
			double elevationSum = 0;
			for (int n = 1; n <= elevations.Count; n++)
			{
				elevationSum += elevations[n - 1];
				level = (volume / (dem.dx * dem.dy) + elevationSum) / n;
				if (n == elevations.Count || level <= elevations[n])
					break;
			}
			level = Math.Min(level, OutletLevel);

			foreach (int key in lake.Keys)
				_model.WaterDepthRaster.SetValue(key, (float)Math.Max(0, level - dem.GetValue(key)));
		}

		/// <summary>
		/// The catchment's shape in map coordinates: its outer ring with the holes.
		/// </summary>
		public CbsMultiPolygon GetCatcmentCbsMultiPolygon()
		{
			var multiPolygon = new CbsMultiPolygon();
			foreach (PixelEdgeRing ring in OuterPixelEdgeRings)
				multiPolygon.Polygons.Add(new CbsPolygon(RingToMap(ring)));

			// The outer boundary is traced as one ring, so the holes all belong to it; they are
			// reversed to keep the catchment on their left.
			foreach (PixelEdgeRing ring in GetCatchmentInnnerEdgeRings())
			{
				List<CbsPoint> hole = RingToMap(ring);
				hole.Reverse();
				multiPolygon.Polygons[0].Holes.Add(hole);
			}
			return multiPolygon;
		}

		private List<CbsPoint> RingToMap(PixelEdgeRing ring)
		{
			return ring.Edges.Select(edge => _model.ElevationRaster.CornerToMap(edge.StartCorner.ix, edge.StartCorner.iy)).ToList();
		}

		/// <summary>
		/// Gives the mark to the empty cells that the queued cells reach through pixel sides.
		/// </summary>
		private static void FillCells(int[] cells, int width, Queue<int> queue, int mark)
		{
			while (queue.Count > 0)
			{
				int cell = queue.Dequeue();
				foreach (int neighbor in new[] { cell - width, cell + width, cell % width > 0 ? cell - 1 : -1, cell % width < width - 1 ? cell + 1 : -1 })
				{
					if (neighbor >= 0 && neighbor < cells.Length && cells[neighbor] == 0)
					{
						cells[neighbor] = mark;
						queue.Enqueue(neighbor);
					}
				}
			}
		}
	}
}
