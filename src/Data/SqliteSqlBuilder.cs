/*
 * Turns a type's public instance properties, read by reflection, into SQLite statement text: a
 * column list, INSERT variants, a multi-row INSERT with inlined literals, REPLACE, UPDATE and
 * CREATE TABLE. Every builder drops properties flagged by IgnoreProperty, unwraps Nullable<T> and
 * keeps only string, DateTime, numeric, bool and enum columns; most also drop Id. Most builders
 * keep finished text in the static SqlStatements dictionary, keyed by a format constant plus the
 * type name, so reflection runs once per type until Clear. Parameterised statements name values
 * @PropertyName for the caller to bind, while BulkInsert inlines values through
 * AppendInsertValueByType.
 */
using Dalrotix.Common.Utilities.Data;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using System.Text;
using Dalrotix.Common.Extensions;
using Dalrotix.Common.Utilities;
using static Dalrotix.Common.Utilities.ObjectPools;
using System.Globalization;

namespace Dalrotix.Common.Data
{
    public class SqliteSqlBuilder
    {
        /// <summary>
        /// Statement cache shared by every caching builder. Keys look like "Insert:Order" and
        /// values are complete SQL text. Each builder checks it before reflecting and adds to it
        /// after building.
        /// </summary>
        private static Dictionary<string, string> SqlStatements = new Dictionary<string, string>();

        public const string Id = "Id";
        /// <summary>
        /// The {0} in each key format is replaced by the type's short Name, so two types with the
        /// same name in different namespaces share one cache entry.
        /// </summary>
        public const string ReplaceKey = "Replace:{0}";
        public const string InsertKey = "Insert:{0}";
        public const string PreparedInsertKey = "PreparedInsert:{0}";
        public const string PreparedWebsiteAuditCrawlIdInsertKey = "PreparedInsert:{0}-{1}";
        public const string InsertWithIdKey = "InsertWithId:{0}";
        public const string UpdateKey = "Update:{0}";
        public const string UpdateWithIdKey = "UpdateWithId:{0}";

        /// <summary>
        /// Swaps in an empty dictionary rather than clearing the existing one, so the next call to
        /// each caching builder reflects over the type again and re-caches.
        /// </summary>
        public static void Clear()
        {
            SqlStatements = new Dictionary<string, string>();
        }

        /// <summary>
        /// Returns true on the first MigrationIgnore or ObsoleteAttribute found; any other
        /// attribute leaves the property eligible.
        /// </summary>
        public static bool IgnoreProperty(PropertyInfo propertyInfo)
        {
            var attrs = propertyInfo.GetCustomAttributes(true);

            foreach (var attrType in attrs)
            {
                if (attrType is MigrationIgnore)
                {
                    return true;
                }
                if (attrType is ObsoleteAttribute)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns only comma-separated column names with a trailing space, with no SELECT keyword
        /// and no caching; for Name (string), Count (int) and Tags (List&lt;string&gt;) the result
        /// is "Name,Count ". At least one column must qualify, because the last character is
        /// overwritten.
        /// </summary>
        public static string Select<T>()
        {
            // We want to select all of the fields that are valid properties to end up an Sqlite DB table.
            var type = typeof(T);

            var sb = new StringBuilder();

            var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);

            foreach (var propertyInfo in properties)
            {
                if (propertyInfo.Name == Id)
                    continue;
                if (IgnoreProperty(propertyInfo))
                    continue;

                var propertyType = propertyInfo.PropertyType;

                // An int? property is treated as int here, so nullable columns pass the same type
                // filter as their plain forms.
                if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    propertyType = propertyType.GetGenericArguments()[0];
                }

                // Enums are caught by BaseType == typeof(Enum), since a concrete enum type never
                // equals typeof(Enum). Guid, byte[], collections and nested objects fall through
                // and get no column.
                if (propertyType == typeof(string) || propertyType == typeof(DateTime) || propertyType == typeof(int) ||
                    propertyType == typeof(long) || propertyType == typeof(double) || propertyType == typeof(decimal) ||
                    propertyType == typeof(float) || propertyType == typeof(Enum) || propertyType.BaseType == typeof(Enum) ||
                    propertyType == typeof(bool))
                {
                    // Each name carries a trailing comma, and the final one is overwritten with a
                    // space rather than removed, e.g. "A,B," becomes "A,B ".
                    sb.Append($"{propertyInfo.Name},");
                }
            }

            // make the final char a SPACE
            sb[^1] = ' ';

            // return the query;
            return sb.ToString();
        }

