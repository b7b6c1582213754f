/*
 * Holds one image of a library and moves it to and from the ImageItem table, whose columns 1 to 5
 * are library number, image number, name, type as an integer, and binary data. LoadFromSolution
 * finds a row by library and image number and relies on CommonTools.CursorNextRequired when none
 * matches. TryGetRecord looks a row up by library and name and reports absence through its return
 * value. SaveInsert builds the same five-column cell map in GetValues and inserts it as one row.
 */
using System;
using System.Runtime.Serialization;
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Transport;
using static Velvizo.ModelerEngine.Transport.SolutionDbBuilder;

namespace Velvizo.ModelerEngine.Images
{
    /// <summary>
    /// Image entry of an image library, with its persistence methods.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class ImageItemRecord
    {
        [DataMember]
        public int ImageNbr { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public CompiledImageType Type { get; set; }

        [DataMember]
        public byte[] Data { get; set; }

        /// <summary>
        /// Scalar fields are copied and Data is duplicated through GetCopyData, so changing bytes
        /// in the clone leaves the original untouched.
        /// </summary>
        public ImageItemRecord Clone()
        {
            return new ImageItemRecord
            {
                ImageNbr = this.ImageNbr,
                Name = this.Name,
                Type = this.Type,
                Data = GetCopyData()
            };
        }

        /// <summary>
        /// Null Data stays null; otherwise Array.Clone gives a shallow copy, which for a byte array
        /// is a full copy of the values.
        /// </summary>
        private byte[] GetCopyData()
        {
            if (Data == null) return null;
            return (byte[])Data.Clone();
        }

        public static ImageItemRecord LoadFromSolution(IConnection db, long imageLibNbr, int imageNbr)
        {
            long tableId = GetTableId(TablesEnum.ImageItem);
            string name = null;
            int typeInt = 0;
            byte[] data = null;
            // Filtered on library and image number, and only the first row found is read.
            using (ICursor cursor = db.CreateCursor(tableId, 0, 1))
            {
                cursor.Specs.AddFieldRange(1, 5);
                cursor.Specs.AddEqualCondition(1, imageLibNbr);
                cursor.Specs.AddEqualCondition(2, imageNbr);
                cursor.Open();
                // On no match, CursorNextRequired is given a message naming the image number
                // together with the number itself.
                CommonTools.CursorNextRequired(cursor, @"Image with number " + imageNbr + " has not been found in db", imageNbr);
                cursor.Read(3, out name);
                cursor.Read(4, out typeInt);
                cursor.Read(5, out data);
                // ImageNbr comes from the argument, not from column 2, because the condition on
                // column 2 already fixed it.
                return new ImageItemRecord
                {
                    Name = name,
                    ImageNbr = imageNbr,
                    Type = (CompiledImageType)typeInt,
                    Data = data
                };
            }
        }

        public static bool TryGetRecord(IConnection db, long libraryId, string imageName, out ImageItemRecord record)
        {
            long tableId = GetTableId(TablesEnum.ImageItem);
            int imageNbr = 0, typeInt = 0;
            byte[] data = null;
            // The lookup is by library and name (columns 1 and 3); if several rows matched, only
            // the first is returned.
            using (ICursor cursor = db.CreateCursor(tableId, 1, 1))
            {
                cursor.Specs.AddFieldRange(1, 5);
                cursor.Specs.AddEqualCondition(1, libraryId);
                cursor.Specs.AddEqualCondition(3, imageName);
                cursor.Open();
                // With no row, record is set to null and false is returned, so callers must check
                // the result before using record.
                if (cursor.Next())
                {
                    cursor.Read(2, out imageNbr);
                    cursor.Read(4, out typeInt);
                    cursor.Read(5, out data);
                    record = new ImageItemRecord
                    {
                        Name = imageName,
                        ImageNbr = imageNbr,
                        Type = (CompiledImageType)typeInt,
                        Data = data
                    };
                    return true;
                }
                record = null;
                return false;
            }
        }

        /// <summary>
        /// Inserts a single ImageItem row built by GetValues, bound to the imageLibId argument,
        /// since the record stores no library id of its own.
        /// </summary>
        public void SaveInsert(ITransaction tx, long imageLibId)
        {
            long tableId;
            System.Collections.Generic.Dictionary<int, Velvizo.Extensibility.Operation.Cell> values;
            GetValues(imageLibId, out tableId, out values);
            long recordId = 0;
            tx.GetTable(tableId).Editor.Insert(values, out recordId);
        }

        /// <summary>
        /// Keys are the column numbers that the load methods read back; Type is stored as its
        /// integer value, which the loaders cast back to CompiledImageType.
        /// </summary>
        private void GetValues(long imageLibId, out long tableId, out System.Collections.Generic.Dictionary<int, Velvizo.Extensibility.Operation.Cell> values)
        {
            tableId = GetTableId(TablesEnum.ImageItem);
            values = new System.Collections.Generic.Dictionary<int, Velvizo.Extensibility.Operation.Cell>();
            values.Add(1, imageLibId);
            values.Add(2, ImageNbr);
            values.Add(3, Name);
            values.Add(4, (int)Type);
            values.Add(5, Data);
        }
    }
}
