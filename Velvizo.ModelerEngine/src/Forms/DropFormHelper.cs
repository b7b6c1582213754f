using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Commands.Solution;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Forms
{
    /// <summary>
    /// Implements <see cref="IDropHelper"/> for deleting a persistent form definition
    /// together with the records that refer to it in the solution tables.
    /// </summary>
    internal sealed class DropFormHelper : IDropHelper
    {
        private readonly long _formId;

        /// <summary>
        /// Creates a new instance. The form is identified by its unique ID.
        /// </summary>
        /// <param name="formId">Form identifier.</param>
        public DropFormHelper(long formId) => _formId = formId;

        /// <summary>
        /// Always returns <c>true</c>.
        /// </summary>
        public bool CodeOnlyConsumers => true;

        /// <summary>
        /// Always returns <c>true</c> with an empty error message; deleting a form needs no validation.
        /// </summary>
        public bool ValidateRequest(IConnection db, out string errorMessage)
        {
            errorMessage = "";
            return true;
        }

        /// <summary>
        /// Deletes dependencies, compiled output, style links, form record, and object record for this
        /// form ID.
        /// </summary>
        public void ExecuteValidated(ITransaction tx)
        {
            // Delete all related dependency, compiled, style link, form and object rows
            var tables = new System.Collections.Generic.List<SolutionDbBuilder.TablesEnum>();
            // Dependency, compiled, style link and form rows are deleted before the object row, so
            // the object entry is removed last.
            tables.Add(SolutionDbBuilder.TablesEnum.Dependency);
            tables.Add(SolutionDbBuilder.TablesEnum.Compiled);
            tables.Add(SolutionDbBuilder.TablesEnum.FormStyle);
            tables.Add(SolutionDbBuilder.TablesEnum.Form);
            tables.Add(SolutionDbBuilder.TablesEnum.Object);

            foreach (SolutionDbBuilder.TablesEnum table in tables)
            {
                // Each table is deleted by this form ID inside the same transaction as the others.
                DropObject.DeleteObjectRecords(tx, table, _formId);
            }
        }
    }
}
