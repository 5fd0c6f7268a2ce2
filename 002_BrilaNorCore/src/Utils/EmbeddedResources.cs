/*
 * Reads HTML documents embedded in the BrilaNor.Core assembly as whole strings. Each property read
 * opens and reads the resource again.
 */
using System.IO;
using System.Linq;
using System.Reflection;

namespace BrilaNor.Core.Utils
{
    public static class EmbeddedResources
    {
        public static string EULA => AssemblyResource("BrilaNor.Core", "BrilaNor.Core.Resources.eula.html");

        public static string Acknowledgements => AssemblyResource("BrilaNor.Core", "BrilaNor.Core.Resources.legallicenses.html");

        private static string AssemblyResource(string assemblyName, string resource)
        {
            Assembly(assemblyName);
            using var stream = new StreamReader(Assembly(assemblyName).GetManifestResourceStream(resource));
            return stream.ReadToEnd();
        }
        
        private static Assembly Assembly(string named)
        {
            // Finds the first loaded assembly with this simple name. If it is not loaded this
            // returns null, and the caller's resource lookup then throws.
            return System.AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(assembly => assembly.GetName().Name == named);
        }
    }
}
