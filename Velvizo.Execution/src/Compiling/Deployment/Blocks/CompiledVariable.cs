/*
 * Defines the three kinds of signature parameter, in, out and ref, each tied to a variable by
 * VariableId. ReadExchangeRecord copies the entry at a given position of an ExchangeRecord into
 * that variable in the execution context. WriteExchangeRecord copies the variable back into the
 * record at the same position. Each kind acts only in the directions its sense allows: in reads,
 * out writes, and ref does both.
 */
using Velvizo.Execution.SyntaxTree.Interfaces;
using System;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Compiling.Deployment.Blocks
{
    [Serializable]
    public sealed class SignatureParameterIn : ISignatureParameter
    {
        public ParameterSense Sense { [MethodImpl(MethodImplOptions.NoInlining)] get { return ParameterSense.ParameterIn; } }

        public int VariableId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string Name { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadExchangeRecord(Execution.Running.IExecutionContext context, Execution.Running.ExchangeRecord record, int position)
        {
            // Only the scalar value is copied in. Unlike the ref kind, the record's array at this
            // position is not transferred.
            context.SetVariableValue(VariableId, true, record.GetParameterValue(position));
        }

        /// <summary>
        /// Does nothing, so changes to an in parameter's variable never reach the record.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteExchangeRecord(Execution.Running.IExecutionContext context, Execution.Running.ExchangeRecord record, int position)
        {
        }
    }

    [Serializable]
    public sealed class SignatureParameterOut : ISignatureParameter
    {
        public ParameterSense Sense { [MethodImpl(MethodImplOptions.NoInlining)] get { return ParameterSense.ParameterOut; } }

        public int VariableId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string Name { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Does nothing, so the record's entry at this position is never copied into an out
        /// parameter's variable.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadExchangeRecord(Execution.Running.IExecutionContext context, Execution.Running.ExchangeRecord record, int position)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteExchangeRecord(Execution.Running.IExecutionContext context, Execution.Running.ExchangeRecord record, int position)
        {
            // Both the value and the array of the variable are written, so an array result reaches
            // the record as well as a scalar one.
            record.SetParameterValue(position, context.GetVariableValue(VariableId, true));
            record.SetArray(position, context.GetArray(VariableId, true));
        }
    }

    [Serializable]
    public sealed class SignatureParameterRef : ISignatureParameter
    {
        public ParameterSense Sense { [MethodImpl(MethodImplOptions.NoInlining)] get { return ParameterSense.ParameterRef; } }

        public int VariableId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string Name { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadExchangeRecord(Execution.Running.IExecutionContext context, Execution.Running.ExchangeRecord record, int position)
        {
            // Unlike the in kind, the array is copied too. Both value and array therefore pass in
            // here and, through WriteExchangeRecord, back out at the same position.
            context.SetVariableValue(VariableId, true, record.GetParameterValue(position));
            context.SetArray(VariableId, true, record.GetArray(position));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteExchangeRecord(Execution.Running.IExecutionContext context, Execution.Running.ExchangeRecord record, int position)
        {
            record.SetParameterValue(position, context.GetVariableValue(VariableId, true));
            record.SetArray(position, context.GetArray(VariableId, true));
        }
    }
}
