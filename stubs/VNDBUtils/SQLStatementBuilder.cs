// Stand-in for Census's VNDBUtils library: builds a SELECT statement.
using System.Collections.Generic;

namespace VNDBUtils
{
    public class SQLStatementBuilder
    {
        private string _select = "";
        private readonly List<string> _conditions = new List<string>();

        public void Select(string[] fields, string table)
        {
            _select = "SELECT [" + string.Join("], [", fields) + "] FROM [" + table + "]";
        }

        public void Select(string field, string table)
        {
            Select(new string[] { field }, table);
        }

        public void AddINCondition(string field, int[] values)
        {
            _conditions.Add("[" + field + "] IN (" + string.Join(",", values) + ")");
        }

        public void AddEqualCondition(DtsFieldDef field, int value)
        {
            _conditions.Add("[" + field.Name + "]=" + value);
        }

        public void AddNotEqualCondition(DtsFieldDef field, int value)
        {
            _conditions.Add("([" + field.Name + "]<>" + value + " OR [" + field.Name + "] IS NULL)");
        }

        public override string ToString()
        {
            return _conditions.Count == 0 ? _select : _select + " WHERE " + string.Join(" AND ", _conditions);
        }
    }
}
