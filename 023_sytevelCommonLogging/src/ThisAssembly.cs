using System;
using System.Reflection;

[assembly: AssemblyConfiguration("Release")]
[assembly: AssemblyFileVersion("4.2.802.42177")]
[assembly: AssemblyInformationalVersion("4.2.802+c1a45aa802")]
[assembly: AssemblyTitle("sytevel.Common.Logging")]
[assembly: AssemblyVersion("4.2.0.0")]

/// <summary>
/// Provides access to the assembly's manifest data.
/// </summary>
/// <remarks>
/// This type is not referenced explicitly by code added by the Nerdbank.GitVersioning NuGet package.
/// However, simply by defining this type within the assembly we make its constants available
/// to all source code within the assembly.
/// </remarks>
[System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.4.231.31994")]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
    /// <summary>
    /// The version of the AssemblyConfigurationAttribute specified for the project.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";
    /// <summary>
    /// The version of the AssemblyFileVersionAttribute specified for the project.
    /// </summary>
    internal const string AssemblyFileVersion = "4.2.802.42177";
    /// <summary>
    /// The version of the AssemblyInformationalVersionAttribute specified for the project.
    /// </summary>
    internal const string AssemblyInformationalVersion = "4.2.802+c1a45aa802";
    /// <summary>
    /// The version of the AssemblyName specified for the project.
    /// </summary>
    internal const string AssemblyName = "sytevel.Common.Logging";
    /// <summary>
    /// The version of the AssemblyTitleAttribute specified for the project.
    /// </summary>
    internal const string AssemblyTitle = "sytevel.Common.Logging";
    /// <summary>
    /// The version of the AssemblyVersionAttribute specified for the project.
    /// </summary>
    internal const string AssemblyVersion = "4.2.0.0";
    /// <summary>
    /// The Git commit ID specified for the project.
    /// </summary>
    internal const string GitCommitId = "c1a45aa802a2b16cbcec21e352235a8ea53f7298";
    /// <summary>
    /// The value of the Nerdbank.GitVersioning.Version.IsPrerelease build property in the project.
    /// </summary>
    internal const bool IsPrerelease = false;
    /// <summary>
    /// The value of the Nerdbank.GitVersioning.Version.IsPublicRelease build property in the project.
    /// </summary>
    internal const bool IsPublicRelease = true;
    /// <summary>
    /// The default namespace of the project.
    /// </summary>
    internal const string RootNamespace = "sytevel.Common.Logging";

    /// <summary>
    /// The date and time of the Git commit specified for the project.
    /// </summary>
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(637656838420000000L, System.DateTimeKind.Utc);
}
