/// <summary>
/// Protobuf-mapped status whose values are declared out of numeric order: Dfu is 5, the operational
/// modes are 2 and 3, and 4 has no named member.
/// </summary>
public enum BikeStatus {
  
  [global::Google.Protobuf.Reflection.OriginalName("BIKE_STATUS_ERROR")] Error = 0,
  
  [global::Google.Protobuf.Reflection.OriginalName("BIKE_STATUS_SLEEP")] Sleep = 1,
  
  [global::Google.Protobuf.Reflection.OriginalName("BIKE_STATUS_DFU")] Dfu = 5,
  
  [global::Google.Protobuf.Reflection.OriginalName("OPERATIONAL_ERG_MODE")] OperationalErgMode = 2,
  
  [global::Google.Protobuf.Reflection.OriginalName("OPERATIONAL_BIKE_MODE")] OperationalBikeMode = 3,
}
