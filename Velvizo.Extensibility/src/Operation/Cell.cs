/*
 * Wraps one typed value, such as a bool, number, date, time span, string or byte array, in an
 * immutable cell, and converts it to and from text, CLR types and other cells. Text leaves through
 * ToText: the invariant culture gives a fixed stored form that FromStoredString parses back, and
 * the current culture gives the display form. Most conversions out of a cell pass through the
 * decimal operator, so bool, int, long and double share its handling of None, strings and dates.
 * Equality and ordering go to CellComparer. Arithmetic picks a result kind with ResultType and
 * runs the matching long, decimal or double lambda in Calculate.
 */
using System;
using System.Globalization;
using System.Text;

namespace Velvizo.Extensibility.Operation
{
    /// <summary>
    /// Immutable value of the language and of the database layer: a typed box for one of the kinds
    /// of CellDataTypeEnum. Equality, order and hashing follow CellComparer, so null and None are
    /// equal, and numbers compare by value across kinds. Conversions out of a cell convert the
    /// value, with invariant text for strings; strings and binaries convert through UTF-8.
    /// </summary>
    [Serializable]
    public sealed class Cell : IComparable<Cell>, IComparable, IEquatable<Cell>
    {
        /// <summary>
        /// ToText compares the provider it gets with this instance by reference to choose the
        /// stored date format.
        /// </summary>
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        /// <summary>
        /// Uppercase F drops trailing zeros, so 12:30:00.5 is written as "…T12:30:00.5" and a whole
        /// second gets no fraction.
        /// </summary>
        private const string StoredDateFormat = "yyyy-MM-ddTHH:mm:ss.FFFFFFF";

        private readonly CellDataTypeEnum _type;
        /// <summary>
        /// Boxed value whose CLR type matches _type; it is null only for None, as every constructor
        /// and conversion operator here keeps.
        /// </summary>
        private readonly object _value;

        public Cell() { _type = CellDataTypeEnum.DataTypeNone; }
        public Cell(bool value) : this(CellDataTypeEnum.DataTypeBool, value) { }
        /// <summary>
        /// A null string gives None rather than a String cell holding null.
        /// </summary>
        public Cell(string value) : this(value == null ? CellDataTypeEnum.DataTypeNone : CellDataTypeEnum.DataTypeString, value) { }
        /// <summary>
        /// Does not check that value matches type; only the members below call it, each with a
        /// matching pair.
        /// </summary>
        private Cell(CellDataTypeEnum type, object value)
        {
            _type = type;
            _value = value;
        }

        public CellDataTypeEnum Type => _type;

        public bool IsNumeric =>
            _type == CellDataTypeEnum.DataTypeInt || _type == CellDataTypeEnum.DataTypeLong ||
            _type == CellDataTypeEnum.DataTypeDecimal || _type == CellDataTypeEnum.DataTypeDouble;

        public bool IsNone() => _type == CellDataTypeEnum.DataTypeNone;

        /// <summary>The value as the provider parameters take it; null for None.</summary>
        public object BoxedValue() => _value;

        /// <summary>
        /// Turns a missing cell into None so the arithmetic and conversion code can read _type
        /// without a null check.
        /// </summary>
        public static Cell NonNull(Cell value) => value ?? new Cell();

        /// <summary>Asserts that a default branch is only reached by the expected value.</summary>
        public static void CheckExpectedValue<T>(T expected, T actual)
        {
            // Uses object.Equals, so two nulls match and boxed value types compare by value.
            if (!Equals(expected, actual))
            {
                throw new InvalidOperationException(string.Format("Expected value {0}, found {1}.", expected, actual));
            }
        }

        #region Text forms
        /// <summary>The culture-independent text of a value; "" for null and None.</summary>
        public static string ToStoredString(Cell value)
        {
            // A null reference gives "" just as a None cell does, so the two cannot be told apart
            // in stored text.
            if (value == null) { return ""; }
            return value.ToText(Invariant);
        }

        /// <summary>The text of a value as a user reads it in the current culture.</summary>
        public static string ToLocaleString(Cell value)
        {
            if (value == null) { return ""; }
            // Differs from the stored text only where ToText uses the culture: dates take the
            // culture's default pattern and numbers its separators.
            return value.ToText(CultureInfo.CurrentCulture);
        }

