using System;
using System.Linq;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.Utils
{
	/// <summary>
	/// Utils class for formatting and converting metrics and other units
	/// </summary>
	public static class Units
	{
		#region Constants
		public const string NA = "N/A";
		#endregion

		#region DISTANCE
		/// <summary>
		/// Formats Distance using parts
		/// <example>1,24 km, 0,01 km, 210 m, 12.00 mi, 1.00 mi, 1023 ft</example>
		/// </summary>
		public static string[] FormatDistanceParts(this double meters, UnitSystem unitSystem, int? decimalPlaces = null)
		{
			switch(unitSystem)
			{
				case UnitSystem.Metric:
					// The absolute value is tested, so -500 m stays in metres just like 500 m.
					if(Math.Abs(meters) < MetersBound)
						return MetersFormatter.FormatParts(meters);

					var kilometers = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Kilometer);

					// decimalPlaces applies only once the value has reached kilometres. Values
					// under the metre bound ignore it and always use whole metres.
					if(decimalPlaces.HasValue)
						return new UnitFormatter(Unit.Kilometer, decimalPlaces.Value).FormatParts(kilometers);

					// This test is not absolute, so a large negative distance keeps the
					// two-decimal formatter.
					if(kilometers >= BigKilometersBound)
						return BigKilometersFormatter.FormatParts(kilometers);

					return KilometresFormatter.FormatParts(kilometers);
				case UnitSystem.English:
					var feet = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Feet);

					// The English switch point is 1000 ft, about 305 m, which is well below the
					// metric 1000 m point.
					if(Math.Abs(feet) < FeetBound)
						return FeetFormatter.FormatParts(feet);

					var miles = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Mile);

					if(decimalPlaces.HasValue)
						return new UnitFormatter(Unit.Mile, decimalPlaces.Value).FormatParts(miles);

					if(miles >= BigMilesBound)
						return BigMilesFormatter.FormatParts(miles);

					return MilesFormatter.FormatParts(miles);
			}

			// This is reached only for a UnitSystem value other than Metric or English, and
			// callers receive null in that case.
			return null;
		}

		/// <summary>
		/// Formats distances so that results use a common unit (e.g. "1999 m" and "2.01 km" instead of "1999 m" and "0.01 km")
		/// <example>1,24 km, 0,01 km, 210 m, 12.00 mi, 1.00 mi, 1023 ft</example>
		/// </summary>
		public static string[] FormatDistanceParts(UnitSystem unitSystem, params double[] valuesInMetres)
		{
			// Enumerable.Max throws on an empty sequence, so empty or null input is rejected here
			// with a clearer message.
			if(valuesInMetres == null || valuesInMetres.Length == 0)
				throw new ArgumentException("Values to format are not provided.");

			switch(unitSystem)
			{
				case UnitSystem.Metric:
					// All values share one unit, picked by the largest absolute value. For
					// example, 999 m and 2010 m both become km ("1.00 km", "2.01 km") rather than
					// mixing "999 m" with km.
					var maxMetersAbs = valuesInMetres.Max(x => Math.Abs(x));

					if(maxMetersAbs < MetersBound)
						return MetersFormatter.FormatParts(valuesInMetres);

					var kilometers = valuesInMetres
						.Select(x => UnitConverter.ConvertLength(x, Unit.Meter, Unit.Kilometer))
						.ToArray();

					// Only the largest magnitude decides the two-decimal or whole-kilometre
					// formatter, so every value gets the same precision.
					var maxKilometresAbs = kilometers.Max(x => Math.Abs(x));

					if(maxKilometresAbs < BigKilometersBound)
						return KilometresFormatter.FormatParts(kilometers);

					return BigKilometersFormatter.FormatParts(kilometers);
				case UnitSystem.English:
					var feet = valuesInMetres
						.Select(x => UnitConverter.ConvertLength(x, Unit.Meter, Unit.Feet))
						.ToArray();

					var maxFeetAbs = feet.Max(x => Math.Abs(x));

					if(maxFeetAbs < FeetBound)
						return FeetFormatter.FormatParts(feet);

					// Miles are converted from the original metres, not from the feet array, which
					// avoids compounding conversion rounding.
					var miles = valuesInMetres
						.Select(x => UnitConverter.ConvertLength(x, Unit.Meter, Unit.Mile))
						.ToArray();

					var maxMilesAbs = miles.Max(x => Math.Abs(x));

					if(maxMilesAbs < BigMilesBound)
						return MilesFormatter.FormatParts(miles);

					return BigMilesFormatter.FormatParts(miles);
			}

			return null;
		}

		/// <summary>
		/// Gets distance unit.
		/// </summary>
		/// <param name="alwaysKmOrMiles">use "km"/"mi"? if false uses "m"/"ft"</param>
		public static string GetDistanceUnit(double meters, UnitSystem unitSystem,
			bool alwaysKmOrMiles = false, Unit sourceUnit = Unit.Meter)
		{
			// This returns the same unit that ConvertDistance picks for the same arguments,
			// because both read from one ConvertDistanceAndUnit result.
			return ConvertDistanceAndUnit(meters, unitSystem, alwaysKmOrMiles, sourceUnit).Item2;
		}

		/// <summary>
		/// Converts distance.
		/// </summary>
		/// <param name="alwaysKmOrMiles">use "km"/"mi"? if false uses "m"/"ft"</param>
		public static double ConvertDistance(double meters, UnitSystem unitSystem,
			bool alwaysKmOrMiles = false, Unit sourceUnit = Unit.Meter)
		{
			return ConvertDistanceAndUnit(meters, unitSystem, alwaysKmOrMiles, sourceUnit).Item1;
		}

		public static (double, string) ConvertDistanceAndUnit(double meters, UnitSystem unitSystem,
			bool alwaysKmOrMiles = false, Unit sourceUnit = Unit.Meter)
		{
			// sourceUnit lets callers pass a length that is not in metres. The meters parameter
			// then holds a value in that unit.
			var toUnit = (unitSystem == UnitSystem.English) ? Unit.Feet : Unit.Meter;
			var bound = (unitSystem == UnitSystem.English) ? FeetBound : MetersBound;
			var value = UnitConverter.ConvertLength(meters, sourceUnit, toUnit);
			// The unit is chosen from the value in metres or feet, while the returned number is
			// converted again from sourceUnit. A caller passing kilometres still gets a consistent
			// pair. For example, 1500 m in Metric gives (1.5, "km"). In English, 300 m is about
			// 984 ft, which is under FeetBound, so it stays (984.3, "ft").
			if(alwaysKmOrMiles || (Math.Abs(value) >= bound))
				toUnit = (unitSystem == UnitSystem.English) ? Unit.Mile : Unit.Kilometer;
			return (UnitConverter.ConvertLength(meters, sourceUnit, toUnit), UnitFormatter.FormatUnit(toUnit));
		}

		/// <summary>
		/// Formats Distance using parts
		/// <example>1,20 km, 1,20 km, 1200 m, 12.00 mi, 1.05 mi, 1200 ft</example>
		/// </summary>
		public static string[] FormatDistanceParts(
			double meters, UnitSystem unitSystem,
			UnitFormatter kilometersLong, UnitFormatter kilometersShort,
			UnitFormatter milesLong, UnitFormatter milesShort)
		{
			switch(unitSystem)
			{
				case UnitSystem.Metric:
					if(Math.Abs(meters) < MetersBound)
						return MetersFormatter.FormatParts(meters);

					var kilometers = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Kilometer);

					// Here the long/short switch is a fixed 10 km or 10 mi, not BigKilometersBound
					// or BigMilesBound. The caller supplies both formatters, so it controls the
					// precision on each side of 10.
					if(kilometers >= 10)
						return kilometersLong.FormatParts(kilometers);

					return kilometersShort.FormatParts(kilometers);
				case UnitSystem.English:
					var feet = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Feet);

					if(Math.Abs(feet) < FeetBound)
						return FeetFormatter.FormatParts(feet);

					var miles = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Mile);

					if(miles >= 10)
						return milesLong.FormatParts(miles);

					return milesShort.FormatParts(miles);
			}

			return null;
		}

		/// <summary>
		/// Formats distance using UnitFormat.Style1
		/// <example>1,24 km, 12.0 mi, 210 m, 1023 ft</example>
		/// </summary>
		public static string FormatDistance(this double meters, UnitSystem unitSystem)
		{
			// The parts come from the overload without decimalPlaces, so the default bounds and
			// formatters apply.
			return UnitFormatter.Format(FormatDistanceParts(meters, unitSystem), UnitFormat.Style1);
		}
		#endregion

		#region ENERGY
		/// <summary>
		/// Formats Energy using parts
		/// <example>1 kJ, 0 kJ, 210 J</example>
		/// </summary>
		public static string[] FormatEnergyParts(double joules)
		{
			// The switch to kilojoules happens at 1 kJ, so 999 J shows in joules and 1500 J shows
			// as whole kilojoules.
			if(Math.Abs(joules) < JoulesBound)
				return JoulesFormatter.FormatParts(joules);

			var kilojoules = UnitConverter.ConvertEnergy(joules, Unit.Joule, Unit.Kilojoule);

			return KilojoulesFormatter.FormatParts(kilojoules);
		}

		/// <summary>
		/// Formats Energy using UnitFormat.Style1
		/// <example>1 kJ, 0 kJ, 210 J</example>
		/// </summary>
		public static string FormatEnergy(double joules)
		{
			return UnitFormatter.Format(FormatEnergyParts(joules), UnitFormat.Style1);
		}

		/// <summary>
		/// Formats calories using parts
		/// <example>122 kcal</example>
		/// <param name="kcal">in kcal</param>
		/// </summary>
		public static string[] FormatCaloriesParts(double kcal)
		{
			return CaloriesFormatter.FormatParts(kcal);
		}

		/// <summary>
		/// Formats calories using UnitFormat.Style1
		/// <example>122 kcal</example>
		/// </summary>
		public static string FormatCalories(double kcal)
		{
			return UnitFormatter.Format(FormatCaloriesParts(kcal), UnitFormat.Style1);
		}
		#endregion

		#region ELEVATION
		/// <summary>
		/// Formats Elevation/Climb value in metres using parts
		/// <example>1324 m, 2456 ft</example>
		/// </summary>
		public static string[] FormatClimbParts(double meters, UnitSystem unitSystem)
		{
			switch(unitSystem)
			{
				case UnitSystem.Metric:
					// NOTE
					// don't convert meters to kilometers because Climb should always be shown in meters
					return MetersFormatter.FormatParts(meters);
				case UnitSystem.English:
					var feet = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Feet);

					return FeetFormatter.FormatParts(feet);
			}

			return null;
		}

		/// <summary>
		/// Formats Elevation/Climb values in metres using parts and using a common unit (e.g. "1324 m, 2456 ft" instead of "1324 m, 10 ft")
		/// </summary>
		/// <param name="valuesInMetres">values in metres</param>
		public static string[] FormatClimbParts(UnitSystem unitSystem, params double[] valuesInMetres)
		{
			switch(unitSystem)
			{
				case UnitSystem.Metric:
					// NOTE
					// don't convert meters to kilometers because Climb should always be shown in meters
					return MetersFormatter.FormatParts(valuesInMetres);
				case UnitSystem.English:
					// Every climb value is converted to feet and formatted together, so all of
					// them share the feet unit.
					var feet = valuesInMetres
						.Select(x => UnitConverter.ConvertLength(x, Unit.Meter, Unit.Feet))
						.ToArray();

					return FeetFormatter.FormatParts(feet);
			}

			return null;
		}

		/// <summary>
		/// Climb/Elevation unit is always fixed (Meters for Metric, Feet oterwise).
		/// </summary>
		public static double ConvertClimb(double meters, UnitSystem unitSystem, Unit sourceUnit = Unit.Meter)
		{
			// The target unit depends only on unitSystem and never switches to km or mi, unlike
			// ConvertDistance.
			var toUnit = (unitSystem == UnitSystem.English) ? Unit.Feet : Unit.Meter;
			return UnitConverter.ConvertLength(meters, sourceUnit, toUnit);
		}

		public static string GetClimbUnit(UnitSystem unitSystem, Unit sourceUnit = Unit.Meter)
		{
			var toUnit = (unitSystem == UnitSystem.English) ? Unit.Feet : Unit.Meter;

			return UnitFormatter.FormatUnit(toUnit);
		}

		/// <summary>
		/// Formats Elevation/Climb value in meters using UnitFormat.Style1
		/// <example>1324 m, 2456 ft</example>
		/// </summary>
		public static string FormatClimb(double meters, UnitSystem unitSystem)
		{
			return UnitFormatter.Format(FormatClimbParts(meters, unitSystem), UnitFormat.Style1);
		}
		#endregion

		#region SPEED
		/// <summary>
		/// Formats Speed value in meters/second using parts
		/// <example>35.0 km/h, 22.0 mph</example>
		/// </summary>
		public static string[] FormatSpeedParts(this double metersPerSecond, UnitSystem unitSystem, int decimalPlaces = 1)
		{
			switch(unitSystem)
			{
				case UnitSystem.Metric:
					var kph = UnitConverter.ConvertSpeed(metersPerSecond, Unit.MetersPerSecond, Unit.KilometersPerHour);

					// The default of one decimal reuses the shared formatter. Any other precision
					// builds a new UnitFormatter on every call.
					if(decimalPlaces != 1)
						return new UnitFormatter(Unit.KilometersPerHour, decimalPlaces).FormatParts(kph);
					else
						return KilometersPerHourFormatter.FormatParts(kph);
				case UnitSystem.English:
					var mph = UnitConverter.ConvertSpeed(metersPerSecond, Unit.MetersPerSecond, Unit.MilesPerHour);

					if(decimalPlaces != 1)
						return new UnitFormatter(Unit.MilesPerHour, decimalPlaces).FormatParts(mph);
					else
						return MilesPerHourFormatter.FormatParts(mph);
			}

			return null;
		}

		public static string FormatSpeedValue(double metersPerSecond, UnitSystem unitSystem)
		{
			switch(unitSystem)
			{
				case UnitSystem.Metric:
					var kph = UnitConverter.ConvertSpeed(metersPerSecond, Unit.MetersPerSecond, Unit.KilometersPerHour);
					// This returns only the number with one decimal, without a unit, for callers
					// that lay out the unit themselves.
					return KilometersPerHourFormatter.FormatValue(kph);
				case UnitSystem.English:
					var mph = UnitConverter.ConvertSpeed(metersPerSecond, Unit.MetersPerSecond, Unit.MilesPerHour);
					return MilesPerHourFormatter.FormatValue(mph);
			}

			return null;
		}

		/// <summary>
		/// Formats Speed value in meters/second using UnitFormat.Style1
		/// <example>35.0 km/h, 22.0 mph</example>
		/// </summary>
		public static string FormatSpeed(this double metersPerSecond, UnitSystem unitSystem)
		{
			return UnitFormatter.Format(FormatSpeedParts(metersPerSecond, unitSystem), UnitFormat.Style1);
		}
		#endregion

		#region WEIGHT
		/// <summary>
		/// Formats Weight value using Parts
		/// <example>81 kg, 180 lb</example>
		/// <param name="kilograms">Weight in kg</param>
		/// </summary>
		public static string[] FormatWeightParts(double kilograms, UnitSystem unitSystem)
		{
			switch(unitSystem)
			{
				case UnitSystem.Metric:
					return KilogramsFormatter.FormatParts(kilograms);
				case UnitSystem.English:
					// Mass is converted before formatting. For example, 81 kg is about 178.6 lb.
					var lb = UnitConverter.ConvertMass(kilograms, Unit.Kilogram, Unit.Pound);

					return PoundsFormatter.FormatParts(lb);
			}

			return null;
		}

		/// <summary>
		/// Formats Weight value using UnitFormat.Style1
		/// <example>81 kg, 180 lb</example>
		/// <param name="kilograms">Weight in kg</param>
		/// </summary>
		public static string FormatWeight(double kilograms, UnitSystem unitSystem)
		{
			return UnitFormatter.Format(FormatWeightParts(kilograms, unitSystem), UnitFormat.Style1);
		}
		#endregion

		#region HEIGHT
		/// <summary>
		/// Formats Height value using Parts
		/// <example>180 cm, 71 in</example>
		/// <param name="meters">Height in metres</param>
		/// </summary>
		public static string[] FormatHeightParts(double meters, UnitSystem unitSystem)
		{
			switch(unitSystem)
			{
				case UnitSystem.Metric:
					// Height is converted to centimetres or inches and shown as whole numbers. For
					// example, 1.80 m gives 180 cm, or about 71 in.
					var cm = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Centimeter);

					return CentiMetersFormatter.FormatParts(cm);
				case UnitSystem.English:
					var inches = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Inch);

					return InchFormatter.FormatParts(inches);
			}

			return null;
		}

		/// <summary>
		/// Formats Height value using UnitFormat.Style1
		/// <example>180 cm, 71 in</example>
		/// <param name="meters">Height in metres</param>
		/// </summary>
		public static string FormatHeight(double meters, UnitSystem unitSystem)
		{
			return UnitFormatter.Format(FormatHeightParts(meters, unitSystem), UnitFormat.Style1);
		}
		#endregion

		#region POWER
		/// <summary>
		/// Formats Power value using parts
		/// <example>120 w</example>
		/// <param name="watts">Power in W</param>
		/// </summary>
		public static string[] FormatPowerParts(double watts)
		{
			return WattsFormatter.FormatParts(watts);
		}

		/// <summary>
		/// Formats Power value
		/// <example>120</example>
		/// <param name="watts">Power in W</param>
		/// </summary>
		public static string FormatPowerValue(double watts)
		{
			return WattsFormatter.FormatValue(watts);
		}

		/// <summary>
		/// Formats Power value using UnitFormat.Style1
		/// <example>120 w</example>
		/// <param name="watts">Power in W</param>
		/// </summary>
		public static string FormatPower(this double watts, UnitFormat unitFormat = UnitFormat.Style1)
		{
			return UnitFormatter.Format(FormatPowerParts(watts), unitFormat);
		}

		/// <summary>
		/// <example>109-123 w</example>
		/// </summary>
		public static string FormatPowerRange(double startWatts, double endWatts)
		{
			var parts = WattsFormatter.FormatParts(startWatts, endWatts);

			// With two values, FormatParts yields start, end and unit. The two numbers are joined
			// with a hyphen and the unit is written once, e.g. "109-123 w". Both numbers pass
			// through one formatter call, so they share its precision.
			return UnitFormatter.Format(new string[] { parts[0] + "-" + parts[1], parts[2] }, UnitFormat.Style1);
		}
		#endregion

		#region SLOPE
		/// <summary>
		/// Formats Slope value using parts
		/// <example>1.3%</example>
		/// <param name="slope">Slope in percents (124, -23)</param>
		/// </summary>

		public static string[] FormatSlopeParts(double slope, bool forcePlusSign = false)
		{
			var res = SlopeFormatter.FormatParts(slope);

			// Only strictly positive slopes get the "+"; zero and negative values are left as the
			// formatter wrote them. The sign is added to the number part, not the unit.
			if(forcePlusSign && (slope > 0))
				res[0] = "+" + res[0];

			return res;
		}
		/// <summary>
		/// Formats Slope value using UnitFormat.Style1
		/// <example>1.3%</example>
		/// <param name="slope">Slope in percents (124, -23)</param>
		/// </summary>
		public static string FormatSlope(double slope)
		{
			return UnitFormatter.Format(FormatSlopeParts(slope), UnitFormat.Style1);
		}
		#endregion

		#region HEART/CADENCE
		/// <summary>
		/// Formats HeartRate value using parts
		/// <example>164 bpm</example>
		/// <param name="beatsPerMinute">HeartRate in beats/per minute</param>
		/// </summary>
		public static string[] FormatHeartRateParts(double beatsPerMinute)
		{
			return BeatsPerMinuteFormatter.FormatParts(beatsPerMinute);
		}

		/// <summary>
		/// Formats HeartRate value
		/// <example>164</example>
		/// <param name="beatsPerMinute">HeartRate in beats/per minute</param>
		/// </summary>
		public static string FormatHeartRateValue(double beatsPerMinute)
		{
			return BeatsPerMinuteFormatter.FormatValue(beatsPerMinute);
		}

		/// <summary>
		/// Formats HeartRate value using UnitFormat.Style1
		/// <example>164 bpm</example>
		/// <param name="beatsPerMinute">HeartRate in beats/per minute</param>
		/// </summary>
		public static string FormatHeartRate(double beatsPerMinute)
		{
			return UnitFormatter.Format(FormatHeartRateParts(beatsPerMinute), UnitFormat.Style1);
		}

		/// <summary>
		/// Formats Cadence value using parts
		/// <example>164 rpm</example>
		/// <param name="revolutionsPerMinute">Cadence in revolutions/per minute</param>
		/// </summary>
		public static string[] FormatCadenceParts(double revolutionsPerMinute)
		{
			return RevolutionsPerMinuteFormatter.FormatParts(revolutionsPerMinute);
		}

		/// <summary>
		/// Formats Cadence value
		/// <example>164</example>
		/// <param name="revolutionsPerMinute">Cadence in revolutions/per minute</param>
		/// </summary>
		public static string FormatCadenceValue(double revolutionsPerMinute)
		{
			return RevolutionsPerMinuteFormatter.FormatValue(revolutionsPerMinute);
		}

		/// <summary>
		/// Formats Cadence value using UnitFormat.Style1
		/// <example>164 rpm</example>
		/// <param name="revolutionsPerMinute">Cadence in revolutions/per minute</param>
		/// </summary>
		public static string FormatCadence(double revolutionsPerMinute)
		{
			return UnitFormatter.Format(FormatCadenceParts(revolutionsPerMinute), UnitFormat.Style1);
		}

		/// <summary>
		/// Formats running Cadence value using parts
		/// <example>164 spm</example>
		/// <param name="stepsPerMinute">Cadence in steps/per minute</param>
		/// </summary>
		public static string[] FormatStepsPerMinuteParts(double stepsPerMinute)
		{
			return StepsPerMinuteFormatter.FormatParts(stepsPerMinute);
		}

		/// <summary>
		/// Formats running Cadence value
		/// <example>164</example>
		/// <param name="stepsPerMinute">Cadence in steps/per minute</param>
		/// </summary>
		public static string FormatStepsPerMinuteValue(double stepsPerMinute)
		{
			return StepsPerMinuteFormatter.FormatValue(stepsPerMinute);
		}

		/// <summary>
		/// Formats running Cadence value using UnitFormat.Style1
		/// <example>164 spm</example>
		/// <param name="stepsPerMinute">Cadence in steps/per minute</param>
		/// </summary>
		public static string FormatStepsPerMinute(double stepsPerMinute)
		{
			return UnitFormatter.Format(FormatStepsPerMinuteParts(stepsPerMinute), UnitFormat.Style1);
		}
		#endregion

		#region PACE
		/// <summary>
		/// Formats Pace value in minutes/kilometer using parts
		/// <example>5:39 / km</example>
		/// </summary>
		public static string[] FormatPaceParts(double minutesPerKilometer, UnitSystem unitSystem)
		{
			// The value string is built first and shares its unit-system switch with the unit
			// below. Both parts therefore always describe the same system.
			var value = FormatPaceValue(minutesPerKilometer, unitSystem);

			switch(unitSystem)
			{
				case UnitSystem.Metric:
					return new string[]
					{
						value,
						UnitFormatter.FormatUnit(Unit.MinutesPerKilometer)
					};
				case UnitSystem.English:
					return new string[]
					{
						value,
						UnitFormatter.FormatUnit(Unit.MinutesPerMile)
					};
			}

			return null;
		}

		/// <summary>
		/// Formats Pace value in minutes/kilometer
		/// <example>5:39</example>
		/// </summary>
		/// <param name="minutesPerKilometer">Pace in minutes/km</param>
		public static string FormatPaceValue(double minutesPerKilometer, UnitSystem unitSystem)
		{
			switch(unitSystem)
			{
				case UnitSystem.Metric:
					// TimeFormatter takes seconds, so minutes are multiplied by 60. For example,
					// 5.65 min/km is 339 s, shown as "5:39".
					return TimeFormatter.Format(minutesPerKilometer * 60, TimeFormat.Style3);
				case UnitSystem.English:
					// Pace is time per distance, so converting to per-mile makes the number
					// larger. For example, 5:00 /km is about 8:03 /mi.
					var minutesPerMile = UnitConverter.ConvertPace(minutesPerKilometer,
						Unit.MinutesPerKilometer, Unit.MinutesPerMile);
					return TimeFormatter.Format(minutesPerMile * 60, TimeFormat.Style3);
			}

			return null;
		}

		/// <summary>
		/// Formats Pace value in minutes/kilometer using UnitFormat.Style1
		/// <example>5:39 / km</example>
		/// </summary>
		/// <param name="minutesPerKilometer">Pace in minutes/km</param>
		public static string FormatPace(double minutesPerKilometer, UnitSystem unitSystem)
		{
			return UnitFormatter.Format(FormatPaceParts(minutesPerKilometer, unitSystem), UnitFormat.Style1);
		}
		#endregion

		#region Memory
		/// <summary>
		/// Formats Memory value using parts
		/// <example>1.12 GB, 1.1 MB, 123 KB, 10 B</example>
		/// <param name="bytes">memory in bytes</param>
		/// </summary>
		public static string[] FormatMemoryParts(double bytes)
		{
			// The bounds rise from 1 KB through 1 MB to 1 GB, each expressed in bytes. Each test
			// is therefore reached only when the smaller ones failed, and anything at or above 1
			// GB falls through to gigabytes. The sign is ignored by using the absolute value.
			if(Math.Abs(bytes) < BytesBound)
				return BytesFormatter.FormatParts(bytes);

			if(Math.Abs(bytes) < KilobytesBound)
			{
				var kilobytes = UnitConverter.ConvertInformation(bytes, Unit.Byte, Unit.Kilobyte);

				return KilobytesFormatter.FormatParts(kilobytes);
			}

			if(Math.Abs(bytes) < MegabytesBound)
			{
				var megabytes = UnitConverter.ConvertInformation(bytes, Unit.Byte, Unit.Megabyte);

				return MegabytesFormatter.FormatParts(megabytes);
			}

			var gigabytes = UnitConverter.ConvertInformation(bytes, Unit.Byte, Unit.Gigabyte);

			return GigabytesFormatter.FormatParts(gigabytes);
		}

		/// <summary>
		/// Formats Memory value using UnitFormat.Style1
		/// <example>1.12 GB, 1.1 MB, 123 KB, 10 B</example>
		/// <param name="bytes">memory in bytes</param>
		/// </summary>
		public static string FormatMemory(double bytes)
		{
			return UnitFormatter.Format(FormatMemoryParts(bytes), UnitFormat.Style1);
		}
		#endregion

		#region Heart Rate zone
		public static string[] FormatZoneParts(int zoneIndex)
		{
			// The zone label is already complete, so it is paired with the unit string for
			// Unit.One to keep the usual two-part shape.
			return new string[] { FormatZone(zoneIndex), UnitFormatter.FormatUnit(Unit.One) };
		}

		public static string FormatZone(int zoneIndex)
		{
			// zoneIndex is zero-based, so 0 shows as "Z1" and 4 as "Z5".
			return string.Format("Z{0}", zoneIndex + 1);
		}
		#endregion

		#region FTP
		/// <summary>
		/// <example>98%</example>
		/// </summary>
		public static string[] FormatFtpParts(double ftpPercent)
		{
			return FtpFormatter.FormatParts(ftpPercent);
		}

		/// <summary>
		/// <example>98</example>
		/// </summary>
		public static string FormatFtpValue(double ftpPercent)
		{
			return FtpFormatter.FormatValue(ftpPercent);
		}

		/// <summary>
		/// <example>98-102</example>
		/// </summary>
		public static string FormatFtpValueRange(double startFtpPercent, double endFtpPercent)
		{
			// Each end is formatted separately and no unit is appended, e.g. "98-102".
			return FormatFtpValue(startFtpPercent) + "-" + FormatFtpValue(endFtpPercent);
		}

		public static string FormatFtp(double ftpPercent)
		{
			return UnitFormatter.Format(FormatFtpParts(ftpPercent), UnitFormat.Style1);
		}
		#endregion

		#region W/KG

		/// <summary>
		/// <example>4.2 w/kg</example>
		/// </summary>
		public static string[] FormatWkgParts(double wkgValue)
		{
			return WattKgFormatter.FormatParts(wkgValue);
		}

		/// <summary>
		/// <example>4.2</example>
		/// </summary>
		public static string FormatWkgValue(double wkgValue)
		{
			// NOTE
			// if Wkg >= 10: do not show decimals part
			// "If the number is more than 10.0, there is no point in measuring it above 1.0 anyway."
			if(wkgValue < 10)
				return WattKgFormatter.FormatValue(wkgValue);

			return WattKgAbove10Formatter.FormatValue(wkgValue);
		}

		public static string FormatWkg(double wkgValue)
		{
			return UnitFormatter.Format(FormatWkgParts(wkgValue), UnitFormat.Style1);
		}

		/// <summary>
		/// <example>2.1-2.3 w/kg</example>
		/// </summary>
		public static string FormatWkgRange(double startWkgValue, double endWkgValue)
		{
			var wkgParts = WattKgFormatter.FormatParts(startWkgValue, endWkgValue);

			// This works the same way as the power range: it joins elements 0 and 1 with a hyphen
			// and keeps element 2 as the single unit.
			return UnitFormatter.Format(new string[] { wkgParts[0] + "-" + wkgParts[1], wkgParts[2] }, UnitFormat.Style1);
		}
		#endregion

		#region Formatters/Constants
		public static readonly UnitFormatter PercentFormatter = new UnitFormatter(Unit.Percent, 0);
		public static readonly UnitFormatter CentiMetersFormatter = new UnitFormatter(Unit.Centimeter, 0);

		public static readonly UnitFormatter MetersFormatter = new UnitFormatter(Unit.Meter, 0);
		public static readonly UnitFormatter KilometresFormatter = new UnitFormatter(Unit.Kilometer, 2);
		public static readonly UnitFormatter BigKilometersFormatter = new UnitFormatter(Unit.Kilometer, 0);

		/// <summary>
		/// Static readonly fields are initialised in textual order. All the bounds are set before
		/// any public method can run, so the order only matters if another field initialiser starts
		/// to read one of them. MetersBound is 1 km expressed in metres, i.e. 1000.
		/// </summary>
		static readonly double MetersBound = UnitConverter.ConvertLength(1, Unit.Kilometer, Unit.Meter);
		static readonly double BigKilometersBound = 1000;

		public static readonly UnitFormatter InchFormatter = new UnitFormatter(Unit.Inch, 0);
		public static readonly UnitFormatter FeetFormatter = new UnitFormatter(Unit.Feet, 0);
		public static readonly UnitFormatter MilesFormatter = new UnitFormatter(Unit.Mile, 2);
		public static readonly UnitFormatter BigMilesFormatter = new UnitFormatter(Unit.Mile, 0);

		static readonly double FeetBound = 1000;
		static readonly double BigMilesBound = 1000;

		public static readonly UnitFormatter JoulesFormatter = new UnitFormatter(Unit.Joule, 0);
		public static readonly UnitFormatter KilojoulesFormatter = new UnitFormatter(Unit.Kilojoule, 0);

		static readonly double JoulesBound = UnitConverter.ConvertEnergy(1, Unit.Kilojoule, Unit.Joule);

		public static readonly UnitFormatter CaloriesFormatter = new UnitFormatter(Unit.Calorie, 0);

		public static readonly UnitFormatter KilometersPerHourFormatter = new UnitFormatter(Unit.KilometersPerHour, 1);
		public static readonly UnitFormatter MilesPerHourFormatter = new UnitFormatter(Unit.MilesPerHour, 1);

		public static readonly UnitFormatter KilogramsFormatter = new UnitFormatter(Unit.Kilogram, 1, DecimalPlacesFormat.Floating);
		public static readonly UnitFormatter PoundsFormatter = new UnitFormatter(Unit.Pound, 1, DecimalPlacesFormat.Floating);

		public static readonly UnitFormatter WattsFormatter = new UnitFormatter(Unit.Watt, 0);
		public static readonly UnitFormatter WattKgFormatter = new UnitFormatter(Unit.WattPerKg, 1);
		public static readonly UnitFormatter WattKgAbove10Formatter = new UnitFormatter(Unit.WattPerKg, 0);

		public static readonly UnitFormatter BeatsPerMinuteFormatter = new UnitFormatter(Unit.BeatsPerMinute, 0);
		public static readonly UnitFormatter RevolutionsPerMinuteFormatter = new UnitFormatter(Unit.RevolutionsPerMinute, 0);
		public static readonly UnitFormatter StepsPerMinuteFormatter = new UnitFormatter(Unit.StepsPerMinute, 0);
		public static readonly UnitFormatter SlopeFormatter = new UnitFormatter(Unit.Percent, 1);
		public static readonly UnitFormatter CadenceFormatter = new UnitFormatter(Unit.RevolutionsPerMinute, 0);

		public static readonly UnitFormatter BytesFormatter = new UnitFormatter(Unit.Byte, 0);
		public static readonly UnitFormatter KilobytesFormatter = new UnitFormatter(Unit.Kilobyte, 0);
		public static readonly UnitFormatter MegabytesFormatter = new UnitFormatter(Unit.Megabyte, 1);
		public static readonly UnitFormatter GigabytesFormatter = new UnitFormatter(Unit.Gigabyte, 2);

		/// <summary>
		/// These are derived from UnitConverter, so the switch points follow whatever byte multiple
		/// it uses for a kilobyte.
		/// </summary>
		static readonly double BytesBound = UnitConverter.ConvertInformation(1, Unit.Kilobyte, Unit.Byte);
		static readonly double KilobytesBound = UnitConverter.ConvertInformation(1, Unit.Megabyte, Unit.Byte);
		static readonly double MegabytesBound = UnitConverter.ConvertInformation(1, Unit.Gigabyte, Unit.Byte);

		public static readonly UnitFormatter FtpFormatter = new UnitFormatter(Unit.PercentFtp, 0);
		public static readonly UnitFormatter TssFormatter = new UnitFormatter(Unit.Tss, 0);
		#endregion
	}
}
