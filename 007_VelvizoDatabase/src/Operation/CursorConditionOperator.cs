namespace Velvizo.Database.Operation
{
  /// <summary>
  /// Comparison used in cursor conditions; Different means not equal and Like is pattern match.
  /// </summary>
  public enum CursorConditionOperator
  {
    Lower,
    LowerOrEqual,
    Equal,
    EqualOrHigher,
    Higher,
    Different,
    Like
  }
}
