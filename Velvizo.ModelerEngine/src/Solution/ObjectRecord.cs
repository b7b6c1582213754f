/*
 * Reads rows of the solution's object table into ObjectRecord values, either by object id or by
 * package id plus object name, and also builds string keys and type mappings for objects. The full
 * loaders request fields 1 to 8, add the package and folder joins through CompleteCursor, then
 * copy one row with ReadFieldValues. FindObjectId reads only the id and type, with no joins.
 * Lookups that start from a package name first resolve the package through PackageRecord.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Server.Front;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Transport;
using System;
using System.Runtime.Serialization;

namespace Velvizo.ModelerEngine.Solution
{
   [Serializable()]
   [DataContract()]
   public sealed class ObjectRecord
   {
      public const char PrefixPackages = 'P';
      public const char PrefixFolders = 'F';

      const long ObjectsTableId = 1002;

      [DataMember()]
      public long Id { get; set; }
      [DataMember()]
      public UserObjectType ObjectType { get; set; }
      [DataMember()]
      public long PackageId { get; set; }
      [DataMember()]
      public long? FolderId { get; set; }
      [DataMember()]
      public string Name { get; set; }
      [DataMember()]
      public DateTime Created { get; set; }
      /// <summary>
      /// Unlike the other properties it has no DataMember, so data-contract serialization leaves it
      /// out and a receiver gets the default DateTime.
      /// </summary>
      public DateTime LastModified { get; set; }
      [DataMember()]
      public string Description { get; set; }
      /// <summary>
      /// Set only inside ReadFieldValues, from a joined column rather than from the object table
      /// itself.
      /// </summary>
      [DataMember()]
      public string PackageName { get; private set; }//Redundant data for convenience
      [DataMember()]
      public string FolderName { get; private set; }//Redundant data for convenience

      /// <summary>
      /// Loads this object from a solution database
      /// </summary>
      public static ObjectRecord LoadFromSolution(IConnection db, long objectId)
      {
         ObjectRecord record = new ObjectRecord();
         record.LoadFromSolutionInternal(db, objectId);
         return record;
      }

      /// <summary>
      /// Returns the enum member's name, so DevObjectType.Form gives "Form"; a value with no named
      /// member gives null.
      /// </summary>
      public static string GetImageKey(DevObjectType type)
      {
         return Enum.GetName(typeof(DevObjectType), type);
      }

      /// <summary>
      /// Obtiene el objeto del paquete suministrado con el nombre suministrado
      /// </summary>
      public static bool TryLoadFromSolution(IConnection db, long packageId, string objectName, out ObjectRecord record)
      {
         long objectsTable = ObjectsTableId;

         using (ICursor cursor = db.CreateCursor(objectsTable, 3, 1))//INDEX:3 = [OBJECT] Por Paquete/Nombre, UNIQUE key Package+Name, WHERE:1 = PACKAGE = :Package AND NAME = :Name, ORDER BY: PACKAGE, NAME
         {
            cursor.Specs.AddFieldRange(1, 8);
            cursor.Specs.AddEqualCondition(3, packageId);
            cursor.Specs.AddEqualCondition(5, objectName);
            // The joins must be added before Open, because ReadFieldValues reads the package name
            // and folder name as fields 9 and 10.
            CompleteCursor(cursor);

            cursor.Open();
            // A miss is not an error: record comes back null and the method returns false.
            if (cursor.Next())
            {
               record = new ObjectRecord();
               record.ReadFieldValues(cursor);
               return true;
            }
            else
            {
               record = default(ObjectRecord);
               return false;
            }
         }
      }

      void LoadFromSolutionInternal(IConnection connection, long objectId)
      {
         long objectsTable = ObjectsTableId;

         using (ICursor cursor = connection.CreateCursor(objectsTable, 0, 1))//INDEX:0 = [OBJECT] PRIMAR,  PK key OBJECT_ID, WHERE:1 = I = :OBJECT_ID, ORDER BY '':  I = :OBJECT_ID
         {
            cursor.Specs.AddFieldRange(1, 8);
            cursor.Specs.AddEqualCondition(1, objectId);
            CompleteCursor(cursor);

            cursor.Open();
            // A missing row is handled by CursorNextRequired, which gets the id for its message;
            // ReadFieldValues runs only after it returns.
            CommonTools.CursorNextRequired(cursor, "Error loading object {0}", objectId);
            ReadFieldValues(cursor);
         }
      }

      static void CompleteCursor(ICursor cursor)
      {
         // ReadFieldValues reads the package name at position 9 and the folder name at position
         // 10, so these two joins are expected in this order after fields 1 to 8. The first join
         // adds field 2 through ObjectPackage. The second goes through ObjectFolder and then
         // FolderPackage and adds field 5.
         cursor.Specs.BaseView.AddForeignKey(
            nameof(SolutionDbBuilder.ViewsEnum.ObjectPackage),
            1)
            .Fields.Add(2);

         cursor.Specs.BaseView.AddForeignKey(
            nameof(SolutionDbBuilder.ViewsEnum.ObjectFolder),
            2)
            .AddForeignKey(
               nameof(SolutionDbBuilder.ViewsEnum.FolderPackage),
               1)
            .Fields.Add(5);
      }

      void ReadFieldValues(ICursor cursor)
      {
         long id = 0;
         int type = 0;
         cursor.Read(1, out id);
         this.Id = id;
         cursor.Read(2, out type);
         this.ObjectType = (UserObjectType)type;
         cursor.Read(3, out type);
         this.PackageId = type;

         string result = null;
         DateTime date = default(DateTime);
         string folderName = null;
         // When the object has no folder, FolderId is null, field 10 is never read, and FolderName
         // keeps its null value.
         if (cursor.IsNull(4))
            this.FolderId = null;
         else
         {
            cursor.Read(4, out type);
            this.FolderId = type;
            cursor.Read(10, out folderName);
            this.FolderName = folderName;
         }
         cursor.Read(5, out result);
         this.Name = result;
         cursor.Read(6, out date);
         this.Created = date;
         cursor.Read(7, out date);
         this.LastModified = date;
         cursor.Read(8, out result);
         this.Description = result;
         cursor.Read(9, out result);
         this.PackageName = result;
      }

      /// <summary>
      /// Gets the object id and object type for an object inside a package with
      /// the specified name inside a given solution
      /// </summary>
      public static bool FindObjectId(IConnection db, string packageName, string objectName, out long objectId, out UserObjectType type)
      {
         objectId = 0;
         type = default(UserObjectType);
         PackageRecord packageRecord;
         // Returns false both when no package has that name and when the package has no object
         // with that name; in either case the outs stay 0 and the default type.
         if (PackageRecord.TryReadFromSolution(db, packageName, out packageRecord))
         {
            return FindObjectId(db, packageRecord.Id, objectName, out objectId, out type);
         }
         return false;
      }
      /// <summary>
      /// Gets the object id and object type for an object inside a package with
      /// the specified name inside a given solution
      /// </summary>
      public static bool FindObjectId(IConnection db, long packageId, string objectName, out long objectId, out UserObjectType type)
      {
         long objectsTable = ObjectsTableId;

         using (ICursor cursor = db.CreateCursor(objectsTable, 3, 1))//INDEX:3 = [OBJECT] Por Paquete/Nombre, UNIQUE key Package+Name, WHERE:1 = PACKAGE = :Package AND NAME = :Name, ORDER BY: PACKAGE, NAME
         {
            // Only the id and type columns are requested and CompleteCursor is not called, so this
            // lookup needs no joined fields.
            cursor.Specs.AddField(1);
            cursor.Specs.AddField(2);
            cursor.Specs.AddEqualCondition(3, packageId);
            cursor.Specs.AddEqualCondition(5, objectName);
            cursor.Open();
            if (cursor.Next())
            {
               int temp = 0;
               objectId = 0;
               cursor.Read(1, out objectId);
               cursor.Read(2, out temp);
               type = (UserObjectType)temp;
               return true;
            }
            else
            {
               objectId = default(long);
               type = default(UserObjectType);
               return false;
            }
         }
      }

      /// <summary>
      /// Environment uses prefix E and Package uses P; every other type gets the model-object key
      /// with M. For example, Package with 42 gives "P:42", and Table with 42 gives "M:42".
      /// </summary>
      public static string GetKey(DevObjectType type, long number)
      {
         if (type == DevObjectType.Environment)
            return GetKey('E', number);
         else
            if (type == DevObjectType.Package)
            return GetKey('P', number);
         else
            return GetModelObjectKey(number);
      }

      public static string GetModelObjectKey(long number)
      {
         return GetKey('M', number);
      }

      static string GetKey(char prefix, long number)
      {
         // Invariant culture keeps the digits free of culture-specific formatting, so the same
         // number always gives the same key.
         return prefix.ToString() + ':' + number.ToString(System.Globalization.CultureInfo.InvariantCulture);
      }

      public static DevObjectType GetDevType(UserObjectType type)
      {
         switch (type)
         {
            case UserObjectType.Domain:
               return DevObjectType.Domain;
            case UserObjectType.Folder:
               return DevObjectType.Folder;
            case UserObjectType.Form:
               return DevObjectType.Form;
            case UserObjectType.ImageLib:
               return DevObjectType.ImageLib;
            case UserObjectType.Module:
               return DevObjectType.Module;
            case UserObjectType.Style:
               return DevObjectType.Style;
            case UserObjectType.Table:
               return DevObjectType.Table;
            // Values with no case are passed to Cell.CheckExpectedValue with the enum default as
            // the expected value; if that returns, they map to DevObjectType.None.
            default:
               Cell.CheckExpectedValue(default(UserObjectType), type);
               return DevObjectType.None;
         }
      }
   }
}
