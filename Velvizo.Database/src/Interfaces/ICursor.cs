/*
 * Contract for a row cursor made by IConnection.CreateCursor, with sync and async forms of Open
 * and Next, and column reads by ordinal or through Value with a data type.
 */
using System;
using System.Threading.Tasks;


using Velvizo.Database.Operation;
using Velvizo.Extensibility.Operation;


namespace Velvizo.Database.Interfaces
{
  public interface ICursor : IDisposable
  {
    CursorSpecs Specs { get; }
    void Open();
    Task OpenAsync();
    bool Next();
    Task<bool> NextAsync();
    void Close();
    bool IsNull(int column);
    void Read(int column, out bool value);
    void Read(int column, out int value);
    void Read(int column, out long value);
    void Read(int column, out decimal value);
    void Read(int column, out string value);
    void Read(int column, out DateTime value);
    void Read(int column, out TimeSpan value);
    void Read(int column, out double value);
    void Read(int column, out byte[] value);
    /// <summary>
    /// Each value type has a nullable overload, while string and byte[] are reference types and so
    /// have one form only; every overload returns its value through an out parameter.
    /// </summary>
    void Read(int column, out bool? value);
    void Read(int column, out int? value);
    void Read(int column, out long? value);
    void Read(int column, out decimal? value);
    void Read(int column, out DateTime? value);
    void Read(int column, out TimeSpan? value);
    void Read(int column, out double? value);
    int GetValueOrdinal(string columnName);
    Cell Value(int columnIndex, DBDataTypes dataType);
  }
}
