using System;

namespace Velvizo.Database.Impact
{
	/// <summary>
	/// Provides information about an <see cref="IImpactStep"/>.
	/// </summary>
	public sealed class ImpactStepEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of this class with the given properties.
		/// </summary>
		/// <param name="currentStep">Step being executed.</param>
		/// <param name="totalSteps">Number of total steps to be executed.</param>
		public ImpactStepEventArgs(int currentStep, int totalSteps)
		{
			CurrentStep = currentStep;
			TotalSteps = totalSteps;
		}

		/// <summary>
		/// Gets the step being executed.
		/// </summary>
		public int CurrentStep { get; set; }
		/// <summary>
		/// Gets the number of total steps to be executed.
		/// </summary>
		public int TotalSteps { get; set; }
		/// <summary>
		/// Gets the current percentage of execution completed based on the total number of steps.
		/// </summary>
		public int ProgressPercentage
		{
			get
			{
				// Reports 100 when TotalSteps is 0, which avoids dividing by zero. Otherwise the
				// value is floored and capped at 100: 2 of 3 gives 66, and 5 of 4 gives 100. A
				// negative CurrentStep is not clamped and gives a negative result.
				return TotalSteps == 0 ? 100 : Math.Min((int)Math.Floor((double)CurrentStep / TotalSteps * 100), 100);
			}
		}
	}
}
