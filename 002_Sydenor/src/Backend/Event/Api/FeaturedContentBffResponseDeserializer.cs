/*
 * Read-only System.Text.Json converter for featured tiles. It reads the whole tile as a JSON
 * document, maps contentType to an enum and deserializes the data payload into the matching
 * contract type. Once the document is parsed, an unknown type or a parse error turns the tile into
 * null with a warning and does not fail the surrounding deserialization.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.FeaturedContent.Api;
using PeldaRia.Logging;
using PeldaRia.Utils;
using ILogger = NLog.ILogger;

namespace Sydenor.Backend.Event.Api
{
  public class FeaturedContentBffResponseDeserializer : JsonConverter<FeaturedTilesContractData>
  {
    private static readonly ILogger Log = SydenorLogger.GetLogger();

    public override bool CanConvert(Type objectType)
    {
      return objectType == typeof(FeaturedTilesContractData);
    }

    public override FeaturedTilesContractData? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
      // ParseValue consumes the whole value and moves the reader past it, as a converter must. It
      // sits outside the try, so malformed JSON still throws to the caller.
      var json = JsonDocument.ParseValue(ref reader).RootElement;
      // Starts as Unknown so the catch block can log a type even when contentType was never read.
      var type = FeaturedTileContentType.Unknown;

      try
      {
        var typeStr = json.GetProperty("contentType").GetString() ?? string.Empty;

        // An unrecognised string is logged and returns null, so the caller gets a null tile rather
        // than an exception.
        if (!EnumUtils<FeaturedTileContentType>.TryConvert(typeStr, out type, false, true))
        {
          Log.Warn("Unknown featured tile content type: {Type}", typeStr);
          return null;
        }
            
        // contentCaptionTag may be absent, but a missing contentType or data throws
        // KeyNotFoundException and lands in the catch.
        var contentCaptionTag = json.TryGetProperty("contentCaptionTag", out var contentCaptionTagProperty) 
          ? contentCaptionTagProperty.GetString() 
          : null;

        var data = ParseFeaturedTileBasedOnType(json.GetProperty("data"), type, options);
        return new FeaturedTilesContractData
        {
          ContentCaptionTag = contentCaptionTag,
          Data = data
        };
      }
      catch (Exception ex)
      {
        Log.Warn(ex, "The featured tile could not be parsed! Tile: {Type} Err: {Err}", type, ex.Message);
        return null;
      }
    }

    private static object ParseFeaturedTileBasedOnType(JsonElement tileDataJson, FeaturedTileContentType type,
      JsonSerializerOptions options)
    {
      // Each known type turns the data element back into text and deserializes it with the same
      // options, so registered converters still apply. A contentType that converts to Unknown
      // reaches a throwing arm, which Read logs and turns into a null tile.
      return type switch
      {
        FeaturedTileContentType.Route => JsonSerializer.Deserialize<RouteContractData>(tileDataJson.GetRawText(),
          options),
        FeaturedTileContentType.Workout => JsonSerializer.Deserialize<WorkoutContractData>(tileDataJson.GetRawText(),
          options),
        FeaturedTileContentType.TrainingPlan => JsonSerializer.Deserialize<TrainingPlanContractData>(
          tileDataJson.GetRawText(), options),
        FeaturedTileContentType.Event => JsonSerializer.Deserialize<EventContractData>(tileDataJson.GetRawText(),
          options),
        // Unknown should be skipped earlier.
        FeaturedTileContentType.Unknown => throw new ArgumentOutOfRangeException(nameof(type),
          $"Unknown type of featured tile: {type}!"),
        _ => throw new ArgumentOutOfRangeException(nameof(type), $"Unknown type of featured tile: {type}!")
      };
    }

    public override void Write(Utf8JsonWriter writer, FeaturedTilesContractData value, JsonSerializerOptions options)
    {
      // Serializing a FeaturedTilesContractData while this converter is registered always throws.
      throw new InvalidOperationException("This converter is read-only.");
    }
  }
}
