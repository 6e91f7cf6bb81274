/*
 * Reads typed values from a single DataRow and substitutes a default whenever the row, the column
 * or the value is absent. Every typed getter goes through GetObject, which calls GetIsNull first.
 * A null row, an unknown column name and DBNull therefore all read as null before any conversion
 * is tried. Most getters also catch conversion failures and return the type's default. The row
 * comes from a constructor or the Row property, and the DataSet constructor takes the first row of
 * the first table.
 */
using System;
using System.Data;

namespace Telrino.Data
{
    internal class DataRowReader
    {
        private DataRow _dr;

        public DataRowReader()
        {
        }

        public DataRowReader(DataRow dr)
        {
            _dr = dr;
        }

        public DataRowReader(DataSet ds)
        {
            // When the set is null or has no tables or no rows, _dr stays null and every getter
            // returns its default.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                _dr = ds.Tables[0].Rows[0];
            }
        }

        public DataRow Row
        {
            get { return _dr; }
            set { _dr = value; }
        }

        public string GetString(string column)
        {
            var obj = GetObject(column);
            return obj == null ? string.Empty : obj.ToString();
        }

        public int GetInt(string column, int defaultValue)
        {
            // The null check runs first, so a missing or DBNull column yields defaultValue instead
            // of the 0 the one-argument overload returns. A value that fails conversion still
            // yields 0.
            return GetIsNull(column) ? defaultValue : GetInt(column);
        }

        public int GetInt(string column)
        {
            try
            {
                object o = GetObject(column);
                // Convert.ToInt32 turns text such as "12" into 12. Text such as "abc" throws
                // FormatException, and the catch returns 0.
                return (o == null ? 0 : Convert.ToInt32(o));
            }
            catch
            {
                return 0;
            }
        }

        public int? GetNullableInt(string column)
        {
            try
            {
                // Reading _dr directly is safe here because GetIsNull has already screened a null
                // row, an unknown column and DBNull. A conversion failure is written to the event
                // log and becomes null.
                return (GetIsNull(column) ? (int?)null : Convert.ToInt32(_dr[column]));
            }
            catch (Exception ex)
            {
                Telrino.Classes.Logger.TelrinoLog.WriteEventLogOnly(ex);
                return null;
            }
        }

        public bool GetBool(string column)
        {
            try
            {
                object o = GetObject(column);
                return (o == null ? false : Convert.ToBoolean(o));
            }
            catch
            {
                return false;
            }
        }

        public double GetDouble(string column)
        {
            try
            {
                object o = GetObject(column);
                return (o == null ? 0.0 : Convert.ToDouble(o));
            }
            catch
            {
                return 0.0;
            }
        }

        public DateTime GetDateTime(string column)
        {
            try
            {
                object o = GetObject(column);
                return (o == null ? DateTime.MinValue : Convert.ToDateTime(o));
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        public Nullable<DateTime> GetNullableDateTime(string column)
        {
            try
            {
                object o = GetObject(column);
                return (o == null ? (DateTime?)null : (DateTime?)Convert.ToDateTime(o));
            }
            catch
            {
                // A value that fails conversion yields DateTime.MinValue, not null.
                return DateTime.MinValue;
            }
        }

        public byte[] GetByteArray(string column)
        {
            try
            {
                object o = GetObject(column);
                // This is a direct cast, not a conversion, so any value that is not a byte[]
                // throws InvalidCastException and null is returned.
                return (o == null ? null : (byte[])o);
            }
            catch
            {
                return null;
            }
        }

        public ulong GetULong(string column)
        {
            try
            {
                object o = GetObject(column);
                return (o == null ? (ulong)0 : (ulong)Convert.ToUInt64(o));
            }
            catch
            {
                return (ulong)0;
            }
        }

        public bool GetIsNull(string column)
        {
            // The order of the checks matters: the row check guards the Table access, and the
            // Contains check keeps the indexer from throwing on an unknown column.
            return _dr == null || !_dr.Table.Columns.Contains(column) || _dr[column] == DBNull.Value;
        }

        private object GetObject(string column)
        {
            return (GetIsNull(column) ? null : _dr[column]);
        }


        public bool Contains(string column)
        {
            // Unlike GetIsNull, this requires a row to be set, because _dr is dereferenced without
            // a check.
            return _dr.Table.Columns.Contains(column);
        }
    }
}
