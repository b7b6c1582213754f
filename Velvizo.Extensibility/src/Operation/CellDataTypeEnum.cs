/*
 * Cell data types. Declaration order decides how unrelated types sort against each other, so
 * reordering changes sort results.
 */
namespace Velvizo.Extensibility.Operation
{
    public enum CellDataTypeEnum
    {
        DataTypeNone,
        DataTypeBool,
        DataTypeInt,
        DataTypeLong,
        DataTypeDecimal,
        DataTypeDateTime,
        DataTypeTimeSpan,
        DataTypeDouble,
        DataTypeString,
        DataTypeBinary,
        DataTypeError
    }
}
