/*
 * Loads settings from config.json in the working directory once and keeps them in the static
 * Instance. Later Read calls return the cached object.
 */
using System.IO;
using Newtonsoft.Json;

namespace SelmeNex.DeviceCheck
{
    public class Config : IExternalDependency
    {
        public static Config Instance { get; private set; }
        public string web { get; set; }
        public string[] connections { get; set; }

        public static Config Read()
        {
            // If reading or parsing fails, placeholder values are stored instead, so callers still
            // get a web URL and a one-element connections array to probe.
            if (Instance == null) 
                try
                {
                    Instance = JsonConvert.DeserializeObject<Config>(File.ReadAllText("config.json"));
                }
                catch
                {
                    Instance = new Config
                    {
                        web = "http://ERROR.config.json.MISSING",
                        connections = "http://ERROR.config.json.MISSING".Split('|'),
                    };
                }
            return Instance;
        }
    }
}
