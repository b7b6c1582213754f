using System;
using System.Collections.Generic;

namespace Velvizo.Execution.Compiling.Deployment.Common {
    /// <summary>
    /// Table of variables for compiling and executing a program.
    /// </summary>
    [Serializable]
    public sealed class VariablesTable {
        /// <summary>
        /// The dictionary of variables assigned by name.
        /// </summary>
        private readonly Dictionary<string, int> _positions;
        /// <summary>
        /// The dictionary by variable position.
        /// </summary>
        private readonly Dictionary<int, string> _names;

        /// <summary>
        /// Determines whether the table contains specified variable by its name.
        /// </summary>
        /// <param name="name">The name of the variable.</param>
        /// <returns>True when the variable is in the table, false otherwise.</returns>
        public bool Contains(string name) {
            return _positions.ContainsKey(name);
        }
        /// <summary>
        /// Gets the name of the variable with the specified identifier.
        /// </summary>
        /// <param name="variableId">The identifier.</param>
        /// <returns>A string with the name of the variable.</returns>
        public string GetName(int variableId) {
            // Throws for an id never handed out by Add, including 0.
            return _names[variableId];
        }
        /// <summary>
        /// Adds the specified variable name.
        /// </summary>
        /// <param name="name">The name of the variable.</param>
        /// <returns>The index of the variable added to the table.</returns>
        public int Add(string name) {
            // Ids start at 1 and grow with the count, e.g. the third name added gets 3. Nothing is
            // ever removed, which keeps them unique.
            int n = _positions.Count + 1;
            // Adding a name twice throws here, before the reverse map is touched, so both maps
            // stay in step.
            _positions.Add(name, n);
            _names.Add(n, name);
            return n;
        }
        /// <summary>
        /// Tries to get the position or the specified variable name.
        /// </summary>
        /// <param name="name">The name of the variable.</param>
        /// <param name="row">On output, the position of the variable in the table if it exists.</param>
        /// <returns>True when successful, false otherwise.</returns>
        public bool TryGetRow(string name, out int row) {
            // Row is 0 when the name is missing; 0 is never a real id, since they start at 1.
            return _positions.TryGetValue(name, out row);
        }
        /// <summary>
        /// Gets the count of variables in the table.
        /// </summary>
        /// <value>An integer.</value>
        public int Count {
            get { return _positions.Count; }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="VariablesTable" /> class.
        /// </summary>
        public VariablesTable() {
            _positions = new Dictionary<string, int>();
            _names = new Dictionary<int, string>();
        }
    }
}
