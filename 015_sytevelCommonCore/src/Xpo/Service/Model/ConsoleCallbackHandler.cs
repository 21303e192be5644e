using System;
using sytevel.Common.Core.Progress;
using sytevel.Common.Core.Xpo.Service.Contract;

namespace sytevel.Common.Core.Xpo.Service.Model
{
	/// <summary>
	/// Prints progress and messages from a server job to the console; the progress bar is created
	/// lazily per run.
	/// </summary>
	public class ConsoleCallbackHandler : IServiceCallback
	{
		private ConsoleProgressBar consoleProgressBar;

		public void ProgressReport( double value )
		{
			// A bar is only created on the first report of a run, so reports after completion
			// start a fresh bar.
			if ( consoleProgressBar == null )
			{
				consoleProgressBar = new ConsoleProgressBar( true );
			}
			if ( consoleProgressBar != null )
			{
				consoleProgressBar.Report( value );
			}
			// At 100 or above the bar is disposed and cleared, so the next run begins with a new
			// bar.
			if ( consoleProgressBar != null && value >= 100 )
			{
				consoleProgressBar.Dispose();
				consoleProgressBar = null;
			}
		}

		/// <summary>
		/// Überträgt einen Fortschritt als Callback.
		/// </summary>
		/// <param name="caption">Titel des Fortschritts.</param>
		/// <param name="percent">Prozentzahl des aktuellen Fortschritts.</param>
		public void Progress( string caption, double percent )
		{
			Console.WriteLine( $"Progress of {caption}: {percent}%" );
		}

		/// <summary>
		/// Schreibt eine Fehlermeldung in das Log.
		/// </summary>
		/// <param name="message">Fehlermeldung.</param>
		public void WriteError( string message )
		{
			Console.WriteLine( message );
		}
		/// <summary>
		/// Schreibt eine Meldung in das Log.
		/// </summary>
		/// <param name="line">Meldung.</param>
		public void WriteLine( string line, params object[] args )
		{
			// string.Format throws if the line holds more placeholders than args supplies.
			Console.WriteLine( string.Format( line, args ) );
		}
	}
}
