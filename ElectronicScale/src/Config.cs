/*
 * Keeps the program's settings as one JSON object in a static field, mirrored in config.json
 * beside the executable. The object is loaded lazily on the first GetConfig or SetConfig call.
 * Every SetConfig and Clear then rewrites the whole file, so the file and the in-memory object
 * stay in step. A missing or unreadable file yields an empty object instead of an exception.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace 电子秤
{
    public class Config
    {
        private static String configFile = "config.json";
        private static JObject _config;

        private static JObject load()
        {
            JObject jsonConfig = null;
            try
            {
                // Resolved against the executable's folder rather than the working directory, so
                // the same file is found however the program is launched.
                string path = Application.StartupPath + "/" + configFile;
                string contents = File.ReadAllText(path, System.Text.Encoding.UTF8);
                if (contents == null)
                    jsonConfig = new JObject();
                else
                    jsonConfig = (JObject)JsonConvert.DeserializeObject(contents);
            }
            catch (Exception e)
            {
                Log.Write("加载配置文件:" + configFile + "出错,错误:" + e.Message);
                jsonConfig = new JObject();
            }

            return jsonConfig;
        }

        /// <summary>
        /// Expects _config to be loaded already; before any GetConfig, SetConfig or Clear call it
        /// is still null and ToString throws.
        /// </summary>
        public static void Save()
        {
            string contents = _config.ToString();
            string path = Application.StartupPath + "/" + configFile;
            File.WriteAllText(path, contents, System.Text.Encoding.UTF8);
        }

        public static JToken GetConfig(string key)
        {
            if (_config == null)
            {
                _config = load();
            }

            // A missing key returns null; callers wrap the result in string.Format("{0}", ...) to
            // turn that into "".
            return _config[key];
        }

        public static void SetConfig(string key, object obj)
        {
           

            if (_config == null)
            {
                _config = load();
            }
            // JTokens are stored as they are; any other value is stored as its ToString text, so
            // SetConfig("x", 5) saves the string "5", and a null obj throws
            // NullReferenceException.
            if(obj is JToken)
                _config[key] =  obj as JToken;
            else
                _config[key] = obj.ToString();
            Save();
        }

       
        public static void Clear()
        {
            // Drops every setting, including webSite and Token, and writes the empty object to
            // disk.
            _config = new JObject();
            Save();
        }
    }
}
