/*
 * Date and time functions for the compiled expression tree: each serializable node evaluates its
 * child expressions against the given context and wraps the result in a Cell. Child nodes sit in
 * properties that must be set before Execute runs, and the children are awaited one after another.
 * The clock-based nodes ignore their context. DateCombine and DateDatePiece check for a null date,
 * while DateAge, DateDay and DateDayOfWeek cast their input without checking.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Extensibility.Operation;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
namespace Velvizo.Execution.Compiling.Deployment.Library {
  [Serializable] internal sealed class DateAge : ICompiledExpression {
    private ICompiledExpression dateBorn; private ICompiledExpression dateToday;
    public ICompiledExpression DateBorn {
      [MethodImpl(MethodImplOptions.NoInlining)] get => dateBorn;
      [MethodImpl(MethodImplOptions.NoInlining)] set => dateBorn = value; }
    public ICompiledExpression DateToday {
      [MethodImpl(MethodImplOptions.NoInlining)] get => dateToday;
      [MethodImpl(MethodImplOptions.NoInlining)] set => dateToday = value; }
    [MethodImpl(MethodImplOptions.NoInlining)] public async Task<Cell> Execute(IExecutionContext context) {
      // The birth date is awaited before today's date, so any side effects of the two child
      // expressions happen in that order.
      DateTime birth = (DateTime)await DateBorn.Execute(context); DateTime today = (DateTime)await DateToday.Execute(context);
      // The year difference is one too high when this year's birthday is still ahead. For a 15
      // June birth and a 1 March today that are 24 years apart, shifting today back 24 years lands
      // before the birthday, so the result is 23. The comparison includes the time of day. A 29
      // February birth counts from 1 March in non-leap years, because AddYears turns 29 February
      // into 28 February.
      int age = today.Year - birth.Year; if (birth > today.AddYears(-age)) age--; return (Cell)(int?)age; }
    [MethodImpl(MethodImplOptions.NoInlining)] public DateAge() {} }
  [Serializable] internal sealed class DateClientTimezoneOffset : ICompiledExpression {
    [MethodImpl(MethodImplOptions.NoInlining)] public Task<Cell> Execute(IExecutionContext context) {
      // The document check runs first, so the offset is read only after that call returns.
      context.VerifyHasDocument("CURRENT_CLIENT_TIMEZONE_OFFSET"); return Task.FromResult<Cell>((Cell)(int?)context.TimezoneOffset); }
    [MethodImpl(MethodImplOptions.NoInlining)] public DateClientTimezoneOffset() {} }
  [Serializable] internal sealed class DateCombine : ICompiledExpression {
    private ICompiledExpression dateTerm; private ICompiledExpression timeTerm;
    public ICompiledExpression DateTerm {
      [MethodImpl(MethodImplOptions.NoInlining)] get => dateTerm;
      [MethodImpl(MethodImplOptions.NoInlining)] set => dateTerm = value; }
    public ICompiledExpression TimeTerm {
      [MethodImpl(MethodImplOptions.NoInlining)] get => timeTerm;
      [MethodImpl(MethodImplOptions.NoInlining)] set => timeTerm = value; }
    [MethodImpl(MethodImplOptions.NoInlining)] public async Task<Cell> Execute(IExecutionContext context) {
      Cell date = await DateTerm.Execute(context); Cell time = await TimeTerm.Execute(context);
      // A null time returns the date unchanged, including any time part it already had.
      if (date == null) return new Cell(); if (time == null) return date;
      // From a DateTime time term only its clock fields are used; its date part is discarded.
      if (time.Type == CellDataTypeEnum.DataTypeDateTime) {
        var d = (DateTime)date; var t = (DateTime)time;
        return (Cell)(DateTime?)new DateTime(d.Year,d.Month,d.Day,t.Hour,t.Minute,t.Second,t.Millisecond); }
      var d2 = (DateTime)date; var t2 = (TimeSpan)time;
      // TimeSpan.Hours is only the hours component, so a span of 1 day 2 hours gives 02:00.
      // Negative components make the DateTime constructor throw. Ticks below a millisecond are
      // dropped.
      return (Cell)(DateTime?)new DateTime(d2.Year,d2.Month,d2.Day,t2.Hours,t2.Minutes,t2.Seconds,t2.Milliseconds); }
    [MethodImpl(MethodImplOptions.NoInlining)] public DateCombine() {} }
  [Serializable] internal sealed class DateCurrentDate : ICompiledExpression {
    [MethodImpl(MethodImplOptions.NoInlining)] public Task<Cell> Execute(IExecutionContext context) {
      // DateTime.Today is the local date at midnight.
      return Task.FromResult<Cell>((Cell)(DateTime?)DateTime.Today); }
    [MethodImpl(MethodImplOptions.NoInlining)] public DateCurrentDate() {} }
  [Serializable] internal sealed class DateCurrentDatetime : ICompiledExpression {
    [MethodImpl(MethodImplOptions.NoInlining)] public Task<Cell> Execute(IExecutionContext context) {
      return Task.FromResult<Cell>((Cell)(DateTime?)DateTime.Now); }
    [MethodImpl(MethodImplOptions.NoInlining)] public DateCurrentDatetime() {} }
  [Serializable] internal sealed class DateCurrentDatetimeUTC : ICompiledExpression {
    [MethodImpl(MethodImplOptions.NoInlining)] public Task<Cell> Execute(IExecutionContext context) {
      return Task.FromResult<Cell>((Cell)(DateTime?)DateTime.UtcNow); }
    [MethodImpl(MethodImplOptions.NoInlining)] public DateCurrentDatetimeUTC() {} }
  [Serializable] internal sealed class DateCurrentDateUTC : ICompiledExpression {
    [MethodImpl(MethodImplOptions.NoInlining)] public Task<Cell> Execute(IExecutionContext context) {
      // Rebuilding from year, month and day drops the time of day. The result has Kind Unspecified
      // rather than Utc.
      DateTime d = DateTime.UtcNow; return Task.FromResult<Cell>((Cell)(DateTime?)new DateTime(d.Year,d.Month,d.Day)); }
    [MethodImpl(MethodImplOptions.NoInlining)] public DateCurrentDateUTC() {} }

  [Serializable] internal sealed class DateDatePiece : ICompiledExpression {
    private ICompiledExpression date;
    public ICompiledExpression Date {
      [MethodImpl(MethodImplOptions.NoInlining)] get => date;
      [MethodImpl(MethodImplOptions.NoInlining)] set => date = value; }
    [MethodImpl(MethodImplOptions.NoInlining)] public async Task<Cell> Execute(IExecutionContext context) {
      // DateTime.Date zeroes the time of day and keeps the Kind.
      Cell d = await Date.Execute(context); return d == null ? new Cell() : (Cell)((DateTime?)((DateTime)d).Date); }
    [MethodImpl(MethodImplOptions.NoInlining)] public DateDatePiece() {} }
  [Serializable] internal sealed class DateDay : ICompiledExpression {
    private ICompiledExpression valueExpression;
    public ICompiledExpression Value {
      [MethodImpl(MethodImplOptions.NoInlining)] get => valueExpression;
      [MethodImpl(MethodImplOptions.NoInlining)] set => valueExpression = value; }
    [MethodImpl(MethodImplOptions.NoInlining)] public async Task<Cell> Execute(IExecutionContext context) {
      // The day of the month ranges from 1 to 31.
      var d = (DateTime)await Value.Execute(context); return (Cell)(int?)d.Day; }
    [MethodImpl(MethodImplOptions.NoInlining)] public DateDay() {} }
  [Serializable] internal sealed class DateDayOfWeek : ICompiledExpression {
    private ICompiledExpression valueExpression;
    public ICompiledExpression Value {
      [MethodImpl(MethodImplOptions.NoInlining)] get => valueExpression;
      [MethodImpl(MethodImplOptions.NoInlining)] set => valueExpression = value; }
    [MethodImpl(MethodImplOptions.NoInlining)] public async Task<Cell> Execute(IExecutionContext context) {
      // The numbers follow the DayOfWeek enum, where Sunday is 0 and Saturday is 6.
      var d = (DateTime)await Value.Execute(context); return (Cell)(int?)(int)d.DayOfWeek; }
    [MethodImpl(MethodImplOptions.NoInlining)] public DateDayOfWeek() {} }
}
