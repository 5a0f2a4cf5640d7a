/*
 * Runs a derived class's Export on a background thread started by Execute, and gives Export
 * helpers that raise the start, per-step, progress and finish events. The constructor builds its
 * own generator, wave format and session from the arguments for Export to read.
 */
namespace SolvoTra.SignalGenerator.Exporters
{
	/// <summary>
	/// Base class for exporters that write the generated signal on a background thread.
	/// </summary>
	public abstract class Exporter
	{
		public delegate void ExporterActionDlg(Exporter sender);
		public delegate void ExporterPercentDlg(Exporter sender, byte CompletionPercent, string Message);

		internal event ExporterActionDlg OnStep;
		public event ExporterActionDlg OnExporting;
		public event ExporterPercentDlg OnExportCompletion;
		public event ExporterActionDlg OnExportComplete;

		protected Session m_Session;
		protected SolvoTra.SignalGenerator.WaveLib.WaveFormat m_WF;
		protected SignalGenerator m_Parent;

		protected System.Threading.Thread m_Thread;

		private byte m_LastCompletionPercent = 0;


		protected abstract void Export();

		protected void Exporting() {
			if(OnExporting != null)
				OnExporting(this);
		}
		protected void Step() {
			if(OnStep != null) {
				foreach(ExporterActionDlg ea in OnStep.GetInvocationList())
				{
					ea(this);
				}
			}
		}
		protected void ExportComplete(byte CompletionPercent, string Message) {
			// m_LastCompletionPercent starts at 0, so a first report of 0 raises nothing, and a
			// later report raises an event only when its percent differs from the last one sent:
			// 3, 3, 4 raises events for 3 and 4.
			if(OnExportCompletion != null && CompletionPercent != m_LastCompletionPercent)	{
				m_LastCompletionPercent = CompletionPercent;
				OnExportCompletion(this, CompletionPercent, Message);
			}
		}
		protected void ExportComplete() {
			if(OnExportComplete != null)
				OnExportComplete(this);
		}

		/// <summary>
		/// Start exporting thread
		/// </summary>
		public void Execute() {
			// Export, and so every event it raises, runs on this thread rather than the caller's;
			// as a background thread it does not keep the process alive.
			m_Thread = new System.Threading.Thread(new System.Threading.ThreadStart(Export));
			m_Thread.IsBackground = true;
			m_Thread.Name = "Export thread";
			m_Thread.Start();
		}

		/// <summary>
		/// Constructor. Stores the WaveFormat information and the generator reference.
		/// </summary>
		/// <param name="WF">WaveFormat</param>
		/// <param name="Parent">SignalGenerator parent</param>
		public Exporter(SolvoTra.SignalGenerator.WaveLib.WaveFormat WF, SignalGenerator Parent, Session session) {
			m_Parent = new SignalGenerator(Parent, this);

			m_WF = new SolvoTra.SignalGenerator.WaveLib.WaveFormat(WF);
			m_Session = new Session(session);
		}
	}
}