        /// <summary>
        /// Builds the same INSERT as Insert but appends SELECT last_insert_rowid(), so one
        /// execution both inserts and returns the new row's Id. Its cache key uses a literal
        /// "InsertWithRowId:" prefix rather than one of the key constants.
        /// </summary>
        public static string InsertWithRowId<T>()
        {
            var type = typeof(T);
            //need to cache this key for reuse since doing it after String.format will always generate a new string due to the concatenation of the objectname
            var cacheKey = string.Intern(string.Format("InsertWithRowId:{0}", type.Name));
            // On a hit the cached text is returned without touching reflection or the pooled
            // builders.
            if (SqlStatements.TryGetValue(cacheKey, out var value))
            {
                return string.Intern(value);
            }
           

            // Both pooled builders go back to the pool in the finally block, including when
            // reflection or the final-character overwrite throws.
            var sbProps = StringBuilderPool.Get();
            var sbValues = StringBuilderPool.Get();
            try
            {
                var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);

                foreach (var propertyInfo in properties)
                {
                    if (propertyInfo.Name == Id)
                        continue;
                    if (IgnoreProperty(propertyInfo))
                        continue;

                    var propertyType = propertyInfo.PropertyType;

                    if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                    {
                        propertyType = propertyType.GetGenericArguments()[0];
                    }

                    if (propertyType == typeof(string) || propertyType == typeof(DateTime) || propertyType == typeof(int) ||
                        propertyType == typeof(long) || propertyType == typeof(double) || propertyType == typeof(decimal) ||
                        propertyType == typeof(float) || propertyType == typeof(Enum) || propertyType.BaseType == typeof(Enum) ||
                        propertyType == typeof(bool))
                    {
                        sbProps.Append($"{propertyInfo.Name},");
                        sbValues.Append($"@{propertyInfo.Name},");
                    }
                }

                // make the final char a SPACE
                sbProps[^1] = ' ';
                // The values list must line up with the props list; both get exactly one entry per
                // kept property, in the same order.
                sbValues[^1] = ' ';

                // return the query;
                var val = $"INSERT INTO {type.Name}({sbProps}) VALUES ({sbValues});SELECT last_insert_rowid();";
                // For a type Order with Name and Total, this caches "INSERT INTO Order(Name,Total
                // ) VALUES (@Name,@Total );SELECT last_insert_rowid();". The table name is not
                // quoted here.
                SqlStatements.Add(string.Intern(cacheKey), val);

                return val;
            }
            finally
            {
                StringBuilderPool.Return(sbProps);
                StringBuilderPool.Return(sbValues);
            }
        }