        public static Cell FromStoredString(CellDataTypeEnum type, string text)
        {
            // Parses text of the given kind back into a cell; bad text surfaces as FormatException
            // or OverflowException from the parse methods.
            switch (type)
            {
                // The text is ignored for None.
                case CellDataTypeEnum.DataTypeNone: return new Cell();
                case CellDataTypeEnum.DataTypeBool: return bool.Parse(text);
                case CellDataTypeEnum.DataTypeInt:
                    int i;
                    // Int text too large for int, such as "3000000000", falls back to a long and
                    // yields a Long cell instead of throwing.
                    if (int.TryParse(text, NumberStyles.Integer, Invariant, out i)) { return i; }
                    return long.Parse(text, NumberStyles.Integer, Invariant);
                case CellDataTypeEnum.DataTypeLong: return long.Parse(text, NumberStyles.Integer, Invariant);
                case CellDataTypeEnum.DataTypeDecimal: return decimal.Parse(text, NumberStyles.Number, Invariant);
                case CellDataTypeEnum.DataTypeDouble: return double.Parse(text, NumberStyles.Float, Invariant);
                // With DateTimeStyles.None the stored form, which has no offset, parses to a
                // DateTime whose Kind is Unspecified.
                case CellDataTypeEnum.DataTypeDateTime: return DateTime.Parse(text, Invariant, DateTimeStyles.None);
                case CellDataTypeEnum.DataTypeTimeSpan: return TimeSpan.Parse(text, Invariant);
                // Binary text is read as Base64, so any other text throws FormatException.
                case CellDataTypeEnum.DataTypeBinary: return Convert.FromBase64String(text);
                // String and any other kind keep the text as it is; a null text yields None
                // through the string conversion.
                default: return text;
            }
        }

        /// <summary>
        /// Shared by every text conversion; strings, binaries and time spans ignore the culture.
        /// </summary>
        private string ToText(IFormatProvider culture)
        {
            switch (_type)
            {
                case CellDataTypeEnum.DataTypeNone: return "";
                case CellDataTypeEnum.DataTypeString: return (string)_value;
                case CellDataTypeEnum.DataTypeBinary: return Encoding.UTF8.GetString((byte[])_value);
                case CellDataTypeEnum.DataTypeDateTime:
                    // Only the Invariant instance itself selects the stored pattern; any other
                    // provider gets its own default date pattern.
                    return culture == Invariant ? ((DateTime)_value).ToString(StoredDateFormat, Invariant) : ((DateTime)_value).ToString(culture);
                // "c" is the same in every culture, for example 1.02:03:04 for one day, two hours,
                // three minutes and four seconds.
                case CellDataTypeEnum.DataTypeTimeSpan: return ((TimeSpan)_value).ToString("c", Invariant);
                // "R" writes enough digits that double.Parse returns the same value.
                case CellDataTypeEnum.DataTypeDouble: return ((double)_value).ToString("R", culture);
                // Bool, int, long and decimal; bool gives "True" or "False", which bool.Parse
                // accepts back.
                default: return Convert.ToString(_value, culture);
            }
        }

        /// <summary>
        /// Debuggers and string concatenation show the current culture's form, not the stored one.
        /// </summary>
        public override string ToString() => ToLocaleString(this);
        #endregion

        #region Conversions into a cell
        /// <summary>
        /// Null nullable values become None, so no cell of another kind carries a null value.
        /// </summary>
        public static implicit operator Cell(bool? value) => value.HasValue ? new Cell(CellDataTypeEnum.DataTypeBool, value.Value) : new Cell();
        public static implicit operator Cell(int? value) => value.HasValue ? new Cell(CellDataTypeEnum.DataTypeInt, value.Value) : new Cell();
        public static implicit operator Cell(long? value) => value.HasValue ? new Cell(CellDataTypeEnum.DataTypeLong, value.Value) : new Cell();
        public static implicit operator Cell(decimal? value) => value.HasValue ? new Cell(CellDataTypeEnum.DataTypeDecimal, value.Value) : new Cell();
        public static implicit operator Cell(double? value) => value.HasValue ? new Cell(CellDataTypeEnum.DataTypeDouble, value.Value) : new Cell();
        public static implicit operator Cell(DateTime? value) => value.HasValue ? new Cell(CellDataTypeEnum.DataTypeDateTime, value.Value) : new Cell();
        public static implicit operator Cell(TimeSpan? value) => value.HasValue ? new Cell(CellDataTypeEnum.DataTypeTimeSpan, value.Value) : new Cell();
        public static implicit operator Cell(string value) => new Cell(value);
        public static implicit operator Cell(byte[] value) => value == null ? new Cell() : new Cell(CellDataTypeEnum.DataTypeBinary, value);
        #endregion

