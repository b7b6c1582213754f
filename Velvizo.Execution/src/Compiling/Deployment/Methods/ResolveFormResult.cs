using Velvizo.Execution.Compiling.Deployment.Blocks;

namespace Velvizo.Execution.Compiling.Deployment.Methods
    {
    /// <summary>
    /// Represents the resolution of a form.
    /// </summary>
    sealed class ResolveFormResult
        {
        /// <summary>
        /// Gets or sets the compiled module.
        /// </summary>
        public CompiledModule Module
            {
            // Holds the module the form was resolved in, together with its package and form name,
            // as one result.
            get;
            set;
            }

        /// <summary>
        /// Gets or sets the name of the package.
        /// </summary>
        public string PackageName
            {
            get;
            set;
            }

        /// <summary>
        /// Gets or sets the name of the form.
        /// </summary>
        public string FormName
            {
            // Bare form name; combined with PackageName and Module it identifies the resolved
            // form.
            get;
            set;
            }
        }
    }
