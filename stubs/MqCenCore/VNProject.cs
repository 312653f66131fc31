// Stand-in for Census's MqCenCore library: a project, its records and field definitions.
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MqCenX20;
using MqUtilsNET;
using VNDBUtils;

namespace MqCenCore
{
    public class VNProject
    {
        public enum ProjTemplate
        {
            Assets = 15,
            eAssets = Assets,
            Actions = 16,
            eActions = Actions,
            Purchases = 17
        }

        internal VNProject(MqCensusSessionCore session, CMqProject project)
        {
            Session = session;
            MqProject = project;
        }

        public MqCensusSessionCore Session { get; private set; }

        public CMqProject MqProject { get; private set; }

        public DtsRecordCollection Records
        {
            get { return new DtsRecordCollection(this); }
        }

        public DtsFieldCollection Fields
        {
            get { return new DtsFieldCollection(this); }
        }

        /// <summary>Action and CMGroups are the Assets database, LaborDB the Purchases one, users Census.db; the others the project's own.</summary>
        public VNDataStore DataStore(VNDataStore.DataStoreType type)
        {
            switch (type)
            {
                case VNDataStore.DataStoreType.Action:
                case VNDataStore.DataStoreType.CMGroups:
                    return Session.Projects.Get(ProjTemplate.Assets).DataStore(VNDataStore.DataStoreType.Dts);
                case VNDataStore.DataStoreType.LaborDB:
                    return Session.Projects.Get(ProjTemplate.Purchases).DataStore(VNDataStore.DataStoreType.Dts);
                case VNDataStore.DataStoreType.users:
                    return Session.DataStore(type);
                default:
                    return new VNDataStore(MqProject.Store) { Session = Session };
            }
        }

        public DataSet ExecuteQuery(SQLStatementBuilder sql)
        {
            return DataStore(VNDataStore.DataStoreType.Dts).ExecuteQuery(sql);
        }

        public void Close()
        {
        }
    }

    public class DtsRecordCollection
    {
        private readonly VNProject _project;

        internal DtsRecordCollection(VNProject project)
        {
            _project = project;
        }

        public void Update(int recordID, FieldValueCollection values)
        {
            _project.DataStore(VNDataStore.DataStoreType.Dts).Write(_project.MqProject.RecordsTable, recordID, values.ByName());
        }

        public void Update(int[] recordIDs, FieldValueCollection values)
        {
            foreach (int recordID in recordIDs)
            {
                Update(recordID, values);
            }
        }

        /// <summary>Adds a record; returns its ID.</summary>
        public int Create(FieldValueCollection values)
        {
            return _project.DataStore(VNDataStore.DataStoreType.Dts).Write(_project.MqProject.RecordsTable, 0, values.ByName());
        }

        /// <summary>The record, or null where there is none.</summary>
        public DtsRecord GetRecord(int recordID)
        {
            DtsRecord record = new DtsRecord(_project.Session, _project, recordID);
            return record.Row == null ? null : record;
        }
    }

    public class DtsFieldCollection
    {
        private readonly VNProject _project;

        internal DtsFieldCollection(VNProject project)
        {
            _project = project;
        }

        /// <summary>The project's definition (tblFields) of the field with that ID, or null.</summary>
        public Field GetField(Field field)
        {
            object name = _project.DataStore(VNDataStore.DataStoreType.Dts).ExecuteScalar("SELECT [tName] FROM [tblFields] WHERE [nID]=" + field.ID);
            return name == null ? null : new DtsFieldDef(field.ID, (string)name);
        }
    }

    public class DtsRecord
    {
        private readonly VNProject _project;
        private readonly int _recordID;
        private DataRow _row;

        public DtsRecord(MqCensusSessionCore session, VNProject project, int recordID)
        {
            _project = project;
            _recordID = recordID;
        }

        internal DataRow Row
        {
            get
            {
                if (_row == null)
                {
                    DataTable table = _project.DataStore(VNDataStore.DataStoreType.Dts).ExecuteQuery("SELECT * FROM [" + _project.MqProject.RecordsTable + "] WHERE [nID]=" + _recordID).Tables[0];
                    _row = table.Rows.Count > 0 ? table.Rows[0] : null;
                }
                return _row;
            }
        }

        /// <summary>The value of the column, or null.</summary>
        internal object Value(string name)
        {
            return Row != null && Row.Table.Columns.Contains(name) ? Row[name] : null;
        }

        public object GetFieldValue(DtsFieldDef field)
        {
            return Value(field.Name);
        }

        public int GetFieldValueL(DtsFieldDef field)
        {
            return MqCenUtils.IfNullL(Value(field.Name));
        }

        public string GetFieldValueS(DtsFieldDef field)
        {
            return MqCenUtils.IfNull(Value(field.Name));
        }

        public FieldValueCollection GetFieldValues(int[] fieldIDs)
        {
            FieldValueCollection values = new FieldValueCollection(_project);
            foreach (int fieldID in fieldIDs)
            {
                DtsFieldDef field = (DtsFieldDef)_project.Fields.GetField(new Field(fieldID));
                if (field != null)
                {
                    values.Add(field, Value(field.Name));
                }
            }
            return values;
        }
    }

    public class FieldValueCollection
    {
        private readonly List<KeyValuePair<DtsFieldDef, object>> _values = new List<KeyValuePair<DtsFieldDef, object>>();

        public FieldValueCollection(VNProject project)
        {
        }

        public int Count
        {
            get { return _values.Count; }
        }

        public void Add(DtsFieldDef field, object value)
        {
            _values.Add(new KeyValuePair<DtsFieldDef, object>(field, value));
        }

        private object Value(DtsFieldDef field)
        {
            return _values.Where(v => v.Key.ID == field.ID).Select(v => v.Value).FirstOrDefault();
        }

        public int GetValueL(DtsFieldDef field)
        {
            return MqCenUtils.IfNullL(Value(field));
        }

        public string GetValueS(DtsFieldDef field)
        {
            return MqCenUtils.IfNull(Value(field));
        }

        public string ToStringIDs()
        {
            return string.Join(";", _values.Select(v => v.Key.ID + "=" + MqCenUtils.IfNull(v.Value)));
        }

        internal Dictionary<string, object> ByName()
        {
            Dictionary<string, object> byName = new Dictionary<string, object>();
            foreach (KeyValuePair<DtsFieldDef, object> value in _values)
            {
                byName[value.Key.Name] = value.Value;
            }
            return byName;
        }
    }
}
