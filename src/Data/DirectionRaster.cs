using System;
using System.Collections.Generic;

namespace LANNOLOR.CBS.Data
{
	/// <summary>
	/// The flow direction of each pixel (D8); a pixel without one is a local minimum.
	/// </summary>
	public class DirectionRaster : Raster
	{
		/// <summary>
		/// Map directions: North is towards larger map y (smaller iy), East towards larger map x.
		/// </summary>
		public enum directionEnum { North, NorthEast, East, SouthEast, South, SouthWest, West, NorthWest }

		internal static readonly int[] StepX = { 0, 1, 1, 1, 0, -1, -1, -1 };
		internal static readonly int[] StepY = { -1, -1, 0, 1, 1, 1, 0, -1 };
		private readonly int[] _directions;
		private float[] _elevations;
		private float _delVal;

		public DirectionRaster(Raster grid)
			: base(grid)
		{
			_directions = new int[nx * ny];
		}

		public static directionEnum[] EightCompassDirections { get; } = (directionEnum[])Enum.GetValues(typeof(directionEnum));

		public static Pixel GoInDirection(Pixel pixel, directionEnum direction)
		{
			return new Pixel(pixel.ix + StepX[(int)direction], pixel.iy + StepY[(int)direction]);
		}

		/// <summary>
		/// 90 degrees clockwise.
		/// </summary>
		public static directionEnum TurnRight(directionEnum direction)
		{
			return (directionEnum)(((int)direction + 2) % 8);
		}

		/// <summary>
		/// Points each valid pixel to its lower valid neighbour of steepest descent; a pixel with no
		/// lower neighbour, and a DelVal pixel, gets no direction.
		/// </summary>
		public void SetStepestDescentDirections(float[] elevations, float delVal)
		{
			_elevations = elevations;
			_delVal = delVal;
			double diagonal = Math.Sqrt(dx * dx + dy * dy);
			for (int key = 0; key < _directions.Length; key++)
			{
				_directions[key] = -1;
				if (!IsValid(key))
					continue;

				double steepest = 0;
				foreach (directionEnum direction in EightCompassDirections)
				{
					int neighbor = NeighborKey(key, direction);
					if (neighbor == -1 || !IsValid(neighbor))
						continue;

					double distance = (int)direction % 2 == 1 ? diagonal : (int)direction % 4 == 0 ? dy : dx;
					double slope = (elevations[key] - elevations[neighbor]) / distance;
					if (slope > steepest)
					{
						steepest = slope;
						_directions[key] = (int)direction;
					}
				}
			}
		}

		/// <summary>
		/// Routes each flat (connected pixels of one elevation without a direction) through itself to
		/// a pixel of its elevation that has a way down; a flat without one keeps a single pixel
		/// without direction, its local minimum, and the rest are routed to it.
		/// </summary>
		public void PostProcessFlatArea()
		{
			var done = new bool[_directions.Length];
			for (int key = 0; key < _directions.Length; key++)
			{
				if (done[key] || _directions[key] != -1 || !IsValid(key))
					continue;

				float z = _elevations[key];
				var flat = new List<int> { key };
				var routed = new HashSet<int>();
				var queue = new Queue<int>();
				done[key] = true;
				for (int i = 0; i < flat.Count; i++)
				{
					foreach (directionEnum direction in EightCompassDirections)
					{
						int neighbor = NeighborKey(flat[i], direction);
						if (neighbor == -1 || _elevations[neighbor] != z || done[neighbor] || routed.Contains(neighbor))
							continue;

						if (_directions[neighbor] == -1)
						{
							done[neighbor] = true;
							flat.Add(neighbor);
						}
						else
						{
							routed.Add(neighbor);
							queue.Enqueue(neighbor);
						}
					}
				}

				if (queue.Count == 0)
				{
					routed.Add(key);
					queue.Enqueue(key);
				}

				var flatSet = new HashSet<int>(flat);
				while (queue.Count > 0)
				{
					int target = queue.Dequeue();
					foreach (directionEnum direction in EightCompassDirections)
					{
						int neighbor = NeighborKey(target, direction);
						if (neighbor == -1 || !flatSet.Contains(neighbor) || !routed.Add(neighbor))
							continue;

						_directions[neighbor] = ((int)direction + 4) % 8;
						queue.Enqueue(neighbor);
					}
				}
			}
		}

		/// <summary>
		/// The valid pixels without a direction: one for each pit.
		/// </summary>
		public List<Pixel> LocalMinPoints
		{
			get
			{
				var points = new List<Pixel>();
				for (int key = 0; key < _directions.Length; key++)
				{
					if (_directions[key] == -1 && IsValid(key))
						points.Add(KeyToPixel(key));
				}
				return points;
			}
		}

		/// <summary>
		/// The pixel's direction as an int, -1 where it has none.
		/// </summary>
		internal int GetDirection(int key)
		{
			return _directions[key];
		}

		private bool IsValid(int key)
		{
			return _elevations[key] != _delVal;
		}
	}
}
