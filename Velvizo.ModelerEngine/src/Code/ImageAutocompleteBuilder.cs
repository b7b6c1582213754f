/*
 * Fills a caller-owned autocomplete list with the image names of one image library. It reads the
 * names from the solution database and appends them as Image entries in sorted order.
 */
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Code
{
    using System.Collections.Generic;

    internal sealed class ImageAutocompleteBuilder
    {
        /// <summary>
        /// Shared with the caller; entries are appended, and nothing already in the list is
        /// removed.
        /// </summary>
        private readonly List<AutocompleteEntry> _list;
        private readonly long _imageLibId;

        public ImageAutocompleteBuilder(List<AutocompleteEntry> list, long imageLibId)
        {
            _list = list;
            _imageLibId = imageLibId;
        }

        internal void LoadImages(IConnection db)
        {
            // All names are loaded before any are printed, so duplicate names are added only once
            // and in sorted order.
            var set = LoadImageNames(db);
            PrintImageNames(set);
        }

        private void PrintImageNames(SortedSet<string> set)
        {
            foreach (var name in set)
            {
                _list.Add(new AutocompleteEntry(name, AutocompleteEntryType.Image));
            }
        }

        private SortedSet<string> LoadImageNames(IConnection db)
        {
            var set = new SortedSet<string>();
            var tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.ImageItem);

            string name = default(string);
            using (var cursor = db.CreateCursor(tableId, 0, 0))
            {
                // Only rows whose field 1 equals this library id are read; an id with no matching
                // rows yields an empty set, and nothing is added.
                cursor.Specs.AddEqualCondition(1, _imageLibId);
                cursor.Specs.AddField(3);
                cursor.Open();

                while (cursor.Next())
                {
                    cursor.Read(1, out name);
                    set.Add(name);
                }
            }

            return set;
        }
    }
}
