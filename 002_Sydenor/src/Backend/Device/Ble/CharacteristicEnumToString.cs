/*
 * Turns heart-rate characteristic enums into localized display text. SensorLocation and
 * BodySensorLocation each get their own overload. Each listed value is looked up through
 * Translation.I18n.Settings.Get, with a key built from enum followed by the type name and member
 * name, for example enumSensorLocationLeftCrank. Any value not listed falls through to the literal
 * Unknown, which is returned untranslated. Adding an enum member therefore needs both a new switch
 * arm here and a matching translation key, or the UI will show Unknown.
 */
using Sydenor.Backend.Device.Ble.HeartRate;

namespace Sydenor.Backend.Device.Ble {
    public static class CharacteristicEnumToString {
        /// <summary>
        /// Seventeen SensorLocation values are mapped; every translation call passes true as its
        /// second argument.
        /// </summary>
        public static string ToString(SensorLocation type) => type switch {
            SensorLocation.Other                   => Translation.I18n.Settings.Get("enumSensorLocationOther", true),
            SensorLocation.TopOfShoe               => Translation.I18n.Settings.Get("enumSensorLocationTopOfShoe", true),
            SensorLocation.InShoe                  => Translation.I18n.Settings.Get("enumSensorLocationInShoe", true),
            SensorLocation.Hip                     => Translation.I18n.Settings.Get("enumSensorLocationHip", true),
            SensorLocation.FrontWheel              => Translation.I18n.Settings.Get("enumSensorLocationFrontWheel", true),
            SensorLocation.LeftCrank               => Translation.I18n.Settings.Get("enumSensorLocationLeftCrank", true),
            SensorLocation.RightCrank              => Translation.I18n.Settings.Get("enumSensorLocationRightCrank", true),
            SensorLocation.LeftPedal               => Translation.I18n.Settings.Get("enumSensorLocationLeftPedal", true),
            SensorLocation.RightPedal              => Translation.I18n.Settings.Get("enumSensorLocationRightPedal", true),
            SensorLocation.FrontHub                => Translation.I18n.Settings.Get("enumSensorLocationFrontHub", true),
            SensorLocation.RearDropout             => Translation.I18n.Settings.Get("enumSensorLocationRearDropout", true),
            SensorLocation.Chainstay               => Translation.I18n.Settings.Get("enumSensorLocationChainstay", true),
            SensorLocation.RearWheel               => Translation.I18n.Settings.Get("enumSensorLocationRearWheel", true),
            SensorLocation.RearHub                 => Translation.I18n.Settings.Get("enumSensorLocationRearHub", true),
            SensorLocation.Chest                   => Translation.I18n.Settings.Get("enumSensorLocationChest", true),
            SensorLocation.Spider                  => Translation.I18n.Settings.Get("enumSensorLocationSpider", true),
            SensorLocation.ChainRing               => Translation.I18n.Settings.Get("enumSensorLocationChainRing", true),
            _ => "Unknown"
        };

        /// <summary>
        /// Keys use the enumBodySensorLocation prefix, so they stay distinct from the
        /// SensorLocation keys even where member names match, such as Other and Chest.
        /// </summary>
        public static string ToString(BodySensorLocation type) => type switch {
            BodySensorLocation.Other    => Translation.I18n.Settings.Get("enumBodySensorLocationOther", true),
            BodySensorLocation.Chest    => Translation.I18n.Settings.Get("enumBodySensorLocationChest", true),
            BodySensorLocation.Wrist    => Translation.I18n.Settings.Get("enumBodySensorLocationWrist", true),
            BodySensorLocation.Finger   => Translation.I18n.Settings.Get("enumBodySensorLocationFinger", true),
            BodySensorLocation.Hand     => Translation.I18n.Settings.Get("enumBodySensorLocationHand", true),
            BodySensorLocation.EarLobe  => Translation.I18n.Settings.Get("enumBodySensorLocationEarLobe", true),
            BodySensorLocation.Foot     => Translation.I18n.Settings.Get("enumBodySensorLocationFoot", true),
            _ => "Unknown"
        };
    }
}
