using System;

namespace Sydenor.Backend.Device.Ble.Elite
{
    /// <summary>
    /// Represents a single button event from Elite Square device.
    /// </summary>
    public class EliteSquareButtonEvent : IEquatable<EliteSquareButtonEvent>
    {
        /// <summary>
        /// Button number (1-20).
        /// </summary>
        public int ButtonNumber { get; }
        
        /// <summary>
        /// True if button is pressed, False if released.
        /// </summary>
        public bool IsPressed { get; }

        public EliteSquareButtonEvent(int buttonNumber, bool isPressed)
        {
            // The range 1-20 matches the 10 bytes × 2 nibbles produced by the buttons parser. A
            // higher count would throw here.
            if (buttonNumber < 1 || buttonNumber > 20)
                throw new ArgumentOutOfRangeException(nameof(buttonNumber), "Button number must be between 1 and 20");

            ButtonNumber = buttonNumber;
            IsPressed = isPressed;
        }

        public bool Equals(EliteSquareButtonEvent other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Equality is by value on both fields, and GetHashCode is built from the same fields,
            // so it stays consistent.
            return ButtonNumber == other.ButtonNumber && IsPressed == other.IsPressed;
        }

        public override bool Equals(object obj) => Equals(obj as EliteSquareButtonEvent);

        public override int GetHashCode() => HashCode.Combine(ButtonNumber, IsPressed);
    }
}
