using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library;

/// <summary>
/// Adds a number of days to a date.
/// </summary>
[Serializable]
internal sealed class DateAddDays:
  ICompiledExpression
  {
  #region Properties

  /// <summary>
  /// Gets or sets the value of the expression to evaluate.
  /// </summary>
  public ICompiledExpression Value
    {
    get;
    set;
    }

  /// <summary>
  /// Gets or sets the number of days to add.
  /// </summary>
  public ICompiledExpression Days
    {
    get;
    set;
    }

  #endregion Properties

  #region Methods

  /// <summary>
  /// Executes the expression.
  /// </summary>
  /// <param name="context">The execution context.</param>
  public async Task<Cell> Execute(IExecutionContext context)
    {
    DateTime date = (DateTime)await Value.Execute(context);
    // Days is read as a double, so fractions add partial days: 1.5 adds 36 hours.
    double step = (double)await Days.Execute(context);
    // AddDays throws ArgumentOutOfRangeException when the result falls outside DateTime's range;
    // negative steps move the date back.
    date = date.AddDays(step);
    return date;
    }

  #endregion Methods
  }
