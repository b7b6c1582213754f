using Velvizo;
using Velvizo.Extensibility;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Tables;
using Velvizo.Execution.Lexing;

namespace Velvizo.ModelerEngine.Code {
    /// <summary>
    /// Code search scopes
    /// </summary>
    public enum CodeSearchScope {
        /// <summary>
        /// Use only current document
        /// </summary>
        CurrentDocument,
        /// <summary>
        /// Use open documents
        /// </summary>
        OpenDocuments,
        /// <summary>
        /// Execute search on entire current package
        /// </summary>
        CurrentPackage,
        /// <summary>
        /// Execute search on entire solution
        /// </summary>
        EntireSolution
    }

    /// <summary>
    /// Direction in which a search moves from the current position in the code.
    /// </summary>
    public enum SearchDirection {
        Forward,
        Backwards
    }

}
