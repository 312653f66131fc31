/*
 * Carries the Active Directory values one action needs to build its launcher command line. Load
 * fills eight of them from a row of the action query; it leaves PrivilegedUserName and
 * PrivilegedUserPwd untouched, so they keep whatever value was assigned before.
 */
using System.Data;
using MqUtilsNET;

namespace MqHRITActionExec
{
    public class MqADActionInfo
    {
        public string GroupName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string OU { get; set; }
        public string Domain { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string HomeDirectory { get; set; }
        public string PrivilegedUserName { get; set; }
        public string PrivilegedUserPwd { get; set; }

        /// <summary>
        /// Fills the Active Directory members from a row of the action's record
        /// </summary>
        public void Load(DataRow row)
        {
            // Column names must match those selected from [B] in MqActionCol.Load; a name missing
            // from the row makes the DataRow indexer throw.
            GroupName = MqCenUtils.IfNull(row["AD_Group_Name"]);
            UserName = MqCenUtils.IfNull(row["AD_Username"]);
            Password = MqCenUtils.IfNull(row["AD_Password"]);
            OU = MqCenUtils.IfNull(row["AD_OU"]);
            Domain = MqCenUtils.IfNull(row["AD_Domain"]);
            FirstName = MqCenUtils.IfNull(row["AD_First_Name"]);
            LastName = MqCenUtils.IfNull(row["AD_Last_Name"]);
            HomeDirectory = MqCenUtils.IfNull(row["AD_Home_Directory"]);
        }
    }
}
