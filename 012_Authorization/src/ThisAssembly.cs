using System;
using System.Diagnostics.CodeAnalysis;
using System.CodeDom.Compiler;

[GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.4.231.31994")]
[ExcludeFromCodeCoverage]
static class ThisAssembly {
    /// <summary>
    /// The version as specified in the AssemblyVersionAttribute.
    /// </summary>
    internal const string AssemblyVersion = "4.2.0.0";

    /// <summary>
    /// The file version as specified in the AssemblyFileVersionAttribute.
    /// </summary>
    internal const string AssemblyFileVersion = "4.2.802.42177";

    /// <summary>
    /// The SemVer 2.0 compliant version as determined by Git revision control.
    /// </summary>
    internal const string AssemblyInformationalVersion = "4.2.802+c1a45aa802";

    /// <summary>
    /// The build configuration for this assembly.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";

    /// <summary>
    /// The assembly name as specified in the project msbuild file.
    /// </summary>
    internal const string AssemblyName = "sytevel.Common.Authorization";
    internal const string AssemblyTitle = "sytevel.Common.Authorization";

    /// <summary>
    /// The id of the last commit seen by Git revision control.
    /// </summary>
    internal const string GitCommitId = "c1a45aa802a2b16cbcec21e352235a8ea53f7298";

    internal static readonly global::System.DateTime GitCommitDate = new global::System.DateTime(637656838420000000L, global::System.DateTimeKind.Utc);

    /// <summary>
    /// A value indicating whether this is a prerelease version.
    /// </summary>
    internal const bool IsPrerelease = false;

    /// <summary>
    /// A value indicating whether this is a public release.
    /// </summary>
    internal const bool IsPublicRelease = true;

    /// <summary>
    /// The assembly name that is suitable as a C variable name.
    /// </summary>
    internal const string RootNamespace = "sytevel.Common.Authorization";
}
