/*
 * Orders Cell values for sorting and equality. Compare first puts null or none cells before
 * everything else, then dispatches by type. Cells of the same type compare by their own values,
 * and mixed numeric types are widened to a common type. Binary and string cells compare as bytes,
 * and any other mix orders by the type's position in CellDataTypeEnum. AreEqual is just Compare
 * returning zero, so equality follows the same rules; for example, two none cells are equal.
 */
namespace Velvizo.Extensibility.Operation
{
    internal static class CellComparer
    {
        public static int Compare(Cell a, Cell b)
        {
            // Null and none are treated alike: none against none gives 0, none against anything
            // else gives -1, and the reverse gives 1.
            if (IsNone(a))
            {
                if (IsNone(b)) { return 0; }
                return -1;
            }
            if (IsNone(b)) { return 1; }
            return NonNullCompare(a, b);
        }
        private static bool IsNone(Cell value)
        {
            return value == null || value.IsNone();
        }
        private static int NonNullCompare(Cell a, Cell b)
        {
            if (a.Type == b.Type) { return CompareEqualTypes(a, b); }
            if (a.IsNumeric && b.IsNumeric) { return CompareNumericDifferentTypes(a, b); }
            
            // The string side goes through the Cell byte[] conversion, so binary and string cells
            // compare bytewise rather than by type order.
            if (a.Type == CellDataTypeEnum.DataTypeBinary && b.Type == CellDataTypeEnum.DataTypeString) 
            { 
                return NonNullCompare(a, (Cell)(byte[])b); 
            }
            if (a.Type == CellDataTypeEnum.DataTypeString && b.Type == CellDataTypeEnum.DataTypeBinary)
            {
                return NonNullCompare((Cell)(byte[])a, b);
            }
            // Unrelated types order by enum value; for example, a bool cell sorts before a string
            // cell because DataTypeBool precedes DataTypeString.
            return CompareTypes(a.Type, b.Type);
        }
        internal static int CompareEqualTypes(Cell a, Cell b)
        {
            switch (a.Type)
            {
                case CellDataTypeEnum.DataTypeBinary: return BinaryComparison(a, b);
                case CellDataTypeEnum.DataTypeBool: return BooleanComparison(a, b);
                case CellDataTypeEnum.DataTypeDateTime: return DatetimeComparison(a, b);
                case CellDataTypeEnum.DataTypeTimeSpan: return TimeSpanComparison(a, b);
                case CellDataTypeEnum.DataTypeDecimal: return DecimalComparison(a, b);
                case CellDataTypeEnum.DataTypeDouble: return DoubleComparison(a, b);
                case CellDataTypeEnum.DataTypeInt: return IntComparison(a, b);
                case CellDataTypeEnum.DataTypeLong: return LongComparison(a, b);
                case CellDataTypeEnum.DataTypeString: return StringComparison(a, b);
                // A type with no case here throws NotImplementedException.
                default: throw new System.NotImplementedException();
            }
        }
        private static int BinaryComparison(Cell a, Cell b)
        {
            byte[] ba = (byte[])a;
            byte[] bb = (byte[])b;
            int commonSize = System.Math.Min(ba.Length, bb.Length);
            for (int i = 0; i < commonSize; i++)
            {
                byte ca = ba[i];
                byte cb = bb[i];
                if (ca < cb) { return -1; }
                else if (ca > cb) { return 1; }
            }
            // Bytes compare as unsigned values up to the first difference; on a shared prefix the
            // shorter array sorts first, so {1,2} against {1,2,0} gives -1.
            return ba.Length.CompareTo(bb.Length);
        }
        private static int BooleanComparison(Cell a, Cell b)
        {
            return ((bool)a).CompareTo((bool)b);
        }
        private static int DatetimeComparison(Cell a, Cell b)
        {
            return ((System.DateTime)a).CompareTo((System.DateTime)b);
        }
        private static int TimeSpanComparison(Cell a, Cell b)
        {
            return ((System.TimeSpan)a).CompareTo((System.TimeSpan)b);
        }
        private static int DecimalComparison(Cell a, Cell b)
        {
            return ((decimal)a).CompareTo((decimal)b);
        }
        private static int DoubleComparison(Cell a, Cell b)
        {
            return ((double)a).CompareTo((double)b);
        }
        private static int IntComparison(Cell a, Cell b)
        {
            return ((int)a).CompareTo((int)b);
        }
        private static int LongComparison(Cell a, Cell b)
        {
            return ((long)a).CompareTo((long)b);
        }
        private static int StringComparison(Cell a, Cell b)
        {
            // The two-argument string.Compare is culture-sensitive, so string order can depend on
            // the current culture.
            return string.Compare((string)a, (string)b);
        }
        private static int CompareNumericDifferentTypes(Cell a, Cell b)
        {
            // If either side is double, both are compared as double; otherwise both go through
            // decimal. For example, two numeric cells typed int and long are compared as decimals.
            if (a.Type == CellDataTypeEnum.DataTypeDouble || b.Type == CellDataTypeEnum.DataTypeDouble)
            {
                return ((double)a).CompareTo((double)b);
            }
            return ((decimal)a).CompareTo((decimal)b);
        }
        private static int CompareTypes(CellDataTypeEnum type1, CellDataTypeEnum type2)
        {
            int numericType1 = (int)type1;
            int numericType2 = (int)type2;
            return numericType1.CompareTo(numericType2);
        }
        public static bool AreEqual(Cell a, Cell b)
        {
            return Compare(a, b) == 0;
        }
    }
}
