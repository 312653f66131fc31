// Stand-in for Census's MqUtilsNET library: the helpers of Census's .NET code.
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using MqDBTools404;

namespace MqUtilsNET
{
    public static class CenUtilsNETConstants
    {
        public const string DATETIME_OUTPUT_FORMAT = "yyyy-MM-dd HH:mm:ss";
    }

    public static class MqCenUtils
    {
        private static object Unwrap(object value)
        {
            return value is ADODB.FieldValue field ? field.Value : value;
        }

        public static string IfNull(object value)
        {
            value = Unwrap(value);
            return value == null || value is DBNull ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static int IfNullL(object value)
        {
            double result;
            return double.TryParse(IfNull(value), NumberStyles.Any, CultureInfo.InvariantCulture, out result) ? (int)result : 0;
        }

        public static string BracketString(string name)
        {
            return "[" + name + "]";
        }

        /// <summary>The value as an SQL literal.</summary>
        public static string Quote(object value)
        {
            return "'" + IfNull(value).Replace("'", "''") + "'";
        }

        public static void CloseRecordsetADO(ADODB.Recordset rs)
        {
            rs.Close();
        }

        public static string FormatString(string format, string[] args)
        {
            return string.Format(format, args);
        }

        /// <summary>The value as an SQL literal of the data type (8 date, 101 time, 109 date-time).</summary>
        public static string FormatValue(string value, int dataType, int providerType, bool choiceFieldsByValue)
        {
            string format = dataType == 8 ? "yyyy-MM-dd" : dataType == 101 ? "HH:mm:ss" : dataType == 109 ? CenUtilsNETConstants.DATETIME_OUTPUT_FORMAT : null;
            return format == null ? Quote(value) : Quote(DateTime.Parse(value).ToString(format, CultureInfo.InvariantCulture));
        }

        public static CMqDataStore GetDataStore(CMqDataStoreCollection stores, cenDataStoreType type)
        {
            Array keys = (Array)stores.Keys();
            return (CMqDataStore)((Array)stores.ItemsArray()).GetValue(Array.IndexOf(keys, (int)type));
        }

        public static int GetNewID(ADODB.Connection connection, string table, string idField)
        {
            object affected;
            ADODB.Recordset rs = connection.Execute("SELECT MAX([" + idField + "]) FROM [" + table + "]", out affected, 0);
            return IfNullL(rs.Fields[0]) + 1;
        }

        public static DateTime MergeDateAndTime(DateTime date, DateTime time)
        {
            return date.Date + time.TimeOfDay;
        }

        public static string URLEncode(string text)
        {
            return WebUtility.UrlEncode(text);
        }
    }

    public static class StringExtensions
    {
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("MqUtilsNET"));

        /// <summary>The text encrypted (AES, base64).</summary>
        public static string Encrypt(this string text)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text ?? ""), new byte[16]));
            }
        }
    }

    public static class PasswordGenerator
    {
        public static string GenerateAlphanumeric()
        {
            return RandomNumberGenerator.GetString("ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789", 12);
        }
    }
}
