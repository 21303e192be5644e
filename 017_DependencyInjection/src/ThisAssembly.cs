using System;
using System.Diagnostics.CodeAnalysis;

[System.CodeDom.Compiler.GeneratedCodeAttribute("Nerdbank.GitVersioning.Tasks", "3.4.231.31994")]
[ExcludeFromCodeCoverage]
static class ThisAssembly
{
    internal const string AssemblyConfiguration = "Release";
    internal const string AssemblyFileVersion = "4.2.802.42177";
    internal const string AssemblyInformationalVersion = "4.2.802+c1a45aa802";
    internal const string AssemblyName = "sytevel.Common.DependencyInjection";
    internal const string AssemblyTitle = "sytevel.Common.DependencyInjection";
    internal const string AssemblyVersion = "4.2.0.0";
    internal static readonly DateTime GitCommitDate = new DateTime(637656838420000000, DateTimeKind.Utc);
    internal const string GitCommitId = "c1a45aa802a2b16cbcec21e352235a8ea53f7298";
    internal const bool IsPrerelease = false;
    internal const bool IsPublicRelease = true;
    internal const string RootNamespace = "sytevel.Common.DependencyInjection";
}
