// Stand-in for Census's MqCenCore library: a session on the installation, its projects and settings.
using System.Collections.Generic;
using System.IO;
using MqCenX20;
using MqDBTools404;
using MqUtilsNET;
using VNDBUtils;

namespace MqCenCore
{
    public class MqCensusSessionCore
    {
        private VNProjectCollection _projects;

        public MqCensusSessionCore()
        {
        }

        public MqCensusSessionCore(IMqCenApp cenApp)
        {
            CenSessionApp = cenApp;
        }

        public IMqCenApp CenSessionApp { get; private set; }

        public VNProjectCollection Projects
        {
            get { return _projects ?? (_projects = new VNProjectCollection(this)); }
        }

        public ConfigurationItemManager Settings
        {
            get { return new ConfigurationItemManager(this); }
        }

        /// <summary>The installation's own database, Census.db.</summary>
        public VNDataStore DataStore(VNDataStore.DataStoreType type)
        {
            return new VNDataStore(MqCenUtils.GetDataStore(CenSessionApp.DataStores, cenDataStoreType.cenUsers)) { Session = this };
        }

        /// <summary>Sign-in stand-in: opens the installation that holds the session file, whatever the user and key.</summary>
        public bool OpenTrustedSession(string user, string sessionFile, string key)
        {
            string folder = Path.GetDirectoryName(sessionFile);
            if (!Directory.Exists(folder))
            {
                return false;
            }
            CenSessionApp = new MqCenApp(folder);
            return true;
        }

        public VNProject OpenProject(VNProject.ProjTemplate template)
        {
            return Projects.Get(template);
        }

        public void CloseSession()
        {
            _projects = null;
            CenSessionApp = null;
        }
    }

    public class VNProjectCollection
    {
        private const int USERS_PROJECT_ID = 8;
        private readonly MqCensusSessionCore _session;
        private readonly Dictionary<int, VNProject> _projects = new Dictionary<int, VNProject>();

        internal VNProjectCollection(MqCensusSessionCore session)
        {
            _session = session;
        }

        public VNProject Get(VNProject.ProjTemplate template)
        {
            int id = (int)template;
            if (!_projects.ContainsKey(id))
            {
                _projects[id] = new VNProject(_session, _session.CenSessionApp.Projects.Item(id));
            }
            return _projects[id];
        }

        public VNProject GetUsersProject()
        {
            return Get((VNProject.ProjTemplate)USERS_PROJECT_ID);
        }

        public bool Exists(int projectID)
        {
            return _session.CenSessionApp.Projects.Item(projectID) != null;
        }
    }

    public class ConfigurationItemManager
    {
        public enum Setting
        {
            ActionEventExeLocEnum,
            AssignmentBasedSecurityEnforced,
            CensusSessionFolder,
            ChangeMgmtProject,
            HelpDeskProject,
            PasswordForUser,
            UserNameForExecutingSystemRequests
        }

        private readonly MqCensusSessionCore _session;

        public ConfigurationItemManager(MqCensusSessionCore session)
        {
            _session = session;
        }

        /// <summary>The setting's value in tblSettings, or "".</summary>
        public string GetSettingValue(Setting setting)
        {
            return MqCenUtils.IfNull(_session.DataStore(VNDataStore.DataStoreType.MainDB).ExecuteScalar("SELECT [tValue] FROM [tblSettings] WHERE [tName]=" + MqCenUtils.Quote(setting.ToString())));
        }

        public int GetSettingValueL(Setting setting)
        {
            return MqCenUtils.IfNullL(GetSettingValue(setting));
        }
    }
}
