/*
 * User preference keys with fixed codes 0 to 6, from DefaultEnvironment to SelectedNode.
 */
namespace Velvizo.ModelerEngine.Transport {
    public enum UserPreferenceType {
        DefaultEnvironment = 0,
        LastRunObjectId = 1,
        ExpandedFolders = 2,
        ExpandedPackages = 3,
        ExportPath = 4,
        ImportPath = 5,
        SelectedNode = 6,


    }
}