        /// <summary>
        /// Builds a parameterised single-row INSERT that omits Id, leaving the key for the database
        /// to assign.
        /// </summary>
        public static string Insert<T>()
        {
            var type = typeof(T);
            //need to cache this key for reuse since doing it after String.format will always generate a new string due to the concatenation of the objectname
            var cacheKey = string.Intern(string.Format(InsertKey, type.Name));

            // Parameter names equal property names, so a caller can bind values straight from an
            // instance of T.
            if (SqlStatements.TryGetValue(cacheKey, out var value))
            {
                return string.Intern(value);
            }

            var sbProps = StringBuilderPool.Get();
            var sbValues = StringBuilderPool.Get();
            try
            {
                var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);

                foreach (var propertyInfo in properties)
                {
                    if (propertyInfo.Name == Id)
                        continue;
                    if (IgnoreProperty(propertyInfo))
                        continue;

                    var propertyType = propertyInfo.PropertyType;

                    if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                    {
                        propertyType = propertyType.GetGenericArguments()[0];
                    }

                    if (propertyType == typeof(string) || propertyType == typeof(DateTime) || propertyType == typeof(int) ||
                        propertyType == typeof(long) || propertyType == typeof(double) || propertyType == typeof(decimal) ||
                        propertyType == typeof(float) || propertyType == typeof(Enum) || propertyType.BaseType == typeof(Enum) ||
                        propertyType == typeof(bool))
                    {
                        sbProps.Append($"{propertyInfo.Name},");
                        sbValues.Append($"@{propertyInfo.Name},");
                    }
                }

                // make the final char a SPACE
                sbProps[^1] = ' ';
                sbValues[^1] = ' ';

                // return the query;
                var queryResult = $"INSERT INTO {type.Name}({sbProps}) VALUES ({sbValues});";
                // Cached under "Insert:{TypeName}"; later calls for the same T return this exact
                // text.
                SqlStatements.Add(string.Intern(cacheKey), queryResult);

                return queryResult;
            }
            finally
            {
                StringBuilderPool.Return(sbProps);
                StringBuilderPool.Return(sbValues);
            }
        }

        /// <summary>
        /// Uses the type's short name as the table name and delegates to the overload below.
        /// </summary>
        public static string BulkInsert<T>(IEnumerable<T> items, 
            bool includeObjectTypeAsString = false)
        {
            var type = typeof(T);

            return BulkInsert(type.Name, type, items, includeObjectTypeAsString);
        }        

        /// <summary>
        /// Produces one INSERT with every item's values written as SQL literals rather than
        /// parameters. It is never cached, because both the column list and the values depend on
        /// the items. It returns null when the batch is empty or when no column has any non-null
        /// value.
        /// </summary>
        public static string BulkInsert<T>(string tableName, Type type, IEnumerable<T> items, 
            bool includeObjectTypeAsString = false)
        {
            // Materialises the sequence once, because it is walked once per candidate column and
            // again to write rows.
            var itemArray = items.ToImmutableArray();
            if (!itemArray.HasItems())
                return null;

            var sbProps = StringBuilderPool.Get();
            var sbQuery = StringBuilderPool.Get();
            try
            {
                var propertyCollection = new List<PropertyInfoType>();
                var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);

                foreach (var propertyInfo in properties)
                {
                    if (propertyInfo.Name.Equals(Id, StringComparison.Ordinal))
                        continue;
                    if (IgnoreProperty(propertyInfo))
                        continue;

                    var propertyType = propertyInfo.PropertyType;

                    if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                    {
                        propertyType = propertyType.GetGenericArguments()[0];
                    }

                    // With includeObjectTypeAsString, object-typed properties are also kept, and
                    // their values are later written as quoted ToString text.
                    if (propertyType == typeof(string) || propertyType == typeof(DateTime) || propertyType == typeof(int) ||
                        propertyType == typeof(long) || propertyType == typeof(double) || propertyType == typeof(decimal) ||
                        propertyType == typeof(float) || propertyType == typeof(Enum) || propertyType.BaseType == typeof(Enum) ||
                        propertyType == typeof(bool) || 
                        // objects get stored as strings
                        (includeObjectTypeAsString && propertyType == typeof(object)))
                    {
                        // Skip all NULLs - we need to find at least 1 thing in this item with a value
                        var atLeastOneNonNullValue = false;
                        // A column is kept only if at least one item has a non-null value. If
                        // every item's Notes is null, Notes is left out and the database default
                        // applies. Non-nullable value types are boxed and never null, so they are
                        // always kept.
                        foreach (var item in itemArray)
                        {
                            var propValue = FastReflection.GetPropertyValue(item, propertyInfo);
                            if (propValue == null)
                                continue;

                            atLeastOneNonNullValue = true;
                            break;
                        }

                        if (!atLeastOneNonNullValue)
                            continue;

                        propertyCollection.Add(new PropertyInfoType
                        {
                            Type = propertyType,
                            PropertyInfo = propertyInfo
                        });

                        sbProps.Append(propertyInfo.Name);
                        sbProps.Append(',');
                    }
                }

                // nothing to insert when every eligible property is null in every item
                if (propertyCollection.Count == 0)
                    return null;

                // remove the last ","
                sbProps[^1] = ' ';

                // No trailing semicolon is added, so the caller must terminate or join the
                // statement.
                sbQuery.Append($"INSERT INTO {tableName}({sbProps})");
                sbQuery.Append(" VALUES ");

                // The getters come back in propertyCollection order, so getters[i] reads column i
                // and lines up with propertyCollection[i].
                var getters = FastReflection.GetPropertyGetters(propertyCollection.Select(p => p.PropertyInfo).ToArray());

                // Each item becomes "(v1,v2)," with NULL for a missing value. Two items give
                // "VALUES ('a',1.5),('it''s',NULL) " after the final comma becomes a space.
                foreach (var item in itemArray)
                {
                    sbQuery.Append('(');
                    for (var i = 0; i < propertyCollection.Count; i++)
                    {
                        if (i > 0)
                            sbQuery.Append(',');

                        // A column kept for one item can still be null in another, which is why
                        // NULL is written here too.
                        var propValue = getters[i](item);
                        if (propValue == null)
                        {
                            sbQuery.Append("NULL");
                        }
                        else
                        {
                            AppendInsertValueByType(sbQuery, propertyCollection[i], propValue);
                        }
                    }
                    sbQuery.Append(')');
                    sbQuery.Append(',');
                }

                sbProps.Clear();
                propertyCollection.Clear();

                // change the final "," to a space
                sbQuery[^1] = ' ';

                // The string is produced before the finally block hands the builders back to the
                // pool.
                return sbQuery.ToString();
            }
            finally
            {
                StringBuilderPool.Return(sbProps);
                StringBuilderPool.Return(sbQuery);
            }
        }

        /// <summary>
        /// Builds a parameterised INSERT over every eligible column, regardless of values, so the
        /// same text can be prepared once and executed for many rows.
        /// </summary>
        public static string BulkPreparedInsert<T>(bool includeObjectTypeAsString = false)
        {
            var type = typeof(T);
            // The ":object" suffix keeps the two includeObjectTypeAsString variants apart in the
            // cache, e.g. "PreparedInsert:Order" versus "PreparedInsert:Order:object".
            var cacheKey = string.Intern(string.Format(PreparedInsertKey, includeObjectTypeAsString ? type.Name + ":object" : type.Name));

            // if we have cached the query statement already, then use it.
            if (SqlStatements.TryGetValue(cacheKey, out var value))
            {
                return string.Intern(value);
            }

            var sbProps = StringBuilderPool.Get();
            var sbValues = StringBuilderPool.Get();
            var sbFull = StringBuilderPool.Get();

            try
            {
                var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public).AsSpan();
                var count = 0;

                foreach (var propertyInfo in properties)
                {
                    if (propertyInfo.Name.Equals(Id, StringComparison.Ordinal))
                        continue;
                    if (IgnoreProperty(propertyInfo))
                        continue;

                    var propertyType = propertyInfo.PropertyType;

                    if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                    {
                        propertyType = propertyType.GetGenericArguments()[0];
                    }

                    if (propertyType == typeof(string) || propertyType == typeof(DateTime) || propertyType == typeof(int) ||
                        propertyType == typeof(long) || propertyType == typeof(double) || propertyType == typeof(decimal) ||
                        propertyType == typeof(float) || propertyType == typeof(Enum) || propertyType.BaseType == typeof(Enum) ||
                        propertyType == typeof(bool) ||
                        // objects get stored as strings
                        (includeObjectTypeAsString && propertyType == typeof(object)))
                    {
                        // Separators go before every entry except the first, so there is no
                        // trailing comma to fix up. With no qualifying columns the text is "INSERT
                        // INTO T() VALUES ()" and nothing throws.
                        if (count > 0)
                        {
                            sbProps.Append(',');
                            sbValues.Append(',');
                        }
                        sbProps.Append(propertyInfo.Name);
                        sbValues.Append('@');
                        sbValues.Append(propertyInfo.Name);
                        count++;
                    }
                }

                // return the query - use pooled StringBuilder for final construction
                sbFull.Append("INSERT INTO ");
                // The table name is unquoted and no semicolon is appended.
                sbFull.Append(type.Name);
                sbFull.Append('(');
                sbFull.Append(sbProps);
                sbFull.Append(") VALUES (");
                sbFull.Append(sbValues);
                sbFull.Append(')');

                // Clear sub-StringBuilders before converting to string
                sbProps.Clear();
                sbValues.Clear();

                var queryResult = sbFull.ToString();
                // Cached under the suffixed key so later calls with the same flag skip reflection.
                SqlStatements.Add(string.Intern(cacheKey), queryResult);
                sbFull.Clear();

                return queryResult;
            }
            finally
            {
                StringBuilderPool.Return(sbProps);
                StringBuilderPool.Return(sbValues);
                StringBuilderPool.Return(sbFull);
            }
        }

        /// <summary>
        /// Writes one non-null value as a SQLite literal, choosing the form from the property's
        /// Nullable-unwrapped type rather than from the value's runtime type. BulkInsert writes
        /// NULL itself before calling here, but this method also writes NULL for null, NaN or
        /// empty-string values.
        /// </summary>
        public static void AppendInsertValueByType(StringBuilder sql, PropertyInfoType propertyItem, object value)
        {
            var propertyType = propertyItem.Type;
            if (propertyType == typeof(int))
            {
                // The invariant culture keeps digits free of culture-specific formatting.
                sql.AppendFormat(CultureInfo.InvariantCulture, "{0}", value);
                return;
            }
            if (propertyType == typeof(long))
            {
                sql.AppendFormat(CultureInfo.InvariantCulture, "{0}", value);
                return;
            }

            if (propertyType == typeof(double))
            {
                // NaN has no SQL literal and becomes NULL. The invariant culture keeps the decimal
                // point as '.', so 1.5 never appears as "1,5".
                var doubleVal = (double)value;
                if (double.IsNaN(doubleVal))
                {
                    sql.Append("NULL");
                    return;
                }
                sql.Append(doubleVal.ToString(CultureInfo.InvariantCulture));
                return;
            }

            if (propertyType == typeof(decimal))
            {
                sql.Append(((decimal)value).ToString(CultureInfo.InvariantCulture));
                return;
            }
            if (propertyType == typeof(float))
            {
                var floatVal = (float)value;
                if (float.IsNaN(floatVal))
                {
                    sql.Append("NULL");
                    return;
                }
                sql.Append(floatVal.ToString(CultureInfo.InvariantCulture));
                return;
            }

            if (propertyType == typeof(bool))
            {
                // SQLite has no boolean type, so true and false are stored as 1 and 0.
                sql.Append((bool)value ? 1 : 0);
                return;
            }

            if (propertyType == typeof(Enum) || propertyType.BaseType == typeof(Enum))
            {
                // Unboxing to int works only when the enum's underlying type is int, and the enum
                // is stored as its number, not its name.
                var enumValue = (int) value;
                sql.Append(enumValue.ToString(CultureInfo.InvariantCulture));
                return;
            }

            if (propertyType == typeof(DateTime))
            {
                try
                {
                    sql.Append('\'');
                    // Fractional seconds and DateTimeKind are dropped, and the quoted text sorts
                    // in time order.
                    sql.Append(((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                    sql.Append('\'');
                }
                catch
                {
                    sql.Append("NULL");
                }
                return;
            }

            if (value == null)
            {
                sql.Append("NULL");
                return;
            }

            // Strings, and any other type reaching here such as object or Guid, are written
            // through ToString. An empty result is stored as NULL, not as ''.
            var stringVal = value.ToString();
            if (string.IsNullOrEmpty(stringVal))
            {
                sql.Append("NULL");
                return;
            }

            //else dealing with strings and default for an object not explicitly coded as handleable (Guid, object, etc).
            sql.Append('\'');
            // Doubling single quotes keeps the literal intact: it's becomes 'it''s'.
            sql.Append(stringVal.Replace("'", "''"));
            sql.Append('\'');
        }

        /// <summary>
        /// Builds a parameterised REPLACE INTO without Id, with the table name in single quotes. It
        /// uses plain StringBuilders rather than the pool, and caches under "Replace:{TypeName}".
        /// </summary>
        public static string Replace<T>()
        {
            var type = typeof(T);
            //need to cache this key for reuse
            var cacheKey = string.Intern(string.Format(ReplaceKey, type.Name));
            if (SqlStatements.TryGetValue(cacheKey, out var value))
            {
                return  string.Intern(value);
            }

            var sbProps = new StringBuilder();
            var sbValues = new StringBuilder();

            var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);

            foreach (var propertyInfo in properties)
            {
                if (propertyInfo.Name.Equals(Id, StringComparison.Ordinal))
                    continue;
                if (IgnoreProperty(propertyInfo))
                    continue;

                var propertyType = propertyInfo.PropertyType;

                if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    propertyType = propertyType.GetGenericArguments()[0];
                }

                if (propertyType == typeof(string) || propertyType == typeof(DateTime) || propertyType == typeof(int) ||
                    propertyType == typeof(long) || propertyType == typeof(double) || propertyType == typeof(decimal) ||
                    propertyType == typeof(float) || propertyType == typeof(Enum) || propertyType.BaseType == typeof(Enum) ||
                    propertyType == typeof(bool))
                {
                    sbProps.Append(propertyInfo.Name);
                    sbProps.Append(",");
                    sbValues.Append("@");
                    sbValues.Append(propertyInfo.Name);
                    sbValues.Append(",");
                }
            }

            // remove the last ","
            sbProps[^1] = ' ';
            sbValues[^1] = ' ';

            // return the query
            var queryResult = $"REPLACE INTO \'{type.Name}\' ({sbProps.ToString()}) VALUES ({sbValues.ToString()});";
            // For Order with Name and Total, this caches "REPLACE INTO 'Order' (Name,Total )
            // VALUES (@Name,@Total );".
            SqlStatements.Add(string.Intern(cacheKey), queryResult);

            return queryResult;
        }

        public static string Update<T>(List<string>? excludeFields = null)
        {
            var type = typeof(T);

            //need to cache this key for reuse
            var cacheKey = string.Format(UpdateKey, type.Name);
            // The cache is used only when there are no exclusions, since excluded columns change
            // the text. Update<Order>(["Total"]) rebuilds on every call and never touches the
            // cache.
            if (!excludeFields.HasItems() && SqlStatements.TryGetValue(cacheKey, out var value))
            {
                return value;
            }

            var sb = new StringBuilder();
            sb.Append($"UPDATE '{type.Name}' SET ");

            if (excludeFields == null)
                excludeFields = new List<string>();

            var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);

            foreach (var propertyInfo in properties)
            {
                if (propertyInfo.Name.Equals(Id, StringComparison.Ordinal))
                    continue;
                if (IgnoreProperty(propertyInfo))
                    continue;
                // Exclusion names must match property names exactly, including case.
                if (excludeFields.Contains(propertyInfo.Name, StringComparer.Ordinal))
                    continue;

                var propertyType = propertyInfo.PropertyType;

                if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    propertyType = propertyType.GetGenericArguments()[0];
                }

                if (propertyType == typeof(string) || propertyType == typeof(DateTime) || propertyType == typeof(int) ||
                    propertyType == typeof(long) || propertyType == typeof(double) || propertyType == typeof(decimal) ||
                    propertyType == typeof(float) || propertyType == typeof(Enum) || propertyType.BaseType == typeof(Enum) ||
                    propertyType == typeof(bool))
                {
                    // e.g. 
                    // ContentLength = @ContentLength,
                    // ContentType = @ContentType,
                    // etc.

                    sb.Append($"{propertyInfo.Name} = @{propertyInfo.Name},");
                }
            }

            // make the final char a SPACE
            sb[^1] = ' ';

            // The output reads "UPDATE 'Order' SET Name = @Name,Total = @Total  WHERE Id = @Id",
            // with a double space left by the overwritten comma.
            sb.Append(" WHERE Id = @Id");

            // return the query
            var queryResult = sb.ToString();

            // The ContainsKey check avoids a duplicate-key exception from Add if the same key was
            // stored after the first lookup.
            if (!excludeFields.HasItems() && !SqlStatements.ContainsKey(cacheKey))
            {
                SqlStatements.Add(cacheKey, queryResult);
            }
            
            return queryResult;
        }

        /// <summary>
        /// Like Insert but keeps Id among the columns, so the caller supplies the key value
        /// explicitly; the table name is quoted.
        /// </summary>
        public static string InsertWithId<T>()
        {
            var type = typeof(T);
            //need to cache this key for reuse
            var cacheKey = string.Intern(string.Format(InsertWithIdKey, type.Name));
            if (SqlStatements.TryGetValue(cacheKey, out var value))
            {
                return string.Intern(value);
            }

            var sbProps = StringBuilderPool.Get();
            var sbValues = StringBuilderPool.Get();
            try
            {
                var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);

                foreach (var propertyInfo in properties)
                {
                    // No Id check here, unlike Insert, so an Id property of a supported type
                    // becomes both a column and an @Id parameter.
                    if (IgnoreProperty(propertyInfo))
                        continue;

                    var propertyType = propertyInfo.PropertyType;

                    if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                    {
                        propertyType = propertyType.GetGenericArguments()[0];
                    }

                    if (propertyType == typeof(string) || propertyType == typeof(DateTime) || propertyType == typeof(int) ||
                        propertyType == typeof(long) || propertyType == typeof(double) || propertyType == typeof(decimal) ||
                        propertyType == typeof(float) || propertyType == typeof(Enum) || propertyType.BaseType == typeof(Enum) ||
                        propertyType == typeof(bool))
                    {
                        sbProps.Append(propertyInfo.Name);
                        sbProps.Append(',');
                        sbValues.Append('@');
                        sbValues.Append(propertyInfo.Name);
                        sbValues.Append(',');
                    }
                }

                // remove the last ","
                sbProps[^1] = ' ';
                sbValues[^1] = ' ';

                // return the query
                var queryResult = $"INSERT INTO \'{type.Name}\' ({sbProps}) VALUES ({sbValues});";
                SqlStatements.Add(string.Intern(cacheKey), queryResult);

                return queryResult;
            }
            finally
            {
                StringBuilderPool.Return(sbProps);
                StringBuilderPool.Return(sbValues);
            }
        }

        public static string UpdateWithId<T>(List<string>? excludeFields = null)
        {
            var type = typeof(T);

            //need to cache this key for reuse since doing it after String.format will always generate a new string due to the concatenation of the objectname
            var cacheKey = string.Format(UpdateWithIdKey, type.Name);
            // As in Update, the cache is consulted and filled only when excludeFields is null or
            // empty.
            if (!excludeFields.HasItems() && SqlStatements.TryGetValue(cacheKey, out var value))
            {
                return value;
            }

            var sb = StringBuilderPool.Get();
            try
            {
                sb.Append($"UPDATE '{type.Name}' SET ");

                if (excludeFields == null)
                    excludeFields = new List<string>();
                
                var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);

                foreach (var propertyInfo in properties)
                {
                    // Ignored properties are dropped before the exclusion list is checked.
                    if (IgnoreProperty(propertyInfo))
                        continue;
                    // List<string>.Contains uses default string equality, which is ordinal and
                    // case-sensitive.
                    if (excludeFields.Contains(propertyInfo.Name))
                        continue;

                    var propertyType = propertyInfo.PropertyType;

                    if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                    {
                        propertyType = propertyType.GetGenericArguments()[0];
                    }

                    if (propertyType == typeof(string) || propertyType == typeof(DateTime) || propertyType == typeof(int) ||
                        propertyType == typeof(long) || propertyType == typeof(double) || propertyType == typeof(decimal) ||
                        propertyType == typeof(float) || propertyType == typeof(Enum) || propertyType.BaseType == typeof(Enum) ||
                        propertyType == typeof(bool))
                    {
                        // e.g. 
                        // ContentLength = @ContentLength,
                        // ContentType = @ContentType,
                        // etc.

                        sb.Append(propertyInfo.Name);
                        sb.Append(' ');
                        sb.Append('=');
                        sb.Append(' ');
                        sb.Append('@');
                        sb.Append(propertyInfo.Name);
                        sb.Append(',');
                    }
                }

                // make the final char a SPACE
                sb[^1] = ' ';

                sb.Append(" WHERE Id = @Id");

                // return the query
                var queryResult = sb.ToString();
                // Stored without a ContainsKey check, so Add throws if this key was cached after
                // the lookup above.
                if (!excludeFields.HasItems())
                {
                    SqlStatements.Add(cacheKey, queryResult);
                }
                return queryResult;
            }
            finally
            {
                StringBuilderPool.Return(sb);
            }
        }

        /// <summary>
        /// Builds CREATE TABLE text with Id as the first column and the remaining properties mapped
        /// to SQLite type names. It is not cached.
        /// </summary>
        public static string CreateTable<T>()
        {
            var type = typeof(T);
            var sb = StringBuilderPool.Get();
            try
            {
                sb.AppendLine($"CREATE TABLE '{type.Name}' (");
                // Any Id property on the type is skipped below, so this line is the only Id
                // column.
                sb.AppendLine("'Id' INTEGER PRIMARY KEY AUTOINCREMENT,");

                var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);

                foreach (var propertyInfo in properties)
                {
                    if (propertyInfo.Name.Equals(Id, StringComparison.Ordinal))
                        continue;
                    if (IgnoreProperty(propertyInfo))
                        continue;

                    var propertyType = propertyInfo.PropertyType;

                    if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                    {
                        propertyType = propertyType.GetGenericArguments()[0];
                    }

                    // Mapping: string to TEXT, DateTime to DATETIME, double/decimal/float to REAL,
                    // and int/long/enum/bool to INTEGER. Any other type is left out silently.
                    if (propertyType == typeof(string))
                    {
                        sb.Append($"'{propertyInfo.Name}'\tTEXT,");
                    }
                    else if (propertyType == typeof(DateTime))
                    {
                        sb.Append($"'{propertyInfo.Name}'\tDATETIME,");
                    }
                    else if (propertyType == typeof(double) || propertyType == typeof(decimal) || propertyType == typeof(float))
                    {
                        sb.Append($"'{propertyInfo.Name}'\tREAL,");
                    }
                    else if (propertyType == typeof(int) || propertyType == typeof(long) || propertyType == typeof(Enum) ||
                        propertyType.BaseType == typeof(Enum) || propertyType == typeof(bool))
                    {
                        sb.Append($"'{propertyInfo.Name}'\tINTEGER,");
                    }
                }

                // remove the last ","
                sb[^1] = ' ';
                sb.Append(')');

                return sb.ToString();
            }
            finally
            {
                StringBuilderPool.Return(sb);
            }
        }

        /// <summary>
        /// Same column mapping as CreateTable, but no Id column is added and no primary key is
        /// declared, so an Id property appears as an ordinary column of its own type.
        /// </summary>
        public static string CreateTableWithNoAutoIncrement<T>()
        {
            var type = typeof(T);
            var sb = StringBuilderPool.Get();
            try
            {
                sb.AppendLine($"CREATE TABLE '{type.Name}' (");
                var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);

                foreach (var propertyInfo in properties)
                {
                    var propertyType = propertyInfo.PropertyType;
                    // Ignored properties are skipped here too, but there is no Id skip.
                    if (IgnoreProperty(propertyInfo))
                        continue;

                    if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                    {
                        propertyType = propertyType.GetGenericArguments()[0];
                    }

                    if (propertyType == typeof(string))
                    {
                        sb.Append($"'{propertyInfo.Name}'\tTEXT,");
                    }
                    else if (propertyType == typeof(DateTime))
                    {
                        sb.Append($"'{propertyInfo.Name}'\tDATETIME,");
                    }
                    else if (propertyType == typeof(double) || propertyType == typeof(decimal) || propertyType == typeof(float))
                    {
                        sb.Append($"'{propertyInfo.Name}'\tREAL,");
                    }
                    else if (propertyType == typeof(int) || propertyType == typeof(long) || propertyType == typeof(Enum) ||
                        propertyType.BaseType == typeof(Enum) || propertyType == typeof(bool))
                    {
                        sb.Append($"'{propertyInfo.Name}'\tINTEGER,");
                    }
                }
                // remove the last ","
                sb[^1] = ' ';
                sb.Append(')');

                return sb.ToString();
            }
            finally
            {
                StringBuilderPool.Return(sb);
            }
        }

        /// <summary>
        /// Pairs a property with its Nullable-unwrapped type, so AppendInsertValueByType formats an
        /// int? value as int without unwrapping it again.
        /// </summary>
        public class PropertyInfoType
        {
            public PropertyInfo PropertyInfo { get; set; }
            public Type Type { get; set; }
        }
    }
}
