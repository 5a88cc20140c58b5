using System.Reflection;
using ObreLor;

// The assembly's attributes take their values from ConstValues, so the title, version and the
// rest are written in one place.
[assembly: AssemblyTitle(ConstValues.AssemblyTitle)]
[assembly: AssemblyDescription(ConstValues.AssemblyDescription)]
[assembly: AssemblyCompany(ConstValues.AssemblyCompany)]
[assembly: AssemblyProduct(ConstValues.AssemblyProduct)]
[assembly: AssemblyCopyright(ConstValues.AssemblyCopyright)]
[assembly: AssemblyVersion(ConstValues.AssemblyVersion)]
[assembly: AssemblyFileVersion(ConstValues.AssemblyFileVersion)]
