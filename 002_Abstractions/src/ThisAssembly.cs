using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

[GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.4.231.31994")]
[ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
    /// <summary>
    /// The assembly configuration.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";

    /// <summary>
    /// The assembly file version.
    /// </summary>
    internal const string AssemblyFileVersion = "4.2.802.42177";

    /// <summary>
    /// The assembly informational version.
    /// </summary>
    internal const string AssemblyInformationalVersion = "4.2.802+c1a45aa802";

    /// <summary>
    /// The assembly name.
    /// </summary>
    internal const string AssemblyName = "sytevel.Common.Identity.Abstractions";

    /// <summary>
    /// The assembly title.
    /// </summary>
    internal const string AssemblyTitle = "sytevel.Common.Identity.Abstractions";

    /// <summary>
    /// The assembly version.
    /// </summary>
    internal const string AssemblyVersion = "4.2.0.0";

    /// <summary>
    /// The Git commit ID.
    /// </summary>
    internal const string GitCommitId = "c1a45aa802a2b16cbcec21e352235a8ea53f7298";

    /// <summary>
    /// The Git commit date.
    /// </summary>
    internal static readonly DateTime GitCommitDate = new DateTime(637656838420000000L, DateTimeKind.Utc);

    /// <summary>
    /// Indicates whether this is a prerelease build.
    /// </summary>
    internal const bool IsPrerelease = false;

    /// <summary>
    /// Indicates whether this is a public release.
    /// </summary>
    internal const bool IsPublicRelease = true;

    /// <summary>
    /// The root namespace.
    /// </summary>
    /// <remarks>
    /// This is useful in determining whether an embedded source of this project is being used.
    /// It's more reliable than checking the AssemblyTitle since some consumers may delete
    /// assembly attributes as part of minimizing their assembly size.  Namespaces are unlikely
    /// to be rewritten and since this class is internal, the namespace won't *move* out from under consumers.
    /// </remarks>
    internal const string RootNamespace = "sytevel.Common.Identity.Abstractions";
}
