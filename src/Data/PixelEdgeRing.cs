using System;
using System.Collections.Generic;
using System.Linq;

namespace LANNOLOR.CBS.Data
{
	/// <summary>
	/// A closed walk round a region of pixels, with the region on the left.
	/// </summary>
	public class PixelEdgeRing
	{
		public List<PixelEdgeReach> Reaches { get; } = new List<PixelEdgeReach>();

		public void ChangeReachesOuterId(int fromId, int toId)
		{
			foreach (PixelEdgeReach reach in Reaches)
			{
				if (reach.OuterId == fromId)
					reach.OuterId = toId;
			}
		}

		/// <summary>
		/// True when each edge ends where the next begins, and the last where the first begins.
		/// </summary>
		public bool IsRingClosed()
		{
			List<PixelEdge> edges = Edges;
			for (int i = 0; i < edges.Count; i++)
			{
				Pixel end = edges[i].EndCorner;
				Pixel next = edges[(i + 1) % edges.Count].StartCorner;
				if (end.ix != next.ix || end.iy != next.iy)
					return false;
			}
			return edges.Count > 0;
		}

		/// <summary>
		/// True when the ring's signed area in map orientation (North up) is positive.
		/// </summary>
		public bool IsRingAntiClockWise()
		{
			List<PixelEdge> edges = Edges;
			long doubleArea = 0;
			for (int i = 0; i < edges.Count; i++)
			{
				Pixel a = edges[i].StartCorner;
				Pixel b = edges[(i + 1) % edges.Count].StartCorner;
				// iy runs southwards, so this is the usual cross product with y mirrored.
				doubleArea += (long)b.ix * a.iy - (long)a.ix * b.iy;
			}
			return doubleArea > 0;
		}

		internal List<PixelEdge> Edges
		{
			get { return Reaches.SelectMany(reach => reach.Edges).ToList(); }
		}

		/// <summary>
		/// Walks round the region that holds start, the first pixel of the region in key order, from
		/// its northern side until it is back there, splitting the edges into reaches by their ids.
		/// Pixels that touch at a corner only are joined when eightConnected.
		/// </summary>
		internal static PixelEdgeRing Trace(Pixel start, Func<Pixel, bool> isInside, bool eightConnected, Func<PixelEdge, int> innerId, Func<PixelEdge, int> outerId)
		{
			var ring = new PixelEdgeRing();
			var first = new PixelEdge(start, DirectionRaster.directionEnum.West);
			PixelEdge edge = first;
			PixelEdgeReach reach = null;
			do
			{
				int inner = innerId(edge);
				int outer = outerId(edge);
				if (reach == null || reach.InnerId != inner || reach.OuterId != outer)
				{
					reach = new PixelEdgeReach(inner, outer);
					ring.Reaches.Add(reach);
				}
				reach.Edges.Add(edge);

				DirectionRaster.directionEnum right = DirectionRaster.TurnRight(edge.EdgeDirection);
				Pixel ahead = DirectionRaster.GoInDirection(edge.Pixel, edge.EdgeDirection);
				Pixel aheadRight = DirectionRaster.GoInDirection(ahead, right);
				bool aheadInside = isInside(ahead);
				if ((eightConnected || aheadInside) && isInside(aheadRight))
					edge = new PixelEdge(aheadRight, right);
				else if (aheadInside)
					edge = new PixelEdge(ahead, edge.EdgeDirection);
				else
					edge = new PixelEdge(edge.Pixel, DirectionRaster.TurnRight(DirectionRaster.TurnRight(right)));
			} while (!PixelEdge.IsEdgesConnected(edge, first));
			return ring;
		}
	}
}
