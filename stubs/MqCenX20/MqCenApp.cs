// Stand-in for Census's MqCenX20 COM library: the application over an installation folder of SQLite databases.
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using MqDBTools404;
using VNDBUtils;

namespace MqCenX20
{
    [ComImport, Guid("0D8123F1-489E-4157-BB07-1024C1CF38FA")]
    public interface IMqCenApp : _IMqCenApp
    {
    }

    public class MqCenApp : IMqCenApp
    {
        /// <summary>Opens the installation that CENSUS_SERVER_LOCATION names.</summary>
        public MqCenApp() : this(Environment.GetEnvironmentVariable("CENSUS_SERVER_LOCATION"))
        {
        }

        public MqCenApp(string serverLocation)
        {
            if (string.IsNullOrEmpty(serverLocation))
            {
                throw new ArgumentException("CENSUS_SERVER_LOCATION names no installation folder");
            }
            ServerLocation = serverLocation;
            DataStores = new CMqDataStoreCollection();
            DataStores.Add(cenDataStoreType.cenUsers, CMqDataStoreClass.Open(serverLocation, "Census"));
            Projects = new CMqProjectCollection(this);
        }

        public CMqDataStoreCollection DataStores { get; private set; }

        public string ServerLocation { get; private set; }

        public CMqProjectCollection Projects { get; private set; }

        public CMqProject CurrentProject { get; private set; }

        public CMqProject OpenProject(ref object project, ref bool fServerFiles)
        {
            CurrentProject = Projects.Item(project);
            return CurrentProject;
        }
    }

    public class CMqProjectCollection
    {
        private readonly MqCenApp _app;
        private readonly Dictionary<int, CMqProject> _projects = new Dictionary<int, CMqProject>();

        internal CMqProjectCollection(MqCenApp app)
        {
            _app = app;
        }

        /// <summary>The project of that ID or name (tblProjects), or null.</summary>
        public CMqProject Item(object project)
        {
            VNDataStore census = new VNDataStore(MqUtilsNET.MqCenUtils.GetDataStore(_app.DataStores, cenDataStoreType.cenUsers));
            DataTable found = census.ExecuteQuery("SELECT [nID], [tName] FROM [tblProjects] WHERE [nID]=" + MqUtilsNET.MqCenUtils.Quote(project) + " OR [tName]=" + MqUtilsNET.MqCenUtils.Quote(project)).Tables[0];
            if (found.Rows.Count == 0)
            {
                return null;
            }
            int id = found.Rows[0].GetL("nID");
            if (!_projects.TryGetValue(id, out CMqProject result))
            {
                result = new CMqProject(_app, id, (string)found.Rows[0]["tName"]);
                _projects[id] = result;
            }
            return result;
        }
    }

    public class CMqProject
    {
        internal const int USERS_PROJECT_ID = 8;

        internal CMqProject(MqCenApp app, int id, string name)
        {
            ProjectID = id;
            ProjectFolder = app.ServerLocation;
            Store = id == USERS_PROJECT_ID ? MqUtilsNET.MqCenUtils.GetDataStore(app.DataStores, cenDataStoreType.cenUsers) : CMqDataStoreClass.Open(app.ServerLocation, name);
            RecordsTable = id == USERS_PROJECT_ID ? "tblUser" : "tblDts";
            Record = new CMqRecordsMgr { Project = this };
        }

        public int ProjectID { get; private set; }

        public string ProjectFolder { get; private set; }

        public object Record { get; private set; }

        /// <summary>The project's database.</summary>
        internal CMqDataStore Store { get; private set; }

        /// <summary>The table that holds the project's records.</summary>
        internal string RecordsTable { get; private set; }

        public CMqDataStoreCollection GetAllDataStores()
        {
            CMqDataStoreCollection stores = new CMqDataStoreCollection();
            stores.Add(cenDataStoreType.cenDat, Store);
            stores.Add(cenDataStoreType.cenDef, Store);
            return stores;
        }
    }
}
