using System.Runtime.CompilerServices;

// The licence, configuration and menu readers are internal; the suite's tests drive them directly.
[assembly: InternalsVisibleTo("sytevel.Tests")]
