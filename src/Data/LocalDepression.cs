namespace LANNOLOR.CBS.Data
{
	/// <summary>
	/// A depression inside a catchment that is full to its Level and holds Volume.
	/// </summary>
	public class LocalDepression
	{
		public LocalDepression(int id, double level, double volume)
		{
			ID = id;
			Level = level;
			Volume = volume;
		}

		public int ID { get; }
		public double Level { get; }
		public double Volume { get; }
	}
}
