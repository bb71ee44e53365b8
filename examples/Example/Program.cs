/*
 * Runs the fill-and-spill engine over a small synthetic DEM and prints each spill and the flooding
 * it leaves. It then delineates the catchments of two map points on a fresh copy of the DEM and
 * prints their outlets and outer-ring areas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.CBS.Data;
using LANNOLOR.CBS.Engine;

namespace LANNOLOR.CBS.Example
{
	/// <summary>
	/// Prints the flooded pixels and the deepest water of each write.
	/// </summary>
	public class ConsoleResultFile : InundationResultFileBase
	{
		public ConsoleResultFile()
			: base("console")
		{
		}

		public override void WriteTimeStep()
		{
			// Dry pixels hold 0, so counting positive depths gives the flooded cells.
			float[] depths = _engine.CbsModel.WaterDepthRaster.fArrar;
			Console.WriteLine("  flooded pixels {0}, deepest {1:0.00} m", depths.Count(depth => depth > 0), depths.Max());
		}
	}

	public static class Program
	{
		/// <summary>
		/// A 10 x 8 DEM of 1 m cells: a valley that falls to the west, with a few pits.
		/// </summary>
		private static ElevationRaster MakeDem()
		{
			int nx = 10, ny = 8;
			var values = new float[nx * ny];
			for (int iy = 0; iy < ny; iy++)
				for (int ix = 0; ix < nx; ix++)
					values[iy * nx + ix] = 2 + 0.3f * ix + 0.6f * Math.Abs(iy - 4);
			// Three pits, one of them deep.
			values[2 * nx + 3] -= 1.5f;
			values[5 * nx + 6] -= 2.5f;
			values[2 * nx + 7] -= 1f;
			return new ElevationRaster(nx, ny, 1, 1, 0, 0, -9999, values);
		}

		public static void Main()
		{
			var engine = new CbsEngine(MakeDem());
			engine.InundationResultFile = new ConsoleResultFile();
			engine.PreProces();
			while (engine.CanGotoNext())
			{
				Catchment next = engine.GetNextRainCheckPointCatchment();
				// Read before the step, so the printed target is the one held when this catchment
				// spilled.
				int spillTo = next.SpillToCatchmentID;
				engine.GoToNextRainCheckPoint();
				Console.WriteLine("AccRain {0:0.000} m: catchment {1} spills {2}", engine.CbsModel.AccRain, next.ID, spillTo == -1 ? "off the raster" : "into " + spillTo);
				engine.WriteInundationResults();
			}
			engine.Close();

			// MapToPixel puts (1.5, 3.5) in pixel (1, 4) on the valley floor, and (6.5, 2.5) in
			// (6, 5), the deepest pit at 1.9.
			var nodes = new List<DrainageNode> { new DrainageNode { X = 1.5, Y = 3.5 }, new DrainageNode { X = 6.5, Y = 2.5 } };
			new DrainageNodeEngine(MakeDem()).SetDrainageNodeCatchmentshapes(nodes);
			foreach (DrainageNode node in nodes)
			{
				List<CbsPoint> ring = node.CatchmentShape.Polygons[0].OuterRing;
				// Shoelace formula; the rings keep the polygon on their left, so the area comes
				// out positive.
				double area = ring.Select((a, i) => a.X * ring[(i + 1) % ring.Count].Y - ring[(i + 1) % ring.Count].X * a.Y).Sum() / 2;
				Console.WriteLine("Node ({0}, {1}): catchment {2}, outlet ({3}, {4}), outer ring area {5} m2", node.X, node.Y, node.CatchmentID, node.OutletPoint.X, node.OutletPoint.Y, area);
			}
		}
	}
}
