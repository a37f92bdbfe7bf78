namespace GARRALIN.DataInsight.Database.Edx.Configuration
{
    /// <summary>
    /// The plainest configuration: every setting at its default until set.
    /// </summary>
    public class ConfigProvider : IConfigProvider
    {
        /// <summary>
        /// The configuration common to every part.
        /// </summary>
        public CommonConfig CommonConfig { get; } = new CommonConfig();
    }

    /// <summary>
    /// The configuration common to every part.
    /// </summary>
    public class CommonConfig
    {
        /// <summary>
        /// How the client reaches the server.
        /// </summary>
        public ProxySettings ProxySettings { get; } = new ProxySettings();
    }

    /// <summary>
    /// How the client reaches the server.
    /// </summary>
    public class ProxySettings
    {
        /// <summary>
        /// When true, every request closes its connection.
        /// </summary>
        public bool DisableKeepAlive { get; set; }
    }
}
