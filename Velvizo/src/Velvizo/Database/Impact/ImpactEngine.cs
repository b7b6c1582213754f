/*
 * Turns a target database description into an ordered list of steps and runs them inside a
 * transaction. CalculateImpact runs an ImpactCalculator against the transaction's parent
 * connection, forwarding its progress through AnalysisProgressUpdate, and passes the result to an
 * ImpactSequencer to get an ImpactSequence. ExecuteImpact either does this first or takes a
 * sequence that was already built, then runs each step in order while reporting through
 * ExecuteProgressUpdate.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;

namespace Velvizo.Database.Impact
{
	public sealed class ImpactEngine
	{
		private EventHandler<ImpactStepEventArgs> _analysisProgressUpdate;

		private EventHandler<ImpactStepEventArgs> _executeProgressUpdate;

		public event EventHandler<ImpactStepEventArgs> AnalysisProgressUpdate
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			add
			{
				// Lock-free subscription: retries the combine until the field was not changed by
				// another thread between the read and the swap.
				EventHandler<ImpactStepEventArgs> val = _analysisProgressUpdate;
				EventHandler<ImpactStepEventArgs> val2;
				do
				{
					val2 = val;
					EventHandler<ImpactStepEventArgs> val3 = (EventHandler<ImpactStepEventArgs>)(object)Delegate.Combine((Delegate)(object)val2, (Delegate)(object)value);
					val = Interlocked.CompareExchange<EventHandler<ImpactStepEventArgs>>(ref _analysisProgressUpdate, val3, val2);
				}
				while ((object)val != val2);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			remove
			{
				EventHandler<ImpactStepEventArgs> val = _analysisProgressUpdate;
				EventHandler<ImpactStepEventArgs> val2;
				do
				{
					val2 = val;
					EventHandler<ImpactStepEventArgs> val3 = (EventHandler<ImpactStepEventArgs>)(object)Delegate.Remove((Delegate)(object)val2, (Delegate)(object)value);
					val = Interlocked.CompareExchange<EventHandler<ImpactStepEventArgs>>(ref _analysisProgressUpdate, val3, val2);
				}
				while ((object)val != val2);
			}
		}

		public event EventHandler<ImpactStepEventArgs> ExecuteProgressUpdate
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			add
			{
				EventHandler<ImpactStepEventArgs> val = _executeProgressUpdate;
				EventHandler<ImpactStepEventArgs> val2;
				do
				{
					val2 = val;
					EventHandler<ImpactStepEventArgs> val3 = (EventHandler<ImpactStepEventArgs>)(object)Delegate.Combine((Delegate)(object)val2, (Delegate)(object)value);
					val = Interlocked.CompareExchange<EventHandler<ImpactStepEventArgs>>(ref _executeProgressUpdate, val3, val2);
				}
				while ((object)val != val2);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			remove
			{
				EventHandler<ImpactStepEventArgs> val = _executeProgressUpdate;
				EventHandler<ImpactStepEventArgs> val2;
				do
				{
					val2 = val;
					EventHandler<ImpactStepEventArgs> val3 = (EventHandler<ImpactStepEventArgs>)(object)Delegate.Remove((Delegate)(object)val2, (Delegate)(object)value);
					val = Interlocked.CompareExchange<EventHandler<ImpactStepEventArgs>>(ref _executeProgressUpdate, val3, val2);
				}
				while ((object)val != val2);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ExecuteImpact(ITransaction tx, IDatabaseSpecs dbSpecs)
		{
			// Calculation and execution share the same transaction, so the steps are computed from
			// the state seen through tx.Parent at this moment.
			ImpactSequence seq = CalculateImpact(tx, dbSpecs);
			RunSequence(tx, seq);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ExecuteImpact(ITransaction tx, ImpactSequence seq)
		{
			RunSequence(tx, seq);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ImpactSequence CalculateImpact(ITransaction tx, IDatabaseSpecs dbSpecs)
		{
			ImpactCalculator impactCalculator = new ImpactCalculator();
			impactCalculator.ProgressUpdate += CalculatorProgressHandler;
			ImpactSpecs impact = impactCalculator.Calculate(tx.Parent, dbSpecs);
			ImpactSequencer impactSequencer = new ImpactSequencer();
			return impactSequencer.Run(impact, tx.Parent, dbSpecs);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CalculatorProgressHandler(object sender, ImpactStepEventArgs e)
		{
			// Passes the calculator's arguments on unchanged but with this engine as sender, so
			// subscribers never see the calculator itself.
			_analysisProgressUpdate?.Invoke(this, e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PublishProgress(int currentStep, int totalSteps)
		{
			_executeProgressUpdate?.Invoke(this, new ImpactStepEventArgs(currentStep, totalSteps));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RunSequence(ITransaction tx, ImpactSequence seq)
		{
			// Starts at -1 so the first step is reported as 0; e.g. with 3 steps the reports are
			// 0/3, 1/3, 2/3 before each step, then 3/3 after the last.
			int num = -1;
			foreach (IImpactStep step in seq.Steps)
			{
				num++;
				PublishProgress(num, seq.Steps.Count);
				// A step that throws ends the loop, so the final completed report below is not
				// sent.
				step.Execute(tx);
			}
			PublishProgress(seq.Steps.Count, seq.Steps.Count);
		}
	}
}
