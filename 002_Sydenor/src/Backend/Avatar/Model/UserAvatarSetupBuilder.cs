/*
 * Builds avatar setups on a private deep copy of the starting setup and returns a fresh deep copy
 * from Build. Neither the input setup nor earlier results change when more calls follow. Calls
 * chain in any order, and a later change to the same category wins. A preset applies its parts one
 * by one, just like single changes do.
 */
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Avatar.Model
{
    /// <summary>
    /// Builds a <see cref="UserAvatarSetup"/> from a preset and part changes. A changed part
    /// replaces the part of its category.
    /// </summary>
    public class UserAvatarSetupBuilder
    {
        private readonly UserAvatarSetup setup;

        public UserAvatarSetupBuilder() : this(new UserAvatarSetup())
        {
        }

        public UserAvatarSetupBuilder(UserAvatarSetup setup)
        {
            // A null starting setup gives an empty one.
            this.setup = setup?.DeepCopy() ?? new UserAvatarSetup();
        }

        public UserAvatarSetupBuilder WithPreset(AvatarPresetData preset)
        {
            if (preset == null)
                return this;
            // The preset id is recorded even when the preset has no parts.
            setup.PresetId = preset.Id;
            return WithChangedParts(preset.Parts);
        }

        public UserAvatarSetupBuilder WithGaragePreset(AvatarGaragePresetData preset)
        {
            if (preset == null)
                return this;
            setup.PresetId = preset.Id;
            return WithChangedParts(preset.Parts);
        }

        public UserAvatarSetupBuilder WithChangedPart(AvatarPart part)
        {
            if (part == null)
                return this;
            // Example: with frame A and helmet B, changing the frame to C leaves helmet B and
            // frame C, with C now last in the list.
            setup.Parts.RemoveAll(p => p.Category == part.Category);
            setup.Parts.Add(new AvatarPart { Id = part.Id, Category = part.Category, Color = part.Color });
            return this;
        }

        public UserAvatarSetupBuilder WithChangedParts(IEnumerable<AvatarPart> parts)
        {
            foreach (var part in parts ?? Enumerable.Empty<AvatarPart>())
                WithChangedPart(part);
            return this;
        }

        /// <summary>
        /// Changes only the clothing and bike parts; the body categories of the setup stay.
        /// </summary>
        public UserAvatarSetupBuilder WithChangedEquipmentParts(IEnumerable<AvatarPart> parts) =>
            WithChangedParts(parts?.Where(p => !UserAvatarSetup.BodyCategories.Contains(p.Category)));

        public UserAvatarSetup Build() => setup.DeepCopy();
    }
}
