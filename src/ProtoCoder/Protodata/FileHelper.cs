using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ProtoCoder.Protodata
{
    public static class FileHelper
    {
        /// <summary>
        /// Adds every file under the folder and its sub-folders to the list (FullPath and Size in
        /// bytes), skipping files whose extension is one of the given ones (".DS_Store" counts as
        /// an extension). A folder that does not exist adds nothing.
        /// </summary>
        public static void TraversalDirectory(string directory, string[] excludedExtensions, ref List<BundleFileInfo> files)
        {
            if (files == null)
            {
                files = new List<BundleFileInfo>();
            }
            if (!Directory.Exists(directory))
            {
                return;
            }
            foreach (var path in Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
            {
                string extension = Path.GetExtension(path);
                if (excludedExtensions != null && excludedExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
                {
                    continue;
                }
                files.Add(new BundleFileInfo
                {
                    FullPath = path,
                    Size = new FileInfo(path).Length
                });
            }
        }
    }
}
