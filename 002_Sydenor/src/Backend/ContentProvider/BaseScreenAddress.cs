/*
 * Turns a screen type into a one-component absolute address, or checks an existing address and
 * adopts it as a screen address. Each constructor passes a first component, parameters and a type
 * to the base address and then sets ScreenType.
 */
using System;
using System.Linq;

namespace Sydenor.Backend.ContentProvider
{
    public abstract class BaseScreenAddress : ContentContainerAddress, IScreenAddress, IFormattable
    {
        protected BaseScreenAddress(ScreenType screen, AddressParameters parameters)
            : base(screen.ToString(), parameters, AddressType.AbsoluteAddress)
        {
            ScreenType = screen;
        }

        /// <summary>
        /// The base call reads Components.First() before any check here, so an address with no
        /// components throws from First rather than with the messages below. Otherwise the single
        /// component must parse as a ScreenType name.
        /// </summary>
        protected BaseScreenAddress(IAddressable address)
            : base(address.Components.First(), address.Parameters, address.Type)
        {
            // When the source is already a screen address the checks below are skipped and
            // ScreenType is copied from it.
            if (address is IScreenAddress screenAddress)
            {
                ScreenType = screenAddress.ScreenType;
                return;
            }
            if (address.Components.Count != 1)
            {
                throw new ArgumentException(
                    $"Address has to be root address (screen address) [Path: {address.Path}]");
            }
            if (Enum.TryParse(address.Components[0], out ScreenType screen))
            {
                ScreenType = screen;
            }
            else
            {
                throw new ArgumentException(
                    $"Address has to be root address (screen address) with valid screen type [Path: {address.Path}]");
            }
        }

        /// <summary>
        /// Takes screenType as given without comparing it to the component. Only non-screen
        /// addresses get the single-component check, and the source's Type is kept even when it is
        /// relative.
        /// </summary>
        protected BaseScreenAddress(IAddressable address, ScreenType screenType)
            : base(address.Components.First(), address.Parameters, address.Type)
        {
            ScreenType = screenType;
            if (address is IScreenAddress)
            {
                return;
            }

            if (address.Components.Count != 1)
            {
                throw new ArgumentException(
                    $"Address has to be root address (screen address) [Path: {address.Path}]");
            }
        }
        
        public ScreenType ScreenType { get; }

        public override string ToString()
        {
            return $"Screen Address - {base.ToString()}";
        }

        /// <summary>
        /// A format starting with 'C' gives the compact form Path-[params], e.g.
        /// CollectionDetailScreen-[collection-slug=x]; any other format falls back to ToString.
        /// </summary>
        string IFormattable.ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format) || format.Length < 1 || format[0] != 'C')
            {
                return ToString();
            }

            return $"{Path}-[{Parameters}]";
        }
    }
}
