using System.Collections.Generic;

namespace LANNOLOR.CBS.Data
{
	/// <summary>
	/// The rasters and catchments of a fill-and-spill simulation over one DEM.
	/// </summary>
	public class CbsModel
	{
		public CbsModel(ElevationRaster dem)
		{
			ElevationRaster = dem;
			DirectionRaster = new DirectionRaster(dem);
			CatchmentRaster = new CatchmentRaster(dem, DirectionRaster);
			WaterDepthRaster = new ElevationRaster(dem.nx, dem.ny, dem.dx, dem.dy, dem.XllCorner, dem.YllCorner, dem.DelVal, new float[dem.nx * dem.ny]);
		}

		public ElevationRaster ElevationRaster { get; }
		public DirectionRaster DirectionRaster { get; }
		public CatchmentRaster CatchmentRaster { get; }

		/// <summary>
		/// Water depth by pixel, 0 where dry.
		/// </summary>
		public ElevationRaster WaterDepthRaster { get; }

		public List<Catchment> Catchments { get; } = new List<Catchment>();
		public List<Catchment> BoundaryCatchments { get; } = new List<Catchment>();

		/// <summary>
		/// Accumulated rain depth.
		/// </summary>
		public double AccRain { get; set; }
	}
}
