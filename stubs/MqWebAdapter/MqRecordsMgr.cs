// Stand-in for Census's MqWebAdapter library: the web client of a project's records, here the projects of the installation that CENSUS_SERVER_LOCATION names.
using MqCenX20;

namespace MqWebAdapter
{
    public interface IMqRecordsMgr
    {
        int Add(string recordInfo, string projectName, string userName, string password);

        string GetInfo(int recordID, string fieldNames, string projectName, string userName, string password);
    }

    public class MqRecordsMgr : IMqRecordsMgr
    {
        private static MqCenX20.IMqRecordsMgr Records(string projectName)
        {
            return (MqCenX20.IMqRecordsMgr)new MqCenApp().Projects.Item(projectName).Record;
        }

        /// <summary>Adds a record from "fieldID=value;…"; returns its ID.</summary>
        public int Add(string recordInfo, string projectName, string userName, string password)
        {
            int id = 0;
            bool decode = false;
            bool updated = false;
            Records(projectName).Update(ref recordInfo, ref id, ref decode, false, false, ref updated);
            return id;
        }

        public string GetInfo(int recordID, string fieldNames, string projectName, string userName, string password)
        {
            return Records(projectName).GetInfo(ref recordID, ref fieldNames, null, null);
        }
    }
}
