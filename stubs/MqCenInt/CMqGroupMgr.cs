// Stand-in for Census's MqCenInt COM library: group membership (tblGroupMembers of Census.db).
using System.Linq;
using MqDBTools404;
using VNDBUtils;

namespace MqCenInt
{
    public class CMqGroupMgr : IMqGroupMgr
    {
        private VNDataStore _users;

        public void Initialize(object objUsersDS)
        {
            _users = new VNDataStore((CMqDataStore)objUsersDS);
        }

        /// <summary>The IDs, as strings, of the groups that the user belongs to.</summary>
        public object GetGroups(bool blnGetAllGroups, object User, ref object arrGroupIDs)
        {
            return _users.Execute_GetIDs("SELECT [nGroupID] FROM [tblGroupMembers] WHERE [nUserID]=" + MqUtilsNET.MqCenUtils.IfNullL(User)).Select(id => (object)id.ToString()).ToArray();
        }
    }
}
