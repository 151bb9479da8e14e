/*
 * Doubles raw cadence until ten consecutive doubled readings reach 250, then latches and returns
 * raw values for good. For example, raw 130 doubles to 260 and counts toward the ten.
 */
namespace Sydenor.Backend
{
	public class RunningCadenceHelper
	{
		private const int CadenceThreshold = 250;

		private const int exceededCounterThreshold = 10;

		private bool isSpm;

		private int exceededCounter;

		public double GetCadence(double rawCadence)
		{
			if (!isSpm)
			{
				double stepCadence = 2.0 * rawCadence;
				if (stepCadence >= CadenceThreshold)
				{
					exceededCounter++;
				}
				else
				{
					exceededCounter = 0;
				}
				if (exceededCounter >= exceededCounterThreshold)
				{
					isSpm = true;
					return rawCadence;
				}
				return stepCadence;
			}
			return rawCadence;
		}
	}
}
