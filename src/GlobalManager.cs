using System;
using System.IO;

namespace DALMELIO.Model.Common
{
    public static class GlobalManager
    {
        /// <summary>
        /// The program's parameter store.
        /// </summary>
        public static MParamManager ParamM { get; } = new MParamManager();
    }

    /// <summary>
    /// Reads parameters from Params.ini next to the binaries, one key=value a line. The file is read
    /// at each request, so an edited value takes effect the next time it is asked for.
    /// </summary>
    public class MParamManager
    {
        /// <summary>
        /// The value stored under key, or defaultValue when the file or the key is missing.
        /// </summary>
        public string this[string key, string defaultValue]
        {
            get
            {
                string path = Path.Combine(AppContext.BaseDirectory, "Params.ini");
                if (!File.Exists(path))
                {
                    return defaultValue;
                }
                foreach (string line in File.ReadAllLines(path))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && line.Substring(0, eq).Trim() == key)
                    {
                        return line.Substring(eq + 1).Trim();
                    }
                }
                return defaultValue;
            }
        }
    }
}
