using LANNOLOR.CBS.Data;
using System;

namespace LANNOLOR.CBS.Engine
{
	public static class DrainageNodeEngineExtent
	{
		/// <summary>
		/// Raise a wall around the outer boundary of the DEM
		/// </summary>
		public static void AriseWallAroundOuterBoundary(this ElevationRaster elevation, float wallHeight)
		{
			// Set border values to wallHeight
			var pixel = new Pixel(0, elevation.ny / 2);
			while (elevation.GetValue(pixel) == elevation.DelVal)
			{
				pixel = DirectionRaster.GoInDirection(pixel, DirectionRaster.directionEnum.East);
				// If the middle row holds no valid data before its last column, the raster is left
				// unchanged.
				if (pixel.ix == elevation.nx - 1)
					return; // Dem has no border, return with dem unchanged
			}

			PixelEdge firstEdge = new PixelEdge(pixel, DirectionRaster.directionEnum.North);
			PixelEdge edge = new PixelEdge(pixel, DirectionRaster.directionEnum.North);
			// The two PixelEdge firstEdge and edge are identical.
			//	edge will be modified while firstEdge is unchanged and used 
			//	as reference to exit the loop below

			// Walk along edge according to the direction of edge until back where start
			do
			{
				// Set edge.Pixel to wallHeight
				elevation.SetValue(edge.Pixel.ix, edge.Pixel.iy, wallHeight);

				edge = WalkAlongOuterBoundary(elevation, edge);
			} while (!PixelEdge.IsEdgesConnected(edge, firstEdge));
		}

		/// <summary>
		/// Walk along edge according to the direction of edge 
		/// </summary>
		private static PixelEdge WalkAlongOuterBoundary(ElevationRaster elevation, PixelEdge edge)
		{
			switch (edge.EdgeDirection)
			{
				case DirectionRaster.directionEnum.North:
					if (elevation.GetNeighborPixelValue(edge.Pixel, DirectionRaster.directionEnum.NorthWest) != elevation.DelVal)
						return new PixelEdge(DirectionRaster.GoInDirection(edge.Pixel, DirectionRaster.directionEnum.NorthWest), DirectionRaster.directionEnum.West);

					if (elevation.GetNeighborPixelValue(edge.Pixel, DirectionRaster.directionEnum.North) != elevation.DelVal)
						return new PixelEdge(DirectionRaster.GoInDirection(edge.Pixel, DirectionRaster.directionEnum.North), DirectionRaster.directionEnum.North);

					return new PixelEdge(edge.Pixel, DirectionRaster.directionEnum.East);

				case DirectionRaster.directionEnum.East:
					if (elevation.GetNeighborPixelValue(edge.Pixel, DirectionRaster.directionEnum.NorthEast) != elevation.DelVal)
						return new PixelEdge(DirectionRaster.GoInDirection(edge.Pixel, DirectionRaster.directionEnum.NorthEast), DirectionRaster.directionEnum.North);

					if (elevation.GetNeighborPixelValue(edge.Pixel, DirectionRaster.directionEnum.East) != elevation.DelVal)
						return new PixelEdge(DirectionRaster.GoInDirection(edge.Pixel, DirectionRaster.directionEnum.East), DirectionRaster.directionEnum.East);

					return new PixelEdge(edge.Pixel, DirectionRaster.directionEnum.South);

				case DirectionRaster.directionEnum.South:
					if (elevation.GetNeighborPixelValue(edge.Pixel, DirectionRaster.directionEnum.SouthEast) != elevation.DelVal)
						return new PixelEdge(DirectionRaster.GoInDirection(edge.Pixel, DirectionRaster.directionEnum.SouthEast), DirectionRaster.directionEnum.East);

					if (elevation.GetNeighborPixelValue(edge.Pixel, DirectionRaster.directionEnum.South) != elevation.DelVal)
						return new PixelEdge(DirectionRaster.GoInDirection(edge.Pixel, DirectionRaster.directionEnum.South), DirectionRaster.directionEnum.South);

					return new PixelEdge(edge.Pixel, DirectionRaster.directionEnum.West);

				case DirectionRaster.directionEnum.West:
					if (elevation.GetNeighborPixelValue(edge.Pixel, DirectionRaster.directionEnum.SouthWest) != elevation.DelVal)
						return new PixelEdge(DirectionRaster.GoInDirection(edge.Pixel, DirectionRaster.directionEnum.SouthWest), DirectionRaster.directionEnum.South);

					if (elevation.GetNeighborPixelValue(edge.Pixel, DirectionRaster.directionEnum.West) != elevation.DelVal)
						return new PixelEdge(DirectionRaster.GoInDirection(edge.Pixel, DirectionRaster.directionEnum.West), DirectionRaster.directionEnum.West);

					return new PixelEdge(edge.Pixel, DirectionRaster.directionEnum.North);

				default:
					throw new Exception("Failure in WalkAlongOuterBoundary");
			}
		}

	}
}
