using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Updater
{
    public partial class App : Application
    {
        [STAThread]
        public static void Main()
        {
            // Attached before the App instance is created, so assemblies it references can be
            // served from embedded resources when the runtime fails to find them on disk.
            AppDomain.CurrentDomain.AssemblyResolve += OnResolveAssembly;

            App app = new App();
            app.InitializeComponent();
            app.Run();
        }

        private static Assembly OnResolveAssembly(object sender, ResolveEventArgs e)
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            AssemblyName assemblyName = new AssemblyName(e.Name);

            string dllName = assemblyName.Name + ".dll";

            // Matches on the file-name suffix only: the first resource ending in "<simple
            // name>.dll" wins, whatever its prefix, and version and culture in e.Name are ignored.
            var assemblies = executingAssembly.GetManifestResourceNames().Where(s => s.EndsWith(dllName));
            if (assemblies.Any())
            {
                string resourceName = assemblies.First();
                using (Stream stream = executingAssembly.GetManifestResourceStream(resourceName))
                {
                    // Returning null lets the runtime report the original load failure.
                    if (stream == null) return null;

                    byte[] block = new byte[stream.Length];

                    try
                    {
                        stream.Read(block, 0, block.Length);
                        return Assembly.Load(block);
                    }
                    catch (IOException)
                    {
                        return null;
                    }
                    catch (BadImageFormatException)
                    {
                        return null;
                    }
                }
            }

            return null;
        }
    }
}
