using System;
using System.Threading.Tasks;
using Velvizo.Execution.Running;

namespace Velvizo.Execution.Compiling.Deployment.Blocks {
    /// <summary>
    /// Represents an UI event on an element. In comparison to a trigger, events can handle parameters, i.e., multiple functions.
    /// </summary>
    [Serializable]
    public sealed class CompiledEvent {
        /// <summary>
        /// Gets or sets the element identifier on which the trigger is placed.
        /// </summary>
        /// <value>A string.</value>
        public string ElementId { get; set; }
        /// <summary>
        /// Gets or sets the attribute name of the trigger.
        /// </summary>
        /// <value>A string.</value>
        public string ElementAttribute { get; set; }
        /// <summary>
        /// Gets or sets the function to execute when the trigger is fired.
        /// </summary>
        /// <value>A <see cref="CompiledFunction"/>.</value>
        public CompiledFunction Function { get; set; }
        /// <summary>
        /// Executes the compiled event while using the specified context and record.
        /// </summary>
        /// <param name="context">The execution context.</param>
        /// <param name="record">The exchange record that contains the parameters that are passed to the event's function.</param>
        /// <returns>A task for awaiting.</returns>
        public async Task Execute(IExecutionContext context, ExchangeRecord record) {
            // Set before the function runs so code inside it can see which event fired.
            context.SetCurrentEvent(this);
            // The record passes the event's parameters to the function.
            await Function.Run(context, record);
            // Skipped if the function throws, which leaves this event set as current on the
            // context.
            context.ClearCurrentEvent();
        }
    }
}
