/*
 * Holds a table's id, name, description and owning package for search results and previews.
 * ToString returns the name, which may be null.
 */
#nullable enable


namespace Velvizo.ModelerEngine.Designers.Main {
    public sealed class TablePreview {
        public long Id {
            get; set;
        }

        public string? Name {
            get; set;
        }

        public string? Description {
            get; set;
        }

        public long PackageId {
            get; set;
        }

        public override string? ToString() {
            return Name;
        }
    }
}
