namespace LANNOLOR.CBS.Engine
{
	/// <summary>
	/// Its hooks do nothing by default. The engine calls Open at the end of PreProces,
	/// WriteTimeStep on each write, and Close when it closes.
	/// </summary>
	public class InundationResultFileBase
	{
		protected CbsEngine _engine;
		protected string _resultFilename;

		/// <summary>
		/// Result file base class.
		/// </summary>
		/// <param name="resultFilename"></param>
		public InundationResultFileBase(string resultFilename)
		{
			_resultFilename = resultFilename;
		}

		/// <summary>
		/// Sets the engine.
		/// </summary>
		/// <param name="engine">The engine.</param>
		public void SetEngine(CbsEngine engine)
		{
			_engine = engine;
		}

		/// <summary>
		/// Called when the engine "opens".
		/// </summary>
		public virtual void Open()
		{
		}

		/// <summary>
		/// Called when engine is writing next time step.
		/// </summary>
		public virtual void WriteTimeStep()
		{
		}

		/// <summary>
		/// Called when engine "closes".
		/// </summary>
		public virtual void Close()
		{
		}
	}
}
