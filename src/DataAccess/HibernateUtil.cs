using System;
using ConfigurationManager = System.Configuration.ConfigurationManager;
using System.Linq;
using System.Reflection;
using DentalConfig.Utils;
using NHibernate;
using NHibernate.Cfg;

namespace DentalDB.DataAccess
{
    /// <summary>
    /// The program's NHibernate access: one session factory, built on first use from
    /// <c>Config.ApplicationSettings.SQLSettings</c> and the mappings embedded in this assembly,
    /// and one open session per thread.
    /// </summary>
    public class HibernateUtil
    {
        private static readonly object _lock = new object();
        private static HibernateUtil _instance;

        [ThreadStatic]
        private static ISession _session;

        private readonly ISessionFactory _sessionFactory;

        public static HibernateUtil Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new HibernateUtil();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// False when the session factory could not be built; <see cref="LastError"/> tells why.
        /// </summary>
        public bool IsInitialized
        {
            get { return _sessionFactory != null; }
        }

        public string LastError { get; private set; }

        private HibernateUtil()
        {
            try
            {
                _sessionFactory = BuildConfiguration().BuildSessionFactory();
            }
            catch (Exception ex)
            {
                LastError = ex.GetExceptionMessageIncludingInnerExceptions();
            }
        }

        private static NHibernate.Cfg.Configuration BuildConfiguration()
        {
            var configuration = new NHibernate.Cfg.Configuration();
            if (ConfigurationManager.GetSection("hibernate-configuration") != null)
            {
                configuration.Configure();
            }
            SQLSettings settings = Config.ApplicationSettings.SQLSettings
                ?? SQLSettings.CreateDefaultSettings(Config.ApplicationSettings.DataStoragePath);
            configuration.SetProperty(NHibernate.Cfg.Environment.Dialect, settings.SQLDialect);
            configuration.SetProperty(NHibernate.Cfg.Environment.ConnectionDriver, settings.DriverClass);
            configuration.SetProperty(NHibernate.Cfg.Environment.ConnectionString, settings.ConnectionString);
            // The schema follows the mappings; /RecreateDatabase drops and creates it anew.
            bool recreate = CommandLineOptions.RecreateDatabase;
            configuration.SetProperty(NHibernate.Cfg.Environment.Hbm2ddlAuto, recreate ? "create" : "update");

            Assembly assembly = typeof(HibernateUtil).Assembly;
            foreach (string resource in assembly.GetManifestResourceNames().Where(r => r.StartsWith("DentalDB.DataAccess") && r.EndsWith(".hbm.xml")).OrderBy(r => r))
            {
                configuration.AddResource(resource, assembly);
            }
            return configuration;
        }

        /// <summary>
        /// The open session of this thread; a new one is opened when there is none.
        /// </summary>
        public ISession GetSession()
        {
            if (_session == null || !_session.IsOpen)
            {
                _session = _sessionFactory.OpenSession();
            }
            return _session;
        }

        public void CloseSession()
        {
            if (_session != null)
            {
                if (_session.IsOpen)
                {
                    _session.Close();
                }
                _session = null;
            }
        }
    }
}