        #region Conversions out of a cell
        /// <summary>
        /// A null cell gives null, while a None cell gives "".
        /// </summary>
        public static explicit operator string(Cell value) => value?.ToText(Invariant);

        /// <summary>
        /// Implicit, so a cell can stand directly in a condition; it needs a non-null cell, and
        /// None is false.
        /// </summary>
        public static implicit operator bool(Cell value)
        {
            switch (value._type)
            {
                case CellDataTypeEnum.DataTypeNone: return false;
                case CellDataTypeEnum.DataTypeBool: return (bool)value._value;
                case CellDataTypeEnum.DataTypeString:
                case CellDataTypeEnum.DataTypeBinary:
                    string text = value.ToText(Invariant);
                    bool result;
                    if (bool.TryParse(text, out result)) { return result; }
                    // Text other than "true" or "false" in any casing is read as a number, so "0"
                    // is false, "2.5" is true and "abc" throws FormatException.
                    return decimal.Parse(text, NumberStyles.Float, Invariant) != 0;
                // Numbers are true when non-zero, so a double 0.5 is true; dates and time spans
                // throw InvalidCastException from the decimal conversion.
                default: return (decimal)value != 0;
            }
        }

        /// <summary>
        /// Goes through decimal, so 2.9 gives 2 and -2.9 gives -2, and values outside the target
        /// range throw OverflowException.
        /// </summary>
        public static explicit operator int(Cell value) => checked((int)(decimal)value);
        public static explicit operator long(Cell value) => checked((long)(decimal)value);

        public static explicit operator decimal(Cell value)
        {
            switch (value._type)
            {
                case CellDataTypeEnum.DataTypeNone: return 0;
                // True counts as 1 and false as 0, which is how booleans take part in arithmetic.
                case CellDataTypeEnum.DataTypeBool: return (bool)value._value ? 1 : 0;
                case CellDataTypeEnum.DataTypeString:
                case CellDataTypeEnum.DataTypeBinary:
                    // NumberStyles.Float accepts exponents such as "1e3" but not thousands
                    // separators.
                    return decimal.Parse(value.ToText(Invariant), NumberStyles.Float, Invariant);
                case CellDataTypeEnum.DataTypeDateTime:
                case CellDataTypeEnum.DataTypeTimeSpan:
                    throw InvalidCast(value, "decimal");
                // A double that is NaN, infinite or beyond decimal's range makes Convert.ToDecimal
                // throw OverflowException.
                default: return Convert.ToDecimal(value._value, Invariant);
            }
        }

        public static explicit operator double(Cell value)
        {
            switch (value._type)
            {
                // Returned directly so values outside decimal's range, NaN and infinity survive.
                case CellDataTypeEnum.DataTypeDouble: return (double)value._value;
                case CellDataTypeEnum.DataTypeString:
                case CellDataTypeEnum.DataTypeBinary:
                    return double.Parse(value.ToText(Invariant), NumberStyles.Float, Invariant);
                // Other kinds pass through decimal, so None gives 0.0, true gives 1.0 and dates
                // throw.
                default: return (double)(decimal)value;
            }
        }

        public static explicit operator DateTime(Cell value)
        {
            switch (value._type)
            {
                // None gives the default DateTime instead of an exception.
                case CellDataTypeEnum.DataTypeNone: return default;
                case CellDataTypeEnum.DataTypeDateTime: return (DateTime)value._value;
                // Only String text is parsed; a Binary cell falls to the default branch and
                // throws.
                case CellDataTypeEnum.DataTypeString: return DateTime.Parse((string)value._value, Invariant, DateTimeStyles.None);
                default: throw InvalidCast(value, "DateTime");
            }
        }

