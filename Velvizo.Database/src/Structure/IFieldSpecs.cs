/*
 * Column definition covering data type, length, decimals, nullability and autonumbering with its
 * start value, plus copy, validation and the two comparisons IsEqual and IsSameType.
 */
using Velvizo.Extensibility.Operation;


namespace Velvizo.Database.Structure
{
  public interface IFieldSpecs : IDatabaseMember
  {
    DBDataTypes DataType { get; set; }
    int MaxLength { get; set; }
    int Decimals { get; set; }
    bool AllowNulls { get; set; }
    bool AutoNumber { get; set; }
    int AutonumberStart { get; set; }
    bool IsEqual(IFieldSpecs other);		// para efeitos de comparação das especificações futuras com as actuais
    bool IsSameType(IFieldSpecs other);
    bool IsValid(out string errorMessage);
    IFieldSpecs GetCopy();
  }
}
