/*
 * Checks two things on small DEMs built in code: raising a wall on the pixels at the edge of the
 * valid area, and the drainage node engine's catchment assignment. NodeDem supplies the terrain
 * for the engine tests. SignedArea tells the outer rings of the returned polygons from their holes
 * by sign. The engine tests also record progress messages, and one of them cancels through that
 * same event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.CBS.Data;
using LANNOLOR.CBS.Engine;
using Xunit;

namespace LANNOLOR.CBS.Tests
{
	public class DrainageNodeEngineTests
	{
		[Fact]
		public void WallIsRaisedRoundTheOuterBoundary()
		{
			ElevationRaster rectangle = TestDems.Grid(5, 4, 1, (ix, iy) => 1);
			rectangle.AriseWallAroundOuterBoundary(7);
			// Rows 0 and 3 are all 7, and rows 1 and 2 keep 1 only in columns 1 to 3.
			Assert.Equal(new float[] { 7, 7, 7, 7, 7, 7, 1, 1, 1, 7, 7, 1, 1, 1, 7, 7, 7, 7, 7, 7 }, rectangle.fArrar);

			// A plus-shaped blob inside DelVal: its pixels with a side on DelVal are walled.
			Func<int, int, bool> inBlob = (ix, iy) => (ix >= 1 && ix <= 5 && iy >= 2 && iy <= 4) || (ix >= 2 && ix <= 4 && iy >= 1 && iy <= 5);
			ElevationRaster blob = TestDems.Grid(7, 7, 1, (ix, iy) => inBlob(ix, iy) ? 1 : TestDems.DelVal);
			blob.AriseWallAroundOuterBoundary(7);
			// A pixel stays 1 only when all four side neighbours are in the blob; a neighbour off
			// the grid counts as outside.
			ElevationRaster expected = TestDems.Grid(7, 7, 1, (ix, iy) => !inBlob(ix, iy) ? TestDems.DelVal :
				inBlob(ix - 1, iy) && inBlob(ix + 1, iy) && inBlob(ix, iy - 1) && inBlob(ix, iy + 1) ? 1 : 7);
			Assert.Equal(expected.fArrar, blob.fArrar);

			ElevationRaster split = TestDems.Grid(4, 4, 1, (ix, iy) => iy == 2 ? TestDems.DelVal : 1);
			split.AriseWallAroundOuterBoundary(7);
			// A DelVal row splits the valid pixels into two parts, and the raster is expected to
			// come back unchanged.
			Assert.Equal(TestDems.Grid(4, 4, 1, (ix, iy) => iy == 2 ? TestDems.DelVal : 1).fArrar, split.fArrar);
		}

		// A valley down to node A at pixel (1, 4), node B at the centre (6, 4) of a closed 3 x 3 pit
		// behind a ring of 20, pits at (10, 1) and (2, 7), and DelVal at (0, 0).
		private static ElevationRaster NodeDem()
		{
			return TestDems.Grid(12, 9, 1, (ix, iy) =>
			{
				// This is the Chebyshev distance from (6, 4), so the centre is 18, the first ring
				// 19 and the second ring 20.
				int ring = Math.Max(Math.Abs(ix - 6), Math.Abs(iy - 4));
				if (ix == 0 && iy == 0)
					return TestDems.DelVal;
				if (ring <= 2)
					return ring == 2 ? 20 : 18 + ring;
				// Elsewhere the height rises eastwards and away from row 4, so water runs west
				// along row 4 towards A. For example, (3, 6) gives 3 + 0.5 * 2 = 4.
				return (ix, iy) == (10, 1) ? 8 : (ix, iy) == (2, 7) ? 0.5f : ix + 0.5f * Math.Abs(iy - 4);
			});
		}

		private static double SignedArea(List<CbsPoint> ring)
		{
			// Shoelace formula: counter-clockwise rings come out positive and clockwise rings
			// negative. The unit square (0,0),(1,0),(1,1),(0,1) gives 1.
			return ring.Select((a, i) => a.X * ring[(i + 1) % ring.Count].Y - ring[(i + 1) % ring.Count].X * a.Y).Sum() / 2;
		}

		[Fact]
		public void NodeCatchmentsGetTheirIdOutletAndShape()
		{
			var a = new DrainageNode { X = 1.5, Y = 4.5 };
			var b = new DrainageNode { X = 6.5, Y = 4.5 };
			var nodes = new List<DrainageNode> { a, b, new DrainageNode { X = 1.2, Y = 4.8 }, new DrainageNode { X = -5, Y = 3 }, new DrainageNode { X = 0.5, Y = 8.5 } };
			var engine = new DrainageNodeEngine(NodeDem());
			var messages = new List<string>();
			engine.ProgressEvent += info => messages.Add(info.ProgressBar_Message);

			Assert.Equal(2, engine.SetDrainageNodeCatchmentshapes(nodes));
			// IDs are pixel keys iy * 12 + ix, so A at (1, 4) gets 49 and B at (6, 4) gets 54. The
			// other three nodes get -1: one shares A's pixel, one is off the grid and one lies on
			// the border.
			Assert.Equal(new[] { 49, 54, -1, -1, -1 }, nodes.Select(node => node.CatchmentID));
			Assert.InRange(b.OutletPoint.X, 5, 8);
			Assert.InRange(b.OutletPoint.Y, 3, 6);
			// A holds all 107 valid pixels but B's 9, which it shows as a hole.
			CbsPolygon polygonB = b.CatchmentShape.Polygons.Single();
			Assert.Equal((9.0, 0), (SignedArea(polygonB.OuterRing), polygonB.Holes.Count));
			CbsPolygon polygonA = a.CatchmentShape.Polygons.Single();
			Assert.Equal((107.0, -9.0), (SignedArea(polygonA.OuterRing), SignedArea(polygonA.Holes.Single())));
			Assert.Equal("Preprocessing", messages.First());
			Assert.StartsWith("Processing local depression (1 of ", messages[1]);
			Assert.Equal(new[] { "Updating catchment polygons", "Complete" }, messages.Skip(messages.Count - 2));

			// A node on the border makes a boundary catchment that is not counted.
			var border = new DrainageNode { X = 0.5, Y = 4.5 };
			Assert.Equal(0, new DrainageNodeEngine(NodeDem()).SetDrainageNodeCatchmentshapes(new List<DrainageNode> { border }));
			Assert.Equal(-1, border.CatchmentID);
		}

		[Fact]
		public void CancelOnTheFirstDepressionOfASmallDem()
		{
			var node = new DrainageNode { X = 1.5, Y = 4.5 };
			var engine = new DrainageNodeEngine(NodeDem());
			// Setting cancelOperation in the handler stops the run, so no catchment is counted.
			engine.ProgressEvent += info => info.cancelOperation = info.ProgressBar_Message.StartsWith("Processing local depression");
			Assert.Equal(0, engine.SetDrainageNodeCatchmentshapes(new List<DrainageNode> { node }));
			Assert.Equal(-1, node.CatchmentID);
		}
	}
}
