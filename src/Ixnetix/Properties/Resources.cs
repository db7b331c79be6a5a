using System.IO;
using System.Reflection;

namespace Ixnetix.Properties
{
    /// <summary>
    /// Встроенные в сборку ресурсы. Updater - байты программы обновления (stubs/Updater),
    /// которую MyCell.csproj собирает и встраивает под именем Ixnetix.Updater.exe.
    /// </summary>
    internal static class Resources
    {
        internal static byte[] Updater
        {
            get
            {
                using (Stream input = Assembly.GetExecutingAssembly().GetManifestResourceStream("Ixnetix.Updater.exe"))
                using (MemoryStream output = new MemoryStream())
                {
                    input.CopyTo(output);
                    return output.ToArray();
                }
            }
        }
    }
}
