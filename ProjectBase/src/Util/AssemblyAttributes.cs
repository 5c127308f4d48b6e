using System.Reflection;

namespace ProjectBase.Util
{
    /// <summary>
    /// Title and version of the program, read from its entry assembly.
    /// </summary>
    public static class AssemblyAttributes
    {
        public static string AssemblyTitle
        {
            get { return Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyTitleAttribute>().Title; }
        }

        public static string AssemblyVersion
        {
            get { return Assembly.GetEntryAssembly().GetName().Version.ToString(); }
        }
    }
}
