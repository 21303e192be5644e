using System;
using System.Resources;

// CLS Compilance
[assembly: CLSCompliant(true)]
