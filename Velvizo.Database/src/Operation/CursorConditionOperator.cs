namespace Velvizo.Database.Operation
{
  /// <summary>
  /// Comparison used in cursor conditions; Different means not equal and Like is pattern match.
  /// BeginWith, EndWith and Contains match text at the start, at the end or anywhere.
  /// </summary>
  public enum CursorConditionOperator
  {
    Lower,
    LowerOrEqual,
    Equal,
    EqualOrHigher,
    Higher,
    Different,
    Like,
    BeginWith,
    EndWith,
    Contains
  }
}
