using System;
using System.Data;
using System.Data.SqlClient;
using Telrino.Classes;

namespace Telrino.Data {
    public abstract partial class DatabaseCore {
        protected static class NullableSqlParameter {

            /// <summary>
            /// Converts an empty string value to a DBNull on SQLPARAM creation.
            /// </summary>
            public static SqlParameter Create(string parameterName, string nullableValue) {
                // Null and empty both become DBNull. Whitespace is sent unchanged.
                if (nullableValue == null || nullableValue.Length <= 0) {
                    return new SqlParameter(parameterName, DBNull.Value);
                }
                return new SqlParameter(parameterName, nullableValue);
            }

            /// <summary>
            /// Converts an 0 string value to a DBNull on SQLPARAM creation for int return.
            /// </summary>
            public static SqlParameter Create(string parameterName, int nullableValue) {
                // Zero and negative values become DBNull, so a real 0 cannot be sent with this
                // overload.
                if (nullableValue <= 0) {
                    return new SqlParameter(parameterName, DBNull.Value);
                }
                return new SqlParameter(parameterName, nullableValue);
            }

            /// <summary>
            /// Converts an 0 string value to a DBNull on SQLPARAM creation for int? return.
            /// </summary>
            public static SqlParameter Create(string parameterName, int? nullableValue) {
                return Create(parameterName, nullableValue, false);
            }

            /// <summary>
            /// Converts an 0 string value to a DBNull on SQLPARAM creation for int? return.
            /// </summary>
            public static SqlParameter Create(string parameterName, int? nullableValue, bool allowZero) {
                // With allowZero, only a missing value becomes DBNull. Without it, zero and
                // negative values become DBNull too.
                if (allowZero) {
                    if (!nullableValue.HasValue) {
                        return new SqlParameter(parameterName, DBNull.Value);
                    }
                    return new SqlParameter(parameterName, nullableValue.Value);
                }

                
                if (!nullableValue.HasValue || (nullableValue.Value <= 0)) {
                    return new SqlParameter(parameterName, DBNull.Value);
                }
                return new SqlParameter(parameterName, nullableValue.Value);
            }

            /// <summary>
            /// Converts an 0 string value to a DBNull on SQLPARAM creation for double return.
            /// </summary>
            public static SqlParameter Create(string parameterName, double nullableValue) {
                // Goes to the overload that types the value as Real, not Money.
                return Create(parameterName, nullableValue, false);
            }

            /// <summary>
            /// Converts an null double value to a DBNull on SQLPARAM creation for double? return.
            /// </summary>
            public static SqlParameter Create(string parameterName, double? nullableValue) {
                // "!(x > 0)" also treats NaN as null, together with zero and negatives.
                if (!nullableValue.HasValue || !(nullableValue.Value > 0)) {
                    return new SqlParameter(parameterName, DBNull.Value);
                }
                return new SqlParameter(parameterName, nullableValue);
            }

            /// <summary>
            /// Converts an 0 string value to a DBNull on SQLPARAM creation for double? return.
            /// Supports converting off real values to money.
            /// </summary>
            public static SqlParameter Create(string parameterName, double nullableValue, bool isMoney) {
                SqlParameter param;
                if (isMoney) {
                    param = new SqlParameter(parameterName, System.Data.SqlDbType.Money);
                }
                else {
                    param = new SqlParameter(parameterName, System.Data.SqlDbType.Real);
                }
                // Zero, negative values and NaN become DBNull, both for Money and for Real.
                if (nullableValue > 0) {
                    param.Value = nullableValue;
                }
                else {
                    param.Value = DBNull.Value;

                }
                return param;
            }

            /// <summary>
            /// Converts an 0 string value to a DBNull on SQLPARAM creation.
            /// </summary>
            public static SqlParameter Create(string parameterName, ulong nullableValue) {
                // An unsigned value can only be 0 here, so only 0 becomes DBNull.
                if (nullableValue <= 0) {
                    return new SqlParameter(parameterName, DBNull.Value);
                }
                return new SqlParameter(parameterName, (decimal)nullableValue);
            }

            /// <summary>
            /// Converts an 0 string value to a DBNull on SQLPARAM creation for DateTime return.
            /// </summary>
            public static SqlParameter Create(string parameterName, DateTime nullableValue, bool dateOnly = false) {
                SqlParameter param;
                // MinValue marks "no date". Full dates are sent as DateTimeOffset, while dateOnly
                // keeps the plain DateTime typed as Date.
                if (nullableValue != DateTime.MinValue) {
                    if (dateOnly) {
                        param = new SqlParameter(parameterName, System.Data.SqlDbType.Date);
                        param.Value = nullableValue;
                    }
                    else {
                        param = new SqlParameter(parameterName, DateTimeHelper.ToDateTimeOffset(nullableValue));
                    }
                }
                else {
                    param = new SqlParameter(parameterName, DBNull.Value);
                }
                return param;
            }

            /// <summary>
            /// Converts an 0 string value to a DBNull on SQLPARAM creation for DateTime? return.
            /// </summary>
            public static SqlParameter Create(string parameterName, DateTime? nullableValue, bool allowMin = true, bool dateOnly = false ) {
                SqlParameter param;

                // With the default allowMin, a MinValue still reaches the DateTime overload, which
                // turns it into DBNull anyway.
                if (nullableValue.HasValue && (nullableValue.Value != DateTime.MinValue || allowMin)) {
                    param = Create(parameterName, nullableValue.Value, dateOnly);
                }
                else {
                    param = new SqlParameter(parameterName, DBNull.Value);
                }

                return param;
            }



            /// <summary>
            /// Converts an image value to a byte array on SQLPARAM creation.
            /// </summary>
            public static SqlParameter Create(string parameterName, byte[] nullableValue) {
                SqlParameter param = new SqlParameter(parameterName, System.Data.SqlDbType.Image);
                // A null or empty array is stored as DBNull, not as an empty binary value.
                if (nullableValue != null && nullableValue.Length > 0) {
                    param.Value = nullableValue;
                }
                else {
                    param.Value = DBNull.Value;
                }
                return param;
            }

            /// <summary>
            /// Converts an null bool value to a DBNull on SQLPARAM creation for bool? return.
            /// </summary>
            public static SqlParameter Create(string parameterName, bool? nullableValue) {
                if (!nullableValue.HasValue) {
                    return new SqlParameter(parameterName, DBNull.Value);
                }
                return new SqlParameter(parameterName, nullableValue.Value);
            }

        }
    }
}
