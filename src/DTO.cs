/*
 * Plain data shapes passed as JSON between the page and DeviceCheckService. The lowercase property
 * names are used as the JSON keys.
 */
namespace SelmeNex.DeviceCheck
{
    /// <summary>
    /// Result of GetConnectionInfo. web is whether the configured web URL answered, and connections
    /// counts the other URLs that did and did not answer.
    /// </summary>
    public class ConnectionInfo
    {
        public bool web { get; set; }
        public Connections connections { get; set; }
    }

    public class Connections
    {
        public int passed { get; set; }
        public int failed { get; set; }
    }

    /// <summary>
    /// A row the page asks to save. Each one is appended to the results CSV together with the
    /// latest system and connection snapshots.
    /// </summary>
    public class SaveResult : IExternalDependency
    {
        public string school { get; set; } // may be empty
        public string room { get; set; } // may be empty
        public string device { get; set; } // may be empty
        public bool isReady { get; set; } // compliant results
    }

    public class SystemInfo : IExternalDependency
    {
        public Display display { get; set; }

        public Software software { get; set; }

        public Processor processor { get; set; }

        public Memory memory { get; set; }

        public Storage storage { get; set; }
    }

    public class Display : IExternalDependency
    {
        public int resolutionX { get; set; }
        public int resolutionY { get; set; }
    }

    public class Software : IExternalDependency
    {
        public string name { get; set; }
        public string platform { get; set; }
        public string build { get; set; }
        public string servicePack { get; set; }
    }

    public class Processor : IExternalDependency
    {
        public string manufacturer { get; set; }
        public string brand { get; set; }
        public string speed { get; set; }
    }

    public class Memory : IExternalDependency
    {
        /// <summary>
        /// Total in bytes, formatted for the CSV by ByteSizeToHumanString.
        /// </summary>
        public long total { get; set; }
    }

    public class Storage : IExternalDependency
    {
        /// <summary>
        /// Sizes in bytes of the drive holding the local application data folder. Both are zero
        /// when that drive is not found.
        /// </summary>
        public long total { get; set; }
        public long available { get; set; }
    }
}
