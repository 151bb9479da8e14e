/// <summary>
/// Each member is a distinct power of two, so values combine as bits; for example, Button1 |
/// Shifter1 = 17. Without [Flags], ToString on such a combination prints the number.
/// </summary>
public enum ButtonStatus {
  
  [global::Google.Protobuf.Reflection.OriginalName("BUTTON1")] Button1 = 1,
  
  [global::Google.Protobuf.Reflection.OriginalName("BUTTON2")] Button2 = 2,
  
  [global::Google.Protobuf.Reflection.OriginalName("BUTTON3")] Button3 = 4,
  
  [global::Google.Protobuf.Reflection.OriginalName("BUTTON4")] Button4 = 8,
  
  [global::Google.Protobuf.Reflection.OriginalName("SHIFTER1")] Shifter1 = 16,
  
  [global::Google.Protobuf.Reflection.OriginalName("SHIFTER2")] Shifter2 = 32,
  
  [global::Google.Protobuf.Reflection.OriginalName("SHIFTER3")] Shifter3 = 64,
}
