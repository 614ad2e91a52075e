/*
 * Provides AssemblyResolve handlers that load three dependency libraries from resources embedded
 * in this executable instead of from disk. Each handler ignores args and returns the same embedded
 * library whatever name was requested.
 */
using System.IO;
using System.Reflection;

namespace FlexInfoTool
{
    public static class DomainAssemblyResolve
    {
        public static Assembly NewtonSoft(object sender, System.ResolveEventArgs args)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("FlexInfoTool.Resources.Newtonsoft.Json.dll"))
            {
                byte[] assemblyData = new byte[stream.Length];
                // The whole resource is read in one call into a buffer sized from stream.Length,
                // and the assembly is loaded from that byte array.
                stream.Read(assemblyData, 0, assemblyData.Length);
                return Assembly.Load(assemblyData);
            }
        }

        public static Assembly RenciSSH(object sender, System.ResolveEventArgs args)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("FlexInfoTool.Resources.Renci.SshNet.dll"))
            {
                byte[] assemblyData = new byte[stream.Length];
                stream.Read(assemblyData, 0, assemblyData.Length);
                return Assembly.Load(assemblyData);
            }
        }

        public static Assembly RoboSharp(object sender, System.ResolveEventArgs args)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("FlexInfoTool.Resources.RoboSharp.dll"))
            {
                byte[] assemblyData = new byte[stream.Length];
                stream.Read(assemblyData, 0, assemblyData.Length);
                return Assembly.Load(assemblyData);
            }
        }
    }
}
