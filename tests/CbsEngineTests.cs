/*
 * Checks CbsEngine end to end on DEMs from TestDems: spill order and rain checkpoints, merges, the
 * two spill searches, flat routing, spills beside DelVal, and a random survey DEM run to the end.
 * Each test builds its own engine and calls PreProces before reading or stepping it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.CBS.Data;
using LANNOLOR.CBS.Engine;
using Xunit;

namespace LANNOLOR.CBS.Tests
{
	public class CbsEngineTests
	{
		// Pits P (6, rim 8), A (2), B (1) and C (3), which leaves the raster over its border pixel at 4.
		// Catchment IDs are the keys of the pits: P 10, A 12, B 14, C 16.
		private static CbsEngine PreProcessed(float ridgeBC)
		{
			var engine = new CbsEngine(TestDems.Strip(1, 9, 6, 8, 2, 5, 1, ridgeBC, 3, 4));
			engine.PreProces();
			return engine;
		}

		[Fact]
		public void HandCheckedDemFillsAndSpillsInRainCheckPointOrder()
		{
			CbsEngine engine = PreProcessed(7);
			Assert.True(engine.DebugValidationCbsModel());
			// Listed by rain checkpoint, not by volume; each volume is rim minus pit, e.g. C is
			// min(7, 4) − 3 = 1 and B is 5 − 1 = 4.
			Assert.Equal(new[] { (16, 1.0), (10, 2.0), (14, 4.0), (12, 3.0) }, engine.CbsModel.Catchments.Select(c => (c.ID, c.MaxVolume)));

			var steps = new List<(int, int, double)>();
			while (engine.CanGotoNext())
			{
				Catchment next = engine.GetNextRainCheckPointCatchment();
				int spillTo = next.SpillToCatchmentID;
				engine.GoToNextRainCheckPoint();
				steps.Add((next.ID, spillTo, Math.Round(engine.CbsModel.AccRain, 9)));
				Assert.True(engine.DebugValidationCbsModel());
			}
			// P is perched above A and stays full; A and B spill into each other and search a new way out.
			Assert.Equal(new[] { (16, -1, Math.Round(1 / 6.0, 9)), (10, 12, Math.Round(1 / 3.0, 9)), (12, 14, Math.Round(5 / 12.0, 9)), (14, -1, Math.Round(5 / 7.0, 9)) }, steps);
			Catchment b = engine.CbsModel.BoundaryCatchments.Last();
			// After A and B merge, the lake rises to the B–C ridge of 7 and fills at (13 + 2) / 21
			// = 5/7, where the 2 is P's depression.
			Assert.Equal((7.0, 13.0, 21.0), (b.OutletLevel, b.MaxVolume, b.Area));
			Assert.Equal((10, 8.0, 2.0), (b.FilledLocalDepressions.Single().ID, b.FilledLocalDepressions.Single().Level, b.FilledLocalDepressions.Single().Volume));
			Assert.Null(engine.GoToNextRainCheckPoint());

			CbsEngine again = PreProcessed(7);
			// 0.4 lies between 1/3 and 5/12; the engine stops at 5/12 and returns catchment 14.
			Assert.Equal(14, again.GoToRainCheckPoint(0.4).ID);
			Assert.Equal(5 / 12.0, again.CbsModel.AccRain, 9);
		}

		[Fact]
		public void MergeDropsTheFilledDepressionsItsNewLevelCovers()
		{
			CbsEngine engine = PreProcessed(8.5f);
			engine.GoToRainCheckPoint(0.4);
			Catchment merged = engine.GetNextRainCheckPointCatchment();
			// With the ridge at 8.5 the lake covers P's level 8, so P's depression is dropped and
			// its pixels count in MaxVolume: 2.5 + 0.5 + 6.5 + 3.5 + 7.5 = 20.5.
			Assert.Empty(merged.FilledLocalDepressions);
			Assert.Equal((8.5, 20.5, -1), (merged.OutletLevel, merged.MaxVolume, merged.SpillToCatchmentID));
		}

		[Fact]
		public void OuterRingSpillSearchAgreesWhereTheWayOutIsOnTheRing()
		{
			CbsEngine engine = PreProcessed(7);
			foreach (Catchment catchment in engine.CbsModel.Catchments)
			{
				// The outer-ring search must give the same level, target and outlet pixel as the
				// pixel scan stored on each catchment.
				engine.GetCathmentSpillPropertiesByOuterRings_InProgress_NotComplete(catchment, out float level, out int spillTo, out Pixel pixel);
				Assert.Equal((catchment.OutletLevel, catchment.SpillToCatchmentID, catchment.OutletPixel.ix, catchment.OutletPixel.iy), (level, spillTo, pixel.ix, pixel.iy));
			}
		}

		[Fact]
		public void FlatsAreRoutedToOneLocalMinimumOrToTheirWayDown()
		{
			// A flat-bottomed pit of 1 behind a ridge of 9, and a flat shelf of 5 that drains over the border pixel at 4.
			var engine = new CbsEngine(TestDems.Grid(9, 4, 1, (ix, iy) => iy == 0 || iy == 3 || ix == 0 || ix == 4 ? 9 : ix < 4 ? 1 : ix == 8 ? (iy == 2 ? 4 : 9) : 5));
			engine.PreProces();
			Assert.Equal(2, engine.CbsModel.Catchments.Count);
			Assert.True(engine.DebugValidationCbsModel());
		}

		[Fact]
		public void SpillBesideDelValLeavesTheRaster()
		{
			var engine = new CbsEngine(TestDems.Strip(1, 9, 2, 5, 1, 4, TestDems.DelVal, 9));
			engine.PreProces();
			Catchment b = engine.CbsModel.Catchments.Single(c => c.ID == 10);
			// The pixel at 4 drains into the pit at 1, and its DelVal neighbour is a way off the
			// raster at its own elevation.
			Assert.Equal((4.0, -1), (b.OutletLevel, b.SpillToCatchmentID));
		}

		[Fact]
		public void SurveyCellsOfFortyCentimetresRunToTheEnd()
		{
			var random = new Random(2);
			// The fixed seed makes the DEM repeatable, and rounding to 0.1 makes many flats.
			ElevationRaster dem = TestDems.Grid(40, 40, 0.4, (ix, iy) =>
				ix >= 5 && ix < 9 && iy >= 5 && iy < 9 ? 4 :
				ix >= 30 && ix < 36 && iy >= 20 && iy < 24 ? 11 :
				ix >= 15 && ix < 18 && iy >= 15 && iy < 18 ? TestDems.DelVal :
				(float)Math.Round(10 + 3 * Math.Sin(ix * 0.4) * Math.Cos(iy * 0.3) + 0.05 * ix + random.Next(3) * 0.25, 1));
			var engine = new CbsEngine(dem);
			engine.PreProces();
			Assert.True(engine.DebugValidationCbsModel());
			double accRain = 0;
			while (engine.CanGotoNext())
			{
				engine.GoToNextRainCheckPoint();
				Assert.True(engine.DebugValidationCbsModel());
				Assert.True(engine.CbsModel.AccRain >= accRain);
				accRain = engine.CbsModel.AccRain;
			}
			var boundaryIds = engine.CbsModel.BoundaryCatchments.Select(c => c.ID).ToHashSet();
			// At the end, every valid pixel must belong to a catchment that has left the raster.
			Assert.All(Enumerable.Range(0, 1600).Where(key => dem.GetValue(key) != TestDems.DelVal),
				key => Assert.Contains(engine.CbsModel.CatchmentRaster.GetCatchmentNumber(key), boundaryIds));
		}
	}
}
