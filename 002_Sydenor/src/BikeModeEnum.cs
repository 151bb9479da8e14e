/// <summary>
/// Protobuf-mapped bike mode; OriginalName keeps each value's .proto name.
/// </summary>
public enum BikeModeEnum {
  
  [global::Google.Protobuf.Reflection.OriginalName("BIKE_MODE_ERG")] BikeModeErg = 0,
  
  [global::Google.Protobuf.Reflection.OriginalName("BIKE_MODE_BIKE")] BikeModeBike = 1,
}
