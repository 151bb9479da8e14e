/*
 * Pairs a goal name with an action that updates a goal entry from a dictionary of named double
 * values. The constructor rejects a null action with ArgumentNullException but stores the name
 * without checking it.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Achievement
{
    public class CareerAchievementGoalCalculationRule
    {
        public CareerInAppUpdateableAchievementsGoals Name
        {
            get;
        }
        
        public Action<CareerAchievementGoalData, Dictionary<string, double>> CalculationFunc
        {
            get;
        }
        
        public CareerAchievementGoalCalculationRule(CareerInAppUpdateableAchievementsGoals name, Action<CareerAchievementGoalData, Dictionary<string, double>> calculationFunc)
        {
            Name = name;
            CalculationFunc = calculationFunc ?? throw new ArgumentNullException(nameof(calculationFunc), "The calculation function cannot be null!");
        }
    }
}
