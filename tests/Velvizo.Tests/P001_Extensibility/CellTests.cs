/*
 * Pins down how Cell behaves: equality and ordering of empty, numeric, text and binary cells,
 * explicit conversions, widening in arithmetic, culture-independent stored strings and
 * CheckExpectedValue. Each test works only through Cell's operators and static helpers and shares
 * no state. The culture test sets the thread culture and restores it in finally.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using Velvizo.Extensibility.Operation;
using Xunit;

namespace Velvizo.Tests.P001_Extensibility
{
    public class CellTests
    {
        [Fact]
        public void NullAndNoneAreEqualAndSortFirst()
        {
            // A default Cell equals null from either side, which an empty string does not. It also
            // sorts below the smallest int and below false.
            Cell none = new Cell();
            Assert.True(none == null);
            Assert.True(null == none);
            Assert.False((Cell)"" == null);
            Assert.True(none < (Cell)int.MinValue);
            Assert.True((Cell)false > none);
            Assert.Equal(none.GetHashCode(), new Cell().GetHashCode());
        }

        [Fact]
        public void NumbersCompareByValueAcrossKinds()
        {
            Assert.True((Cell)2 == (Cell)2.0m);
            Assert.True((Cell)2L == (Cell)2.0);
            Assert.True((Cell)1 < (Cell)1.5);
            // 10000000000 does not fit in an int, so this checks that the comparison uses the full
            // long value.
            Assert.True((Cell)10000000000L > (Cell)int.MaxValue);
            // Equal numbers of different kinds hash alike, so a dictionary keyed by int 3 finds
            // its entry through decimal 3.0.
            Assert.Equal(((Cell)2).GetHashCode(), ((Cell)2.0m).GetHashCode());
            var keys = new Dictionary<Cell, string> { { 3, "three" } };
            Assert.Equal("three", keys[3.0m]);
        }

        [Fact]
        public void StringAgainstBinaryComparesBytesAndOtherKindsByTypeOrder()
        {
            Cell text = "abc", bytes = Encoding.UTF8.GetBytes("abc");
            // A string and its UTF-8 bytes compare equal and hash alike. Values of other kinds
            // order by kind, with bool and date below text.
            Assert.True(text == bytes);
            Assert.Equal(text.GetHashCode(), bytes.GetHashCode());
            Assert.True((Cell)"abd" > bytes);
            Assert.True((Cell)true < (Cell)"a");
            Assert.True((Cell)DateTime.Now < (Cell)"a");
        }

        [Fact]
        public void ConversionsConvert()
        {
            // Strings are parsed and decimals truncated, so 3.9 gives 3. An empty Cell gives "" as
            // a string but null as int?, while a null reference gives null as a string and throws
            // when cast to int.
            Assert.Equal(42, (int)(Cell)"42");
            Assert.Equal(3, (long)(Cell)3.9m);
            Assert.Equal("2.5", (string)(Cell)2.5m);
            Assert.Equal("", (string)new Cell());
            Assert.Null((string)(Cell)null);
            Assert.Null((int?)new Cell());
            Assert.True((bool)(Cell)"true");
            Assert.False((bool)(Cell)0);
            Assert.Equal(new byte[] { 0x41 }, (byte[])(Cell)"A");
            Assert.Throws<InvalidCastException>(() => (DateTime)(Cell)5);
            Assert.Throws<NullReferenceException>(() => (int)(Cell)null);
        }

        [Fact]
        public void ArithmeticKeepsTheWidestKindAndDivisionByZeroThrows()
        {
            Cell sum = (Cell)2 + (Cell)3;
            Assert.Equal(CellDataTypeEnum.DataTypeInt, sum.Type);
            // int.MaxValue + 1 goes beyond int, so the sum widens to long. Mixing with a decimal
            // gives a decimal, 7 / 2 gives 3.5, and adding null leaves 5 unchanged.
            Assert.Equal(CellDataTypeEnum.DataTypeLong, ((Cell)int.MaxValue + (Cell)1).Type);
            Assert.Equal(CellDataTypeEnum.DataTypeDecimal, ((Cell)1 * (Cell)1.5m).Type);
            Assert.Equal(3.5m, (decimal)((Cell)7 / (Cell)2));
            Assert.Equal(5, (int)((Cell)5 + null));
            Assert.Equal(1, (int)((Cell)7 % (Cell)3));
            Assert.Throws<DivideByZeroException>(() => (Cell)1 / (Cell)0);
        }

        [Fact]
        public void StoredStringsAreInvariantAndRoundTrip()
        {
            var saved = Thread.CurrentThread.CurrentCulture;
            // Under de-DE the locale form of 1.5 is "1,5", so this checks that the stored form
            // stays "1.5" and that dates round-trip.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("1.5", Cell.ToStoredString(1.5m));
                Assert.Equal("1,5", Cell.ToLocaleString(1.5m));
                Assert.Equal("", Cell.ToStoredString(null));
                var when = new DateTime(2024, 1, 31, 13, 5, 9);
                Assert.Equal(when, (DateTime)Cell.FromStoredString(CellDataTypeEnum.DataTypeDateTime, Cell.ToStoredString(when)));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
            Assert.Equal(CellDataTypeEnum.DataTypeInt, Cell.FromStoredString(CellDataTypeEnum.DataTypeInt, "42").Type);
            // 42000000000 read with the int type comes back as long, because it exceeds int's
            // range.
            Assert.Equal(CellDataTypeEnum.DataTypeLong, Cell.FromStoredString(CellDataTypeEnum.DataTypeInt, "42000000000").Type);
            Assert.Equal(4.2m, (decimal)Cell.FromStoredString(CellDataTypeEnum.DataTypeDecimal, "4.2"));
        }

        [Fact]
        public void CheckExpectedValueThrowsOnlyOnADifference()
        {
            // Equal types pass silently; different types throw InvalidOperationException.
            Cell.CheckExpectedValue(DBDataTypes.DBTypeBinary, DBDataTypes.DBTypeBinary);
            Assert.Throws<InvalidOperationException>(() => Cell.CheckExpectedValue(DBDataTypes.DBTypeBinary, DBDataTypes.DBTypeBool));
        }
    }
}
