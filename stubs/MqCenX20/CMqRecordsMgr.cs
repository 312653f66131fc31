// Stand-in for Census's MqCenX20 COM library: the records manager of a project.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using MqCenInt;
using MqDBTools404;
using MqUtilsNET;
using VNDBUtils;

namespace MqCenX20
{
    [ComImport, Guid("32019109-E076-4281-BDF7-D872D0E401C7")]
    public interface IMqRecordsMgr : _IMqRecordsMgr
    {
    }

    public class CMqRecordsMgr : IMqRecordsMgr, IMqERecordsMgr
    {
        internal CMqProject Project { get; set; }

        private VNDataStore Store
        {
            get { return new VNDataStore(Project.Store); }
        }

        /// <summary>Updates the record (adds one when the ID is 0) from "fieldID=value;…".</summary>
        public bool Update(ref string strRecordInformations, ref int lngRecordID, ref bool blnUrlDecode, bool blnConvertFieldValuesToUTF16ForSave, bool blnOnlyUpdateIfChanged, ref bool blnRecordUpdated)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (string pair in strRecordInformations.Split(';').Where(p => p.Contains("=")))
            {
                string field = pair.Substring(0, pair.IndexOf('='));
                string value = pair.Substring(pair.IndexOf('=') + 1);
                string column = MqCenUtils.IfNull(Store.ExecuteScalar("SELECT [tName] FROM [tblFields] WHERE [nID]=" + MqCenUtils.Quote(field)));
                values[column == "" ? field : column] = blnUrlDecode ? WebUtility.UrlDecode(value) : value;
            }
            lngRecordID = Store.Write(Project.RecordsTable, lngRecordID, values);
            blnRecordUpdated = true;
            return true;
        }

        /// <summary>The record's fields ("f1;f2") as rowset XML.</summary>
        public string GetInfo(ref int lngRecordID, ref string strFieldsName, string strConditionFieldName, object varConditionValue)
        {
            cenDSConnectionReturnEnum mode = cenDSConnectionReturnEnum.cenDSEnsureOpenConnection;
            ADODB.Recordset rs = new ADODB.Recordset();
            rs.Open("SELECT [" + strFieldsName.Replace(";", "], [") + "] FROM [" + Project.RecordsTable + "] WHERE [nID]=" + lngRecordID, Project.Store.GetConnection(ref mode));
            return rs.ToXml();
        }

        public object GetValueOfField(int lngRecordID, string strFieldName)
        {
            return Store.ExecuteScalar("SELECT [" + strFieldName + "] FROM [" + Project.RecordsTable + "] WHERE [nID]=" + lngRecordID);
        }
    }
}
