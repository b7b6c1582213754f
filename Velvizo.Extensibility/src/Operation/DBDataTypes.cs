/*
 * Database column types, numbered from one rather than zero.
 */
namespace Velvizo.Extensibility.Operation
{
    public enum DBDataTypes
    {
        DBTypeString = 1,
        DBTypeBool,
        DBTypeNumeric,
        DBTypeDate,
        DBTypeTime,
        DBTypeInstant,
        DBTypeBinary
    }
}
