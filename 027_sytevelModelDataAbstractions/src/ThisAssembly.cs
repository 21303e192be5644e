#pragma warning disable

using System;

/// <summary>
/// Provides standard constant names for versions and assembly references.
/// </summary>
[System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.4.194.9857")]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
static class ThisAssembly
{
    /// <summary>The AssemblyInformationalVersion of the assembly.</summary>
    internal const string AssemblyInformationalVersion = "4.2.159+0ed006072f";
    /// <summary>The AssemblyFileVersion of the assembly.</summary>
    internal const string AssemblyFileVersion = "4.2.159.53262";
    /// <summary>The AssemblyVersion of the assembly.</summary>
    internal const string AssemblyVersion = "4.2.0.0";
    /// <summary>The full commit hash used for the current build.</summary>
    internal const string GitCommitId = "0ed006072fc98c864dd59a375df2e07904b069a4";
    /// <summary>The date of the last git commit.</summary>        
    internal static readonly DateTime GitCommitDate = new DateTime(637552985290000000L, System.DateTimeKind.Utc);
    /// <summary>The value of the Configuration property used for the current build.</summary>    
    internal const string AssemblyConfiguration = "Release";
    /// <summary>The value of the Title property used for the current build.</summary>
    internal const string AssemblyTitle = "sytevel.Model.Data.Abstractions";
    /// <summary>The value of the AssemblyName assembly property.</summary>
    internal const string AssemblyName = "sytevel.Model.Data.Abstractions";
    /// <summary>The value of the RootNamespace property used for the current build.</summary>
    internal const string RootNamespace = "sytevel.Model.Data.Abstractions";
    /// <summary>True if the version is a prerelease.</summary>        
    internal const bool IsPrerelease = false;
    /// <summary>True if the assembly was built as a public release.</summary>        
    internal const bool IsPublicRelease = true;
}
