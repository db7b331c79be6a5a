/*
 * Holds process-wide static settings as public mutable fields, so any code can read or change
 * them.
 */
namespace static_class
{
    static public class Settings
    {
        static public string baseURL = "https://test.labelservice.example/";
        static public int[] switch_keys = new int[] { 17, 16 };
        static public bool g_isWorker = false;
        static public int workerPort = 22657;
        /// <summary>
        /// Starts at zero in each process; nothing here saves it.
        /// </summary>
        static public int count_printed_etiketka_total = 0;
    }
}
