// Stand-in for Microsoft.Practices.ServiceLocation (CommonServiceLocator 1.3.0, not served):
// CommonServiceLocator 2.0.5 serves the same locator under the namespace CommonServiceLocator.
namespace Microsoft.Practices.ServiceLocation
{
    /// <summary>
    /// Hands the current locator on to CommonServiceLocator's.
    /// </summary>
    public static class ServiceLocator
    {
        /// <summary>
        /// The locator that the library's caller set.
        /// </summary>
        public static CommonServiceLocator.IServiceLocator Current
        {
            get { return CommonServiceLocator.ServiceLocator.Current; }
        }
    }
}
