namespace GARRALIN.DataInsight.Database.Edx.Configuration
{
    /// <summary>
    /// Hands out the client's configuration; the library's caller registers one with the service locator.
    /// </summary>
    public interface IConfigProvider
    {
        /// <summary>
        /// The configuration common to every part.
        /// </summary>
        CommonConfig CommonConfig { get; }
    }
}
