using System.Reflection;
using System.Runtime.CompilerServices;

// 
// This generated file contains the version info.
// Please do not modify this file manually.
// 
#pragma warning disable 0436

[assembly: AssemblyFileVersion("1.0.11.0129.2200 (25/01/2011 22:00)")]
[assembly: AssemblyVersion("1.0.1129.21817")]
