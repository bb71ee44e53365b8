using System.Collections.Generic;
using System.Linq;
using LANNOLOR.CBS.Engine;
using Xunit;

namespace LANNOLOR.CBS.Tests
{
	public class InundationResultFileTests
	{
		/// <summary>
		/// Records the engine's calls and the water depths of each write.
		/// </summary>
		private class RecordingResultFile : InundationResultFileBase
		{
			public readonly List<string> Calls = new List<string>();
			public readonly List<float[]> Depths = new List<float[]>();

			public RecordingResultFile()
				: base("depths")
			{
			}

			public override void Open()
			{
				Calls.Add("Open");
			}

			public override void WriteTimeStep()
			{
				Calls.Add("WriteTimeStep");
				Depths.Add((float[])_engine.CbsModel.WaterDepthRaster.fArrar.Clone());
			}

			public override void Close()
			{
				Calls.Add("Close");
			}
		}

		[Fact]
		public void DepthsOfABowlAndThePerchedPitThatSpillsIntoIt()
		{
			// Middle row: a pit of 5 behind a rim of 6, a bowl of 1 and 2 that leaves the raster at 3.
			// Its keys are 6 to 11; the bowl's own area is columns 2 to 5.
			var engine = new CbsEngine(TestDems.Strip(2, 9, 5, 6, 1, 2, 3));
			var file = new RecordingResultFile();
			engine.InundationResultFile = file;
			engine.PreProces();
			engine.WriteInundationResults();
			engine.GoToNextRainCheckPoint();
			double accRain = engine.CbsModel.AccRain;
			engine.WriteInundationResults();
			engine.GoToNextRainCheckPoint();
			engine.WriteInundationResults();
			engine.Close();

			Assert.Equal(new[] { "Open", "WriteTimeStep", "WriteTimeStep", "WriteTimeStep", "Close" }, file.Calls);
			Assert.All(file.Depths[0], depth => Assert.Equal(0f, depth));
			// The pit is full at its own level; the bowl holds what fell on its own 12 cells of 4.
			Assert.Equal(new[] { 1f, 0f, 1.5f, 0.5f, 0f }, file.Depths[1].Skip(7).Take(5));
			Assert.Equal(accRain * 12 * 4, file.Depths[1].Where((depth, key) => key % 6 >= 2).Sum() * 4, 5);
			// The bowl spills at its outlet level of 3, and the pit keeps its own.
			Assert.Equal(new[] { 1f, 0f, 2f, 1f, 0f }, file.Depths[2].Skip(7).Take(5));
		}
	}
}
