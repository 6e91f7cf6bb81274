/*
 * Turns the first table of a DataSet into a lazily built sequence of T objects, copying each
 * column into the public property of the same name through reflection. DBNull becomes null or the
 * type's default, and DateTimeOffset values bound for DateTime properties become local time. A
 * column that cannot be set is logged and skipped rather than failing the row.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Data;
using Telrino.Classes.Logger;

namespace Telrino.Data {
    public abstract partial class DatabaseCore {
        /// <summary>
        /// Nothing runs until the result is enumerated, and each enumeration reads the rows again.
        /// A null DataSet, a DataSet with no tables or a table with no rows yields nothing.
        /// </summary>
        protected IEnumerable<T> CastDataSet<T>(DataSet ds) where T : new() {
            PropertyInfo[] properties = typeof(T).GetProperties();
            if (ds != null && ds.Tables.Count > 0) {
                DataRowCollection rows = ds.Tables[0].Rows;
                if (rows.Count > 0) {
                    DataColumnCollection columns = ds.Tables[0].Columns;

                    foreach (DataRow row in rows) {
                        T item = new T();
                        foreach (DataColumn column in columns) {
                            try {
                                // Matching is exact and case-sensitive; a column with no matching
                                // property is ignored.
                                var property = properties.SingleOrDefault(p => p.Name == column.ColumnName);
                                if (property != null) {
                                    var value = row[column];
                                    object castValue = null;
                                    Type propType = property.PropertyType;

                                    if (value is DBNull) {
                                        if (propType == typeof(string)) {
                                            castValue = null;
                                        }
                                        else {
                                            // For value types this is the default, such as 0 for
                                            // int, and for int? it is null. Any other reference
                                            // type needs a parameterless constructor, or the throw
                                            // is caught below.
                                            castValue = Activator.CreateInstance(propType);
                                        }
                                    }
                                    else if (propType == typeof(DateTime) && value.GetType() == typeof(DateTimeOffset)) {
                                        // The same instant as this machine's local time; the
                                        // rows come unconverted, each with its own offset.
                                        castValue = ((DateTimeOffset)value).LocalDateTime;
                                    }
                                    else {
                                        castValue = value;
                                    }
                                    // A type mismatch, such as a bigint column into an int
                                    // property, makes SetValue throw, and the property keeps its
                                    // default.
                                    property.SetValue(item, castValue, null);
                                }
                            }
                            catch (Exception ex) {
                                TelrinoLog.WriteEventLogOnly(string.Format("Unable to map column: {0}", column.ColumnName), ex);
                            }
                        }
                        yield return item;
                    }
                }
            }
        }
    }
}
