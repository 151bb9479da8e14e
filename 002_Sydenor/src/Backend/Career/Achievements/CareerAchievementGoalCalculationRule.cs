/*
 * Pairs an in-app updatable goal name with an action that updates a goal's data from a
 * string-keyed map of doubles. The constructor rejects a null action with ArgumentNullException,
 * and the name is stored unchecked.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Career.Achievements
{
    public class CareerAchievementGoalCalculationRule
    {
        public CareerInAppUpdateableAchievementsGoals Name { get; }
        public Action<CareerAchievementGoalData, Dictionary<string,double>> CalculationFunc { get; }

        public CareerAchievementGoalCalculationRule(CareerInAppUpdateableAchievementsGoals name, Action<CareerAchievementGoalData, Dictionary<string,double>> calculationFunc)
        {
            Name = name;
            CalculationFunc = calculationFunc ?? throw new ArgumentNullException(nameof(calculationFunc), $"The calculation function cannot be null!");
        }
    }
}
