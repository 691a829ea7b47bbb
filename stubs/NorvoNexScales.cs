// Stand-in for the NorvoNex serial scale and its SDK (a device this machine lacks), compiled into
// the program. While it is connected, the weight on the scale, in kilograms, is read from the text
// file weight.txt beside the exe, so that a person or a test can put a weight on the scale.
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace 电子秤.Utils
{
    public static class NorvoNexScales
    {
        private static string connectedPort;

        public static bool EB_Connect(string port, int baudrate)
        {
            if (string.IsNullOrEmpty(port) || baudrate <= 0)
                return false;
            connectedPort = port;
            return true;
        }

        public static void EB_Disconnect()
        {
            connectedPort = null;
        }

        /// <summary>The weight on the scale in kilograms; 0 when nothing is on it or the scale is not connected.</summary>
        public static decimal EB_GetWeight()
        {
            if (connectedPort == null)
                return 0;
            string path = Path.Combine(Application.StartupPath, "weight.txt");
            if (!File.Exists(path))
                return 0;
            decimal weight;
            return decimal.TryParse(File.ReadAllText(path).Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out weight) ? weight : 0;
        }
    }
}
