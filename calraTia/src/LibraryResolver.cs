using System;
using System.IO;
using System.Reflection;

namespace calraTia
{
    internal static class LibraryResolver
    {
        static LibraryResolver()
        {
            // Initialize event handler that loads directly included assemblies from native code
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                string embeddedResourcesDir = "calraTia.Libs";
                string embeddedResourceName = embeddedResourcesDir + "." + new AssemblyName(args.Name).Name + ".dll";

                using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedResourceName))
                {
                    // Returning null lets other handlers, or the normal load failure, take over.
                    if (s == null)
                        return null;
                    Byte[] block = new Byte[s.Length];
                    s.Read(block, 0, block.Length);
                    return Assembly.Load(block);
                }
            };
        }

        /* Call this method (LibraryResolver.Initialize()) from assembly that should use embedded references in the
         * beginning of its code, so that other assemblies can locate their required (embedded) dependencies
         */
        public static void Initialize()
        {

        }
    }
}
