namespace SolvoTra.SignalGenerator.Importers
{
	/// <summary>
	/// This is the base type for track importers. It has no shared members.
	/// </summary>
	public abstract class Importer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Importer"/> class.
		/// </summary>
		protected Importer()
		{
		}
	}
}
