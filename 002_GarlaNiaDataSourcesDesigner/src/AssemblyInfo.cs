using System.Reflection;

// The library's Designer and TypeConverter attributes name this assembly with this version.
[assembly: AssemblyTitle("GarlaNia.DataSources.Designer")]
[assembly: AssemblyVersion("0.0.2.0")]
[assembly: AssemblyFileVersion("0.0.2.0")]
