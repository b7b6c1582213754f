using System;

namespace Velvizo.Execution.Compiling.Deployment.Common {
    /// <summary>
    /// Represents a named element from the metadata repository.
    /// </summary>
    [Serializable]
    public sealed class Descriptor {
        /// <summary>
        /// Gets or sets the name of the package.
        /// </summary>
        /// <value>The name of the package.</value>
        public string PackageName { get; set; }
        /// <summary>
        /// Gets or sets the name of the module.
        /// </summary>
        /// <value>The name of the module.</value>
        public string ModuleName { get; set; }
        /// <summary>
        /// Gets or sets the tail of the descriptor of the indetifier.
        /// </summary>
        /// <value>The tail.</value>
        public string Tail { get; set; }

        /// <summary>
        /// Tries to parse the specified identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="descriptor">On success, the descriptor associated to the identifier.</param>
        /// <returns>True on success, false otherwise.</returns>
        public static bool TryParse(string identifier, out Descriptor descriptor) {
            return TryParseInternal(identifier, false, out descriptor);
        }
        /// <summary>
        /// Tries to parse the specified identifier assuming that is a prefix.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="descriptor">On success, the descriptor associated to the identifier.</param>
        /// <returns>True on success, false otherwise.</returns>
        public static bool TryParsePartial(string identifier, out Descriptor descriptor) {
            return TryParseInternal(identifier, true, out descriptor);
        }
        /// <summary>
        /// Tries the parse internal.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="partial">Indicates whether it has to be parsed a full identifier or just a prefix.</param>
        /// <param name="descriptor">On success, the descriptor associated to the identifier.</param>
        /// <returns>True on success, false otherwise.</returns>
        private static bool TryParseInternal(string identifier, bool partial, out Descriptor descriptor) {
            // Leading dollar signs choose the form: none is a plain name, one is module-relative,
            // two give package and module. Three or more always fail below.
            int steps = CountSteps(identifier);
            identifier = identifier.Substring(steps);
            // Split keeps empty entries, so "$a..b" yields an empty middle name and is rejected;
            // with partial, only the last name may be empty, as in a prefix "$$p.m." still being
            // typed.
            string[] names = identifier.Split('.');
            if (!VerifyNonEmptyNames(names, partial)) {
                descriptor = null;
                return false;
            }

            // With no dollar sign the whole identifier becomes the tail, dots included, and
            // package and module stay empty.
            if (steps == 0) {
                descriptor = new Descriptor { PackageName = "", ModuleName = "", Tail = identifier };
                return true;
            }
            // Example: "$mod.x.y" gives module "mod" and tail "x.y". A bare "$" splits into one
            // empty name, so with partial it parses as an empty module.
            if (steps == 1 && names.Length >= 1) {
                descriptor = new Descriptor { PackageName = "", ModuleName = names[0], Tail = BuildTail(names, 1) };
                return true;
            }
            // Example: "$$pkg.mod.x" gives package "pkg", module "mod", tail "x"; "$$pkg" has one
            // name and fails.
            if (steps == 2 && names.Length >= 2) {
                descriptor = new Descriptor { PackageName = names[0], ModuleName = names[1], Tail = BuildTail(names, 2) };
                return true;
            }
            descriptor = null;
            return false;
        }
        /// <summary>
        /// Sets the default name of the package when it is left undefined.
        /// </summary>
        /// <param name="currentPackageName">The current package name.</param>
        public void SetDefaultPackage(string currentPackageName) {
            // Only fills an empty package, so an explicit package is never replaced.
            if (string.IsNullOrEmpty(PackageName)) {
                PackageName = currentPackageName;
            }
        }
        /// <summary>
        /// Converts descriptor to a NAMEOF string.
        /// </summary>
        /// <returns>A NAMEOF string.</returns>
        public string ToNameOf() {
            bool hasPackageName = !string.IsNullOrEmpty(PackageName);
            bool hasModuleName = !string.IsNullOrEmpty(ModuleName);
            bool hasTail = !string.IsNullOrEmpty(Tail);
            string moduleName = ModuleName ?? "";
            // The package form is written even when the module is empty, giving "NAMEOF:pkg." with
            // nothing after the dot.
            if (hasPackageName) {
                if (hasTail) {
                    return "NAMEOF:" + PackageName + "." + moduleName + "." + Tail;
                }
                return "NAMEOF:" + PackageName + "." + moduleName;
            }
            if (hasModuleName) {
                if (hasTail) {
                    return "$." + moduleName + "." + Tail;
                }
                return "$." + moduleName;
            }
            // Neither package nor module: the tail alone, which may be null.
            return Tail;
        }
        /// <summary>
        /// Counts the number of leading $ characters.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns>The number of counted leading $ characters.</returns>
        private static int CountSteps(string identifier) {
            int k = 0;
            // The bound check lets an all-dollar or empty identifier stop at its length.
            while (k < identifier.Length && identifier[k] == '$') {
                k++;
            }
            return k;
        }
        /// <summary>
        /// Verifies the that names are not null nor empty.
        /// </summary>
        /// <param name="names">The names.</param>
        /// <param name="partial">Indicates whether the whole identifier or just a prefix only is to be verified.</param>
        /// <returns>True when the names are not empty or null, false otherwise.</returns>
        private static bool VerifyNonEmptyNames(string[] names, bool partial) {
            int n = names.Length;
            if (partial) {
                // Partial skips the last name, and for a single name the loop runs zero times, so
                // any one-name prefix passes.
                n = names.Length - 1;
            }
            for (int i = 0; i < n; i++) {
                if (string.IsNullOrEmpty(names[i])) {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Builds the tail string for a descriptor parsed as a name of a package, a module and one or zero tail names.
        /// </summary>
        /// <param name="names">An array of names.</param>
        /// <param name="start">The position of the array to take for the tail.</param>
        /// <returns>The string of the tail for a descriptor.</returns>
        private static string BuildTail(string[] names, int start) {
            // Rejoins the remaining names with dots; a start past the end gives an empty tail, not
            // null.
            if (start < names.Length) {
                string z = names[start];
                for (int i = start + 1; i < names.Length; i++) {
                    z += "." + names[i];
                }
                return z;
            }
            return "";
        }
        /// <summary>
        /// Builds the left part of a URL by joining the package name and the module name.
        /// </summary>
        /// <returns>A string.</returns>
        public string BuildLeftURL() {
            if (string.IsNullOrEmpty(PackageName)) {
                return ModuleName;
            }
            // The package URL needs both names; a missing module leaves the result ending in "/".
            return "PACKAGE_URL_PREFIX" + PackageName + ".packages/" + ModuleName;
        }
        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString() {
            string tail = Tail ?? "";
            string moduleName = ModuleName ?? "";
            if (string.IsNullOrEmpty(PackageName)) {
                // Unlike ToNameOf, the module form always ends with a dot, so "$.mod." appears for
                // an empty tail, and null parts become empty strings.
                if (string.IsNullOrEmpty(ModuleName)) {
                    return tail;
                }
                return "$." + ModuleName + "." + tail;
            }
            return "NAMEOF:" + PackageName + "." + moduleName + "." + tail;
        }
    }
}
