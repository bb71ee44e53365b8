namespace LANNOLOR.CBS.Data
{
	/// <summary>
	/// The side of Pixel that is walked in EdgeDirection with Pixel on the left; the pixel at
	/// TurnRight(EdgeDirection) is on the other side.
	/// </summary>
	public class PixelEdge
	{
		public PixelEdge(Pixel pixel, DirectionRaster.directionEnum edgeDirection)
		{
			Pixel = pixel;
			EdgeDirection = edgeDirection;
		}

		public Pixel Pixel { get; }
		public DirectionRaster.directionEnum EdgeDirection { get; }

		/// <summary>
		/// True when both are the same side of the same pixel, walked the same way.
		/// </summary>
		public static bool IsEdgesConnected(PixelEdge a, PixelEdge b)
		{
			return a.Pixel.ix == b.Pixel.ix && a.Pixel.iy == b.Pixel.iy && a.EdgeDirection == b.EdgeDirection;
		}

		/// <summary>
		/// Where the edge begins, counted in pixel sides from the raster's north-west corner.
		/// </summary>
		internal Pixel StartCorner
		{
			get
			{
				bool north = EdgeDirection == DirectionRaster.directionEnum.North;
				return new Pixel(Pixel.ix + (north || EdgeDirection == DirectionRaster.directionEnum.West ? 1 : 0),
					Pixel.iy + (north || EdgeDirection == DirectionRaster.directionEnum.East ? 1 : 0));
			}
		}

		internal Pixel EndCorner
		{
			get { return DirectionRaster.GoInDirection(StartCorner, EdgeDirection); }
		}
	}
}
