using System;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Net.Mail;

namespace HealthLevel.Utilities
{
    /// <summary>Conversions of database values that never throw on null or "", and the platform enums.</summary>
    public static class Helper
    {
        public enum HLDataType { HLText, HLDate, HLList, HLSearchList, HLDuration, HLBusinessParameter, HLSingleValueReport, Duration }

        public enum BinType { Dynamic }

        public enum SqlDataType { NVARCHAR, INT }

        public enum SortOrder { ASC, DESC }

        private static bool isEmpty(object value)
        {
            return ConvertToString(value) == "";
        }

        public static int ConvertToInt32(object value)
        {
            return isEmpty(value) ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        /// <summary>"" for null and DBNull.</summary>
        public static string ConvertToString(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>True for Y, 1 or true, in any case.</summary>
        public static bool ConvertToBool(object value)
        {
            string text = ConvertToString(value).Trim();
            return text == "1" || text.Equals("Y", StringComparison.OrdinalIgnoreCase) || text.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public static DateTime ConvertToDateTime(object value)
        {
            return isEmpty(value) ? DateTime.MinValue : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
        }

        public static Guid ConvertToGuid(object value)
        {
            Guid guid;
            return Guid.TryParse(ConvertToString(value), out guid) ? guid : Guid.Empty;
        }

        /// <summary>Parses a name or number, or the value of another enum, by its text.</summary>
        public static T EnumParse<T>(object value, bool ignoreCase = false) where T : struct, Enum
        {
            return Enum.Parse<T>(ConvertToString(value), ignoreCase);
        }

        /// <summary>The rows of the first table.</summary>
        public static DataRowCollection GetDataSetRows(DataSet dataSet)
        {
            return dataSet.Tables[0].Rows;
        }

        /// <summary>The value of the column, null for DBNull.</summary>
        public static object GetDataRowFieldValue(DataRow row, string column)
        {
            return row[column] is DBNull ? null : row[column];
        }
    }

    public static class TracerHelper
    {
        public static void Info(string message, string module, string method)
        {
            Trace.TraceInformation("{0}.{1}: {2}", module, method, message);
        }

        public static void Error(string message, string module, string method)
        {
            Trace.TraceError("{0}.{1}: {2}", module, method, message);
        }
    }

    public static class ErrorHandler
    {
        /// <summary>The mail server and addresses of critical e-mails, set by the caller.</summary>
        public static string SmtpHost;
        public static int SmtpPort = 25;
        public static string MailFrom;
        public static string MailTo;

        public static void AppHandleError(Exception ex, string message)
        {
            Trace.TraceError("{0}: {1}", message, ex);
        }

        /// <summary>A send that fails is traced, never thrown.</summary>
        public static void SendCriticalEmail(string subject, string body)
        {
            try
            {
                using (SmtpClient client = new SmtpClient(SmtpHost, SmtpPort))
                {
                    client.Send(MailFrom, MailTo, subject, body);
                }
            }
            catch (Exception ex)
            {
                AppHandleError(ex, "Sending critical e-mail '" + subject + "' failed");
            }
        }
    }
}
