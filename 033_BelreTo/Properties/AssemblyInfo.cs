using System.Runtime.CompilerServices;

// The suite's tests reach the internal ScanEngineSettings.
[assembly: InternalsVisibleTo("sytevel.Tests")]
