using System;
using System.Collections.Generic;
using CommonServiceLocator;
using GARRALIN.DataInsight.Database.Edx.Configuration;
using LANBEFEN.Application;
using log4net.Config;
using Magellan.Client;

namespace Example
{
    /// <summary>
    /// Connects to the server, keeps the session alive, logs out and self-tests.
    /// Usage: Example.exe HOST USER PASSWORD, with a host such as localhost:8080.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs the example; a refused login prints the error and answers 1.
        /// </summary>
        public static int Main(string[] args)
        {
            BasicConfigurator.Configure();
            ServiceLocator.SetLocatorProvider(() => new ConfigLocator(new ConfigProvider()));
            try
            {
                User user;
                WorkspaceClient client = WorkspaceClient.ConnectWithProxy(
                    new ConnectionConfig { Host = args[0], UserName = args[1], Password = args[2], ApplicationName = "Example" },
                    out user, new ProxyConfig());
                Console.WriteLine("Logged in as " + user.username);
                client.KeepAlive();
                client.Logout();
                Console.WriteLine("SelfTest: " + WorkspaceClient.ClientProxy.SelfTest());
                return 0;
            }
            catch (ApplicationException e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
        }
    }

    /// <summary>
    /// The plainest service locator: it hands out one configuration.
    /// </summary>
    public class ConfigLocator : ServiceLocatorImplBase
    {
        private readonly IConfigProvider _config;

        /// <summary>
        /// A locator that hands out <paramref name="config"/>.
        /// </summary>
        public ConfigLocator(IConfigProvider config)
        {
            _config = config;
        }

        /// <summary>
        /// The configuration, where it is asked for.
        /// </summary>
        protected override object DoGetInstance(Type serviceType, string key)
        {
            return serviceType.IsInstanceOfType(_config) ? _config : null;
        }

        /// <summary>
        /// The configuration, where it is asked for.
        /// </summary>
        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return serviceType.IsInstanceOfType(_config) ? new[] { _config } : new object[0];
        }
    }
}
