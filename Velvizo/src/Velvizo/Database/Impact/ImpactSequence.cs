/*
 * Keeps an ordered list of steps; InsertStep places a step before existing ones, with List bounds
 * rules, and Steps is a read-only view of the same live list, so later additions show through it.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.Database.Impact
{
	public sealed class ImpactSequence
	{
		private readonly List<IImpactStep> _steps;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddStep(IImpactStep step)
		{
			_steps.Add(step);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void InsertStep(int index, IImpactStep step)
		{
			_steps.Insert(index, step);
		}

		public IReadOnlyList<IImpactStep> Steps
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _steps;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ImpactSequence()
		{
			_steps = new List<IImpactStep>();
		}
	}
}