        public static explicit operator TimeSpan(Cell value)
        {
            switch (value._type)
            {
                case CellDataTypeEnum.DataTypeNone: return default;
                case CellDataTypeEnum.DataTypeTimeSpan: return (TimeSpan)value._value;
                case CellDataTypeEnum.DataTypeString: return TimeSpan.Parse((string)value._value, Invariant);
                default: throw InvalidCast(value, "TimeSpan");
            }
        }

        public static explicit operator byte[](Cell value)
        {
            // Unlike the non-nullable value conversions, a null cell gives null here.
            if (value == null) { return null; }
            if (value._type == CellDataTypeEnum.DataTypeBinary) { return (byte[])value._value; }
            // Any other kind becomes the UTF-8 bytes of its invariant text, so None gives an empty
            // array.
            return Encoding.UTF8.GetBytes(value.ToText(Invariant));
        }

        /// <summary>
        /// A null reference and a None cell both give null; any other cell uses the non-nullable
        /// conversion and its exceptions.
        /// </summary>
        public static explicit operator bool?(Cell value) => IsNull(value) ? (bool?)null : (bool)value;
        public static explicit operator int?(Cell value) => IsNull(value) ? (int?)null : (int)value;
        public static explicit operator long?(Cell value) => IsNull(value) ? (long?)null : (long)value;
        public static explicit operator decimal?(Cell value) => IsNull(value) ? (decimal?)null : (decimal)value;
        public static explicit operator double?(Cell value) => IsNull(value) ? (double?)null : (double)value;
        public static explicit operator DateTime?(Cell value) => IsNull(value) ? (DateTime?)null : (DateTime)value;
        public static explicit operator TimeSpan?(Cell value) => IsNull(value) ? (TimeSpan?)null : (TimeSpan)value;

        private static bool IsNull(Cell value) => ReferenceEquals(value, null) || value.IsNone();

        private static InvalidCastException InvalidCast(Cell value, string target)
        {
            // The message names the source kind through the enum's name, for example
            // DataTypeDateTime.
            return new InvalidCastException(string.Format("A {0} value cannot be converted to {1}.", value._type, target));
        }
        #endregion

        #region Equality and order
        public int CompareTo(Cell other) => CellComparer.Compare(this, other);

        /// <summary>
        /// An argument that is not a Cell is passed on as null.
        /// </summary>
        public int CompareTo(object obj) => CellComparer.Compare(this, obj as Cell);

        public bool Equals(Cell other) => CellComparer.AreEqual(this, other);

        /// <summary>
        /// Any argument that is not a Cell, including null, gives false.
        /// </summary>
        public override bool Equals(object obj) => obj is Cell other && Equals(other);

        /// <summary>Agrees with CellComparer: numbers hash by value whatever their kind, and a
        /// binary hashes as the string of its bytes.</summary>
        public override int GetHashCode()
        {
            // Hashing through double gives Int 2, Long 2 and Decimal 2.0 one hash code.
            if (IsNumeric) { return ((double)this).GetHashCode(); }
            switch (_type)
            {
                case CellDataTypeEnum.DataTypeNone: return 0;
                case CellDataTypeEnum.DataTypeString:
                case CellDataTypeEnum.DataTypeBinary:
                    return CultureInfo.CurrentCulture.CompareInfo.GetHashCode(ToText(Invariant), CompareOptions.None);
                // Bool, DateTime and TimeSpan hash their own values.
                default: return _value.GetHashCode();
            }
        }

        /// <summary>A null operand is tested by reference first, because CellComparer itself
        /// compares with null.</summary>
        public static bool operator ==(Cell a, Cell b)
        {
            // Null equals null or a None cell.
            if (ReferenceEquals(a, null)) { return ReferenceEquals(b, null) || b.IsNone(); }
            if (ReferenceEquals(b, null)) { return a.IsNone(); }
            return CellComparer.AreEqual(a, b);
        }
        public static bool operator !=(Cell a, Cell b) => !(a == b);
        public static bool operator <(Cell a, Cell b) => CellComparer.Compare(a, b) < 0;
        public static bool operator >(Cell a, Cell b) => CellComparer.Compare(a, b) > 0;
        public static bool operator <=(Cell a, Cell b) => CellComparer.Compare(a, b) <= 0;
        public static bool operator >=(Cell a, Cell b) => CellComparer.Compare(a, b) >= 0;
        #endregion

