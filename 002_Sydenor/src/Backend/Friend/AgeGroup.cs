/*
 * Maps an age to a display band: under 19 gets a localized label that includes 19, then 19-34,
 * then five-year bands, and anything above 89 shows "89+".
 */
using Sydenor.Backend.Translation;

namespace Sydenor.Backend.Friend
{
	public class AgeGroup
	{
		private const int MinimumAge = 19;
		private const int MaximumAge = 89;

		private readonly int age;

		public AgeGroup(int age)
		{
			this.age = age;
		}

		public override string ToString()
		{
			if (age < MinimumAge)
			{
				return I18n.Get("AgeGroupLessThan", MinimumAge);
			}

			if (age > MaximumAge)
			{
				return $"{MaximumAge}+";
			}

			// For example, 47 gives (47 - 35) / 5 * 5 + 35 = 45, which prints "45-49"; integer
			// division drops the remainder.
			var minimumAgeGroup = age <= 34 ? MinimumAge : (age - 35) / 5 * 5 + 35;
			var maximumAgeGroup = minimumAgeGroup == MinimumAge ? 34 : minimumAgeGroup + 4;
			return $"{minimumAgeGroup}-{maximumAgeGroup}";
		}
	}
}
