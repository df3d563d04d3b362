/*
 * Looks up a file extension's MIME type in the Windows registry under HKEY_CLASSES_ROOT.
 */
using System;
using Microsoft.Win32;
namespace BrileRex.Utils
{
    public static class MimeHelper
    {
        /// <summary>
        /// Returns Mimetype for the specified file extension
        /// </summary>
        /// <param name="FileExt">Extension like "doc","htm","html"</param>
        /// <returns>Mimetype</returns>
        public static string GetMimeTypeForExtension(string FileExt)
        {
            // Accepts "doc" or ".doc"; both look up the ".doc" key. A null extension throws at
            // StartsWith.
            if (!FileExt.StartsWith("."))
            {
                FileExt = "." + FileExt;
            }
            string Mimetype = "application/octet-stream";
            RegistryKey RK = Registry.ClassesRoot;
            RegistryKey Extension = RK.OpenSubKey(FileExt);
            // A missing key or a missing Content Type value both give application/octet-stream.
            if (Extension != null)
            {
                Mimetype = (string)Extension.GetValue("Content Type", "application/octet-stream");
                Extension.Close();
            }
            RK.Close();
            return Mimetype;
        }
    }
}