        #region Arithmetic
        /// <summary>
        /// Each operator hands Calculate the same operation for long, decimal and double; Calculate
        /// picks which one runs.
        /// </summary>
        public static Cell operator +(Cell a, Cell b) => Calculate(a, b, (x, y) => x + y, (x, y) => x + y, (x, y) => x + y);
        public static Cell operator -(Cell a, Cell b) => Calculate(a, b, (x, y) => x - y, (x, y) => x - y, (x, y) => x - y);
        public static Cell operator *(Cell a, Cell b) => Calculate(a, b, (x, y) => x * y, (x, y) => x * y, (x, y) => x * y);
        /// <summary>
        /// Whole and decimal remainders by zero throw DivideByZeroException; a double remainder by
        /// zero gives NaN.
        /// </summary>
        public static Cell operator %(Cell a, Cell b) => Calculate(a, b, (x, y) => x % y, (x, y) => x % y, (x, y) => x % y);

        /// <summary>A quotient of two whole numbers is a decimal, so 7 / 2 gives 3.5.</summary>
        public static Cell operator /(Cell a, Cell b)
        {
            // Int, Long and Decimal pairs divide as decimal, where a zero divisor throws
            // DivideByZeroException.
            CellDataTypeEnum type = ResultType(a, b);
            if (type != CellDataTypeEnum.DataTypeDouble) { return (decimal)NonNull(a) / (decimal)NonNull(b); }
            double divisor = (double)NonNull(b);
            // Double division by zero would give infinity or NaN, so it throws here like the
            // decimal path.
            if (divisor == 0) { throw new DivideByZeroException(); }
            return (double)NonNull(a) / divisor;
        }

        /// <summary>Whole numbers are computed as long and stay Int while they fit; a decimal
        /// operand gives a decimal, a double one a double, and anything else counts as a double.</summary>
        private static Cell Calculate(Cell a, Cell b, Func<long, long, long> whole, Func<decimal, decimal, decimal> exact, Func<double, double, double> real)
        {
            // Null operands become None, which counts as 0 in every branch.
            a = NonNull(a);
            b = NonNull(b);
            switch (ResultType(a, b))
            {
                case CellDataTypeEnum.DataTypeInt:
                case CellDataTypeEnum.DataTypeLong:
                    // checked makes a long overflow throw OverflowException.
                    long result = checked(whole((long)a, (long)b));
                    // An Int pair whose result leaves int range comes back as Long, so 2000000000
                    // + 2000000000 gives Long 4000000000; any Long operand keeps even a small
                    // result Long.
                    bool isInt = ResultType(a, b) == CellDataTypeEnum.DataTypeInt && result >= int.MinValue && result <= int.MaxValue;
                    return isInt ? (Cell)(int)result : result;
                case CellDataTypeEnum.DataTypeDecimal: return exact((decimal)a, (decimal)b);
                // Strings, binaries, dates and time spans land here and are read as doubles, so
                // "1.5" + 1 gives Double 2.5 and a date throws InvalidCastException.
                default: return real((double)a, (double)b);
            }
        }

        private static CellDataTypeEnum ResultType(Cell a, Cell b)
        {
            CellDataTypeEnum left = ArithmeticType(a), right = ArithmeticType(b);
            // Takes the kind with the larger enum value, so the declaration order of
            // CellDataTypeEnum decides which kind wins.
            return left > right ? left : right;
        }

        private static CellDataTypeEnum ArithmeticType(Cell value)
        {
            // A null reference counts as a whole number, like None.
            if (value == null) { return CellDataTypeEnum.DataTypeInt; }
            switch (value._type)
            {
                // None and Bool count as Int, so true + 1 gives Int 2.
                case CellDataTypeEnum.DataTypeNone:
                case CellDataTypeEnum.DataTypeBool:
                case CellDataTypeEnum.DataTypeInt:
                    return CellDataTypeEnum.DataTypeInt;
                case CellDataTypeEnum.DataTypeLong:
                case CellDataTypeEnum.DataTypeDecimal:
                    return value._type;
                default: return CellDataTypeEnum.DataTypeDouble;
            }
        }
        #endregion
    }
}
