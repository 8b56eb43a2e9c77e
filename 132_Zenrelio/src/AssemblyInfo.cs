using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("Zenrelio.AiModel")]
[assembly: AssemblyProduct("Zenrelio.AiModel")]
[assembly: AssemblyDescription("ZENRELIO library for ai model stores")]
[assembly: NeutralResourcesLanguage("")]
[assembly: AssemblyMetadata("BuiltOn", "2021-06-02 15:12:34Z")]
[assembly: AssemblyMetadata("CommitIdShort", "3342057")]
[assembly: AssemblyMetadata("BranchFriendlyName", "fix_className")]
[assembly: AssemblyMetadata("NugetPackageVersion", "4.0.1")]
[assembly: AssemblyMetadata("SemVer", "4.0.1")]
[assembly: AssemblyMetadata("Branch", "fix/className")]
[assembly: AssemblyMetadata("Tag", "beta/210519112741")]
[assembly: AssemblyMetadata("CommitId", "3342057d4f91ee84d4cfdcf7f9fbbb2c72c57f81")]
[assembly: AssemblyFileVersion("4.0.1.0")]
[assembly: AssemblyInformationalVersion("4.0.1+Branch.fix_className.Sha.3342057d4f91ee84d4cfdcf7f9fbbb2c72c57f81")]
[assembly: AssemblyVersion("4.0.1.0")]
