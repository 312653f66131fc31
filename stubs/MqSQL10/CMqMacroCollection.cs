// Stand-in for Census's MqSQL10 COM library: the named macros of a project (tblMacros of its Def store) and the SQL helper.
using System.Runtime.InteropServices;
using MqDBTools404;
using MqUtilsNET;
using VNDBUtils;

namespace MqSQL10
{
    [ComImport, Guid("E8C8E369-F0AA-11D4-9773-0001032347A0"), CoClass(typeof(CMqMacroCollectionClass))]
    public interface CMqMacroCollection : _CMqMacroCollection
    {
    }

    public class CMqMacroCollectionClass : CMqMacroCollection
    {
        private VNDataStore _def;

        public void Initialize(ref CMqDataStore oDef, ref string strMacrosCodeFolder, ref object oCenApp)
        {
            _def = new VNDataStore(oDef);
        }

        public bool Exists(ref string strMacroName)
        {
            return get_Item(ref strMacroName) != null;
        }

        public CMqMacro get_Item(ref string strMacroName)
        {
            object expression = _def.ExecuteScalar("SELECT [mExpression] FROM [tblMacros] WHERE [tName]=" + MqCenUtils.Quote(strMacroName));
            return expression == null ? null : new CMqMacro(_def, (string)expression);
        }
    }

    /// <summary>A named macro: an SQL expression over the columns of a record.</summary>
    public class CMqMacro
    {
        private readonly VNDataStore _def;
        private readonly string _expression;

        internal CMqMacro(VNDataStore def, string expression)
        {
            _def = def;
            _expression = expression;
        }

        /// <summary>The macro's value for the record.</summary>
        public string GetValue(int lngRecordID)
        {
            return MqCenUtils.IfNull(_def.ExecuteScalar("SELECT " + _expression + " FROM [tblDts] WHERE [nID]=" + lngRecordID));
        }
    }

    public class CMqSQLWhereHelper : MqCenInt.IMqSQLWhereHelper
    {
        public string FormatValue(string strValue, int lngDataType, int lngExecuterProviderType, bool fChoiceFieldsByValue)
        {
            return MqCenUtils.FormatValue(strValue, lngDataType, lngExecuterProviderType, fChoiceFieldsByValue);
        }
    }
}
