/*
 * Holds rider and bike weight and converts them to and from four bytes, as two unsigned 16-bit
 * counts of 0.01 steps. Values built from numbers are clamped to 0–655.35, the largest range 65535
 * steps of 0.01 can hold. The byte constructor lets the base class check the length and then
 * decodes the two counts.
 */
using System;
using PeldaRia.Maths;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.StagesCycling;

public class SystemWeightParams : BaseParams
{
	private const double RiderWeightMin = 0.0;

	private const double RiderWeightMax = 655.35;

	private const double BikeWeightMin = 0.0;

	private const double BikeWeightMax = 655.35;

	private const double WeightResolution = 0.01;

	public double RiderWeight { get; }

	public double BikeWeight { get; }

	public SystemWeightParams(IDeviceEnvironment environment)
		: this(environment.UserWeight, environment.BikeWeight)
	{
	}

	public SystemWeightParams(double userWeight, double bikeWeight)
	{
		RiderWeight = VTMath.Clamp(userWeight, RiderWeightMin, RiderWeightMax);
		BikeWeight = VTMath.Clamp(bikeWeight, BikeWeightMin, BikeWeightMax);
	}

	public SystemWeightParams(byte[] data)
		: base(data, 4)
	{
		// Offsets 0 and 2 hold rider and bike weight; for example, a raw count of 7500 decodes to
		// 75.00.
		RiderWeight = data.ToUInt16(0) * WeightResolution;
		BikeWeight = data.ToUInt16(2) * WeightResolution;
	}

	public override int GetHashCode()
	{
		// 397 mixes the two hashes, so swapping the rider and bike values usually gives a
		// different hash.
		return RiderWeight.GetHashCode() * 397 ^ BikeWeight.GetHashCode();
	}

	protected override byte[] GenerateBytes()
	{
		using global::Sydenor.Backend.Utils.IO.MemoryStreamWriter memoryStreamWriter = new global::Sydenor.Backend.Utils.IO.MemoryStreamWriter();
		// Rounding avoids floating-point truncation: 75.004 / 0.01 gives 7500.4, which rounds to
		// 7500. The clamping keeps the quotient within ushort.
		memoryStreamWriter.Write((ushort)Math.Round(RiderWeight / WeightResolution));
		memoryStreamWriter.Write((ushort)Math.Round(BikeWeight / WeightResolution));
		return memoryStreamWriter.GetBytes();
	}
}
