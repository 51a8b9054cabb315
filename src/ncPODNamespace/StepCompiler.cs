/*
 * Models a step generator that runs 75 accumulator ticks per millisecond. Each tick adds velReg to
 * a 15-bit fraction, and each wrap past 32767 moves the full step count by one in velReg's
 * direction. moveTo picks the velReg that would cover the remaining distance in one millisecond,
 * clamped to the Int16 range, and then simulates that millisecond.
 */
using System;

namespace ncPODNamespace
{
	class StepCompiler
	{
		private const int fractionalRate = 75;
		private const int fractionalScale = 32768;

		private int currentFullStepCounter = 0;
		private Int16 currentFractionalStepCounter = 0;
		private Int16 velReg = 0;

		private void determineVelReg(double desiredPositionInSteps)
		{
			double stepChange = desiredPositionInSteps - CurrentPositionInSteps;
			double x = (stepChange * fractionalScale) / fractionalRate;
			if (x < Int16.MinValue) velReg = Int16.MinValue;
			else if (x > Int16.MaxValue) velReg = Int16.MaxValue;
			else velReg = (Int16)x;
		}

		private void simulateOneMillisecond()
		{
			for (int dummy = 0; dummy < fractionalRate; dummy++)
			{
				currentFractionalStepCounter += velReg;
				// For example, velReg −436 from 0 gives −436, which is masked to 32332, and the
				// full count drops to −1; the position is then −1 + 32332/32768.
				if (currentFractionalStepCounter < 0)
				{
					currentFractionalStepCounter &= 0x7fff;
					if (velReg > 0)
					{
						currentFullStepCounter += 1;
					}
					else
					{
						currentFullStepCounter += -1;
					}
				}
			}
		}

		private double CurrentPositionInSteps
		{
			get
			{
				return currentFullStepCounter + (double)currentFractionalStepCounter / fractionalScale;
			}
		}

		internal void moveTo(double desiredPositionInSteps)
		{
			determineVelReg(desiredPositionInSteps);
			simulateOneMillisecond();
		}

		internal Int16 VelReg
		{
			get
			{
				return velReg;
			}
		}
	}
}
