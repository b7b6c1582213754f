/*
 * Reads one image library row, together with its object and package details through foreign-key
 * views, and then reads all of its ImageItem rows into a dictionary keyed by image number. The two
 * public loaders differ only in whether column 5, the binary data, is requested; without it, every
 * record's Data is null. FilterIconsOnly later prunes that dictionary in place, keeping only Ico
 * images.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Transport;
using static Velvizo.ModelerEngine.Transport.SolutionDbBuilder;

namespace Velvizo.ModelerEngine.Images
{
    /// <summary>
    /// Loads image library data from the solution DB including per-image binaries and
    /// provides a method to filter to icon-only results.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class ImageLibTree
    {
        [DataMember]
        public long ObjectId { get; set; }

        /// <summary>
        /// Keyed by ImageNbr; filled by LoadImages and pruned in place by FilterIconsOnly.
        /// </summary>
        [DataMember]
        public Dictionary<int, ImageItemRecord> Images { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public long PackageId { get; set; }

        [DataMember]
        public string PackageName { get; set; }

        /// <summary>
        /// Lighter variant: images carry number, name and type, with Data left null.
        /// </summary>
        public static ImageLibTree LoadImageWithoutBinaries(IConnection db, long objectId)
        {
            return LoadImageLib(db, objectId, false);
        }

        public static ImageLibTree LoadImageWithBinaries(IConnection db, long objectId)
        {
            return LoadImageLib(db, objectId, true);
        }

        private static ImageLibTree LoadImageLib(IConnection db, long objectId, bool includeBinaries)
        {
            long tableId = GetTableId(TablesEnum.ImageLib);
            string name = null, description = null, packageName = null;
            long packageId = 0;
            // Filtered on the object id, and only the first row found is used.
            using (ICursor cursor = db.CreateCursor(tableId, 0, 1))
            {
                SpecifyCursor(objectId, cursor);
                cursor.Open();
                // A missing library is reported through CursorNextRequired with the object id in
                // its message.
                CommonTools.CursorNextRequired(cursor, @"ImageLib with id " + objectId + " not found in db: ", objectId);
                // Reads 2 to 5 line up with the fields SpecifyCursor adds after base field 1:
                // object fields 3, 5 and 8, then the package name.
                cursor.Read(2, out packageId);
                cursor.Read(3, out name);
                cursor.Read(4, out description);
                cursor.Read(5, out packageName);
                return new ImageLibTree
                {
                    ObjectId = objectId,
                    Name = name,
                    Description = description,
                    PackageName = packageName,
                    PackageId = packageId,
                    Images = LoadImages(db, objectId, includeBinaries)
                };
            }
        }

        /// <summary>
        /// Removes all images whose Type is not Icon.
        /// </summary>
        public void FilterIconsOnly()
        {
            // Keys are gathered first and removed after the loop, because removing from a
            // Dictionary while enumerating it throws InvalidOperationException. Example: with keys
            // 1 (Ico), 2 (another type) and 3 (Ico), toRemove is {2} and keys 1 and 3 remain.
            HashSet<int> toRemove = new HashSet<int>();
            foreach (KeyValuePair<int, ImageItemRecord> pair in this.Images)
            {
                if (pair.Value.Type != CompiledImageType.Ico)
                {
                    toRemove.Add(pair.Key);
                }
            }
            foreach (int key in toRemove)
            {
                this.Images.Remove(key);
            }
        }

        /// <summary>
        /// Adds base field 1 with an equality condition on the object id, then walks two foreign
        /// keys so that the object row and its package row come back in the same cursor.
        /// </summary>
        private static void SpecifyCursor(long objectId, ICursor cursor)
        {
            cursor.Specs.AddField(1);
            cursor.Specs.AddEqualCondition(1, objectId);
            CursorView objectIL = cursor.Specs.BaseView.AddForeignKey(@"Object.ImageLib", 1);
            objectIL.AddField(3);
            objectIL.AddField(5); // Name
            objectIL.AddField(8); // Description
            // The package view contributes one field, the package name, read last in LoadImageLib.
            objectIL.AddForeignKey(@"Object.ImageLib.Package", 1).Fields.Add(2); // Name
        }

        private static Dictionary<int, ImageItemRecord> LoadImages(IConnection db, long objectId, bool includeBinaries)
        {
            Dictionary<int, ImageItemRecord> images = new Dictionary<int, ImageItemRecord>();
            long tableId = GetTableId(TablesEnum.ImageItem);
            int imageNbr = 0, typeInt = 0;
            string name = null;
            byte[] data = null;
            // Every image row of the library is read, because the only condition is on column 1.
            using (ICursor cursor = db.CreateCursor(tableId, 0, 0))
            {
                cursor.Specs.AddFieldRange(1, 4);
                if (includeBinaries)
                {
                    // Column 5 is requested only when binaries are wanted, so the lighter load
                    // never fetches image data.
                    cursor.Specs.AddField(5);
                }
                cursor.Specs.AddEqualCondition(1, objectId);
                cursor.Open();
                while (cursor.Next())
                {
                    cursor.Read(2, out imageNbr);
                    cursor.Read(3, out name);
                    cursor.Read(4, out typeInt);
                    if (includeBinaries)
                    {
                        cursor.Read(5, out data);
                    }
                    else
                    {
                        // Keeps Data null for every record when binaries were not requested.
                        data = null;
                    }
                    // Dictionary.Add throws ArgumentException if two rows of the library share an
                    // image number.
                    images.Add(imageNbr, new ImageItemRecord
                    {
                        ImageNbr = imageNbr,
                        Name = name,
                        Type = (CompiledImageType)typeInt,
                        Data = data
                    });
                }
            }
            return images;
        }
    }
}
