/*
 * Property-only marker attributes; SqliteSqlBuilder skips properties tagged MigrationIgnore.
 */
using System;


namespace Dalrotix.Common.Data
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class MigrationIgnore : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SchemaCatalogIgnore : Attribute
    {
    }
}
