/*
 * Reads a package row from the solution's package table by id or by unique name and returns it as
 * a PackageRecord. The two cursor builders open a cursor on fields 1 to 4 using the id index or
 * the name index. ReadRow then maps the first row. ReadFromSolution requires the row to exist,
 * while the TryReadFromSolution overloads report a miss as false with a null record.
 */
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Common;
using System;
using System.Runtime.Serialization;

namespace Velvizo.ModelerEngine.Solution
{
   [Serializable()]
   [DataContract()]
   public sealed class PackageRecord
   {
      const long PackagesTableId = 1001;

      [DataMember()]
      public long Id { get; set; }
      [DataMember()]
      public string Name { get; set; }
      [DataMember()]
      public string Description { get; set; }
      [DataMember()]
      public DateTime LastCompile { get; set; }

      /// <summary>
      /// Reads the package record of the specified id
      /// </summary>
      internal static PackageRecord ReadFromSolution(IConnection db, long packageId)
      {
         using (ICursor cursor = BuildCursorFromId(db, packageId))
         {
            // A missing package is handled by CursorNextRequired, which gets the package id for
            // its message.
            CommonTools.CursorNextRequired(cursor, "Package [{0}] does not exist", packageId);
            return ReadRow(cursor);
         }
      }

      internal static bool TryReadFromSolution(IConnection db, long packageId, out PackageRecord record)
      {
         using (ICursor cursor = BuildCursorFromId(db, packageId))
            return TryReadFirstPackage(cursor, out record);
      }

      /// <summary>
      /// Returns an already opened cursor; the caller owns it and disposes it through its using
      /// block.
      /// </summary>
      static ICursor BuildCursorFromId(IConnection db, long packageId)
      {
         long packagesTable = PackagesTableId;
         ICursor cursor = db.CreateCursor(packagesTable, 0, 1);
         cursor.Specs.AddFieldRange(1, 4);
         cursor.Specs.AddEqualCondition(1, packageId);
         cursor.Open();
         return cursor;
      }

      static ICursor BuildCursorFromName(IConnection db, string packageName)
      {
         long packagesTable = PackagesTableId;
         // Index 1 is filtered on field 2, the package name, while BuildCursorFromId uses index 0
         // filtered on field 1, the id.
         ICursor cursor = db.CreateCursor(packagesTable, 1, 1);
         cursor.Specs.AddFieldRange(1, 4);
         cursor.Specs.AddEqualCondition(2, packageName);
         cursor.Open();
         return cursor;
      }

      internal static bool TryReadFromSolution(IConnection db, string packageName, out PackageRecord record)
      {
         using (ICursor cursor = BuildCursorFromName(db, packageName))
            return TryReadFirstPackage(cursor, out record);
      }

      static bool TryReadFirstPackage(ICursor cursor, out PackageRecord record)
      {
         cursor.Open();

         // Only the first row is read; any further rows are ignored.
         if (cursor.Next())
         {
            record = ReadRow(cursor);
            return true;
         }
         else
         {
            record = default(PackageRecord);
            return false;
         }
      }

      static PackageRecord ReadRow(ICursor cursor)
      {
         long id = 0;
         string name = null;
         string description = null;
         DateTime lastCompile = default(DateTime);
         // Fields 1 to 4 hold id, name, description and last compile time in that order, matching
         // the range both builders request.
         cursor.Read(1, out id);
         cursor.Read(2, out name);
         cursor.Read(3, out description);
         cursor.Read(4, out lastCompile);
         PackageRecord result = new PackageRecord() { Id = id, Name = name, Description = description, LastCompile = lastCompile };
         return result;
      }
   }
}
