/*
 * Checks the validation messages of database specs. Build gives a valid two-table structure, and
 * each test adds a single flaw to a fresh copy and compares the exact text that IsValid reports.
 * Error asserts that the specs are invalid and returns the message, so a flaw that validation
 * misses fails inside Error, not at the message comparison. The field test calls IsValid on a
 * single field, without any table.
 */
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using Xunit;

namespace Velvizo.Tests.P007_Database
{
    public class SpecsValidationTests
    {
        /// <summary>Two tables in one package: Customer (Id autonumber key, Name) and Invoice,
        /// whose CustomerId refers to Customer through a foreign key over an index.</summary>
        private static IDatabaseSpecsBuilder Build()
        {
            IDatabaseSpecsBuilder builder = StructureFactory.CreateDatabaseSpecsBuilder();
            builder.AddPackage(1, "Sales");
            builder.AddTable(10, "Customer", 1);
            builder.AddField(10, 1, "Id", DBDataTypes.DBTypeNumeric, 10, 0, false, true, 1);
            builder.AddField(10, 2, "Name", DBDataTypes.DBTypeString, 50, 0, true);
            builder.AddPrimaryKeyPosition(10, 1);
            builder.AddTable(20, "Invoice", 1);
            builder.AddField(20, 1, "Id", DBDataTypes.DBTypeNumeric, 10, 0, false);
            builder.AddField(20, 2, "CustomerId", DBDataTypes.DBTypeNumeric, 10, 0, true);
            builder.AddPrimaryKeyPosition(20, 1);
            // A non-unique index on CustomerId, the field that the foreign key below also covers.
            builder.AddIndex(20, 1, "ixCustomer", false);
            builder.AddIndexPosition(20, 1, 2, false);
            builder.AddForeignKey(20, 1, "fkCustomer", 10);
            builder.AddForeignKeyPosition(20, 1, 2);
            return builder;
        }

        private static string Error(IDatabaseSpecsBuilder builder)
        {
            // A structure that validates fails the test here, before its message is compared.
            Assert.False(builder.Specs.IsValid(out string error));
            return error;
        }

        [Fact]
        public void AValidStructurePasses()
        {
            Assert.True(Build().Specs.IsValid(out string error), error);
        }

        [Fact]
        public void FieldRulesGiveTheirMessages()
        {
            IFieldSpecs field = StructureFactory.CreateFieldSpecs();
            field.Id = 1;
            // A name that starts with a digit is rejected, and the message ends with
            // Identifiers.HelpText.
            field.Name = "9lives";
            Assert.False(field.IsValid(out string error));
            Assert.Equal("The field name '9lives' is not valid. " + Identifiers.HelpText, error);

            field.Name = "Price";
            field.DataType = DBDataTypes.DBTypeString;
            // Decimals on a string field are refused, and the message names the field.
            field.Decimals = 2;
            Assert.False(field.IsValid(out error));
            Assert.Contains("Price is not numeric", error);
        }

        [Fact]
        public void TableRulesGiveTheirMessages()
        {
            var builder = Build();
            // A second autonumber field, while Invoice's key is still Id alone.
            builder.AddField(20, 3, "Number", DBDataTypes.DBTypeNumeric, 10, 0, false, true, 1);
            Assert.Equal("The autonumber field must be the only field of the primary key.", Error(builder));

            builder = Build();
            // A package id that is new but reuses the name Sales.
            builder.AddPackage(2, "Sales");
            Assert.Equal("The name Sales is used twice", Error(builder));

            builder = Build();
            // Field id 4 is new but repeats the name Id within the same table.
            builder.AddField(20, 4, "Id", DBDataTypes.DBTypeNumeric, 10, 0, false);
            Assert.Equal("The table Invoice has more than one definition for Id.", Error(builder));
        }

        [Fact]
        public void ForeignKeyAndIndexRulesGiveTheirMessages()
        {
            var builder = Build();
            // Table 99 is not in the specs.
            builder.AddForeignKey(20, 2, "fkNowhere", 99);
            builder.AddForeignKeyPosition(20, 2, 2);
            Assert.Equal("The table that the foreign key refers to does not exist.", Error(builder));

            builder = Build();
            // An index added with no positions.
            builder.AddIndex(20, 2, "ixEmpty", false);
            Assert.Equal("The index has no fields.", Error(builder));
        }
    }
}
