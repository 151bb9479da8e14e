/*
 * Central table of Bluetooth Low Energy identifiers: GATT service UUIDs, characteristic UUIDs and
 * two PnP vendor ids, all held as static members of nested classes. Entries of the form
 * 0000xxxx-0000-1000-8000-00805F9B34FB are Bluetooth SIG 16-bit assigned numbers expanded into the
 * standard Bluetooth Base UUID; the rest are full 128-bit vendor UUIDs written out in full. No
 * entry refers to another: a characteristic carries no link to its service, so pairing the two is
 * left to the code that reads these fields.
 */
using System;

namespace Sydenor.Backend.Device.Ble
{
    public static class BleApi
    {
        /// <summary>
        /// The order of entries has no meaning. Each Guid is parsed from its string when the class
        /// is first touched, so a malformed string would surface as a TypeInitializationException
        /// on first access to any member of Services.
        /// </summary>
        public static class Services
        {
            public static Guid Battery = new("0000180F-0000-1000-8000-00805F9B34FB");
            public static Guid Csc = new("00001816-0000-1000-8000-00805F9B34FB");
            public static Guid CyclingPower = new("00001818-0000-1000-8000-00805F9B34FB");
            public static Guid DeviceInfo = new("0000180A-0000-1000-8000-00805F9B34FB");
            public static Guid FitnessMachine = new("00001826-0000-1000-8000-00805F9B34FB");
            public static Guid HeartRate = new("0000180D-0000-1000-8000-00805F9B34FB");
            public static Guid Rsc = new("00001814-0000-1000-8000-00805F9B34FB");
            /// <summary>
            /// From here on the services are vendor-specific 128-bit UUIDs; their characteristics
            /// in Characteristics mostly keep the same trailing groups and change only the first
            /// group.
            /// </summary>
            public static Guid CycleOps = new("C0F4013A-A837-4165-BAB9-654EF70747C6");
            public static Guid GymConnect = new("A026EE07-0A7D-4AB3-97FA-F1500F9FEB8B");
            public static Guid EliteTrainers = new("347B0001-7635-408B-8918-8FF3949CE592");
            public static Guid StagesConfiguration = new("0C46BEAF-9C22-48FF-AE0E-C6EAE1A2F4E5");
            public static Guid TacxFec = new("6E40FEC1-B5A3-F393-E0A9-E50E24DCCA9E");
            public static Guid TechnoGymSt = new("A913BFC0-929E-11E5-B928-0002A5D5C51B");
            public static Guid WattbikeAtom = new("B4CC1223-BC02-4CAE-ADB9-1217AD2860D1");
            public static Guid WattbikeAtomX = new("BABF1723-CEDB-444C-88C3-C672C7A59806");
            public static Guid WattbikeProton = new("BF123223-CABB-4EA4-A48E-FF072837244B");
            /// <summary>
            /// ZwiftV1 is a full 128-bit UUID, whereas ZwiftV2 is written in Bluetooth Base UUID
            /// form with the 16-bit value FC82.
            /// </summary>
            public static Guid ZwiftV1 = new("00000001-19CA-4651-86E5-FA29DCDD09D1");
            public static Guid ZwiftV2 = new("0000FC82-0000-1000-8000-00805F9B34FB");
            public static Guid Bkool = new("F03EEE01-4910-473C-BE46-960948C2F59C");
            /// <summary>
            /// GemFwUpdate, GymConnect and the Wahoo entries share the trailing groups
            /// 0A7D-4AB3-97FA-F1500F9FEB8B and differ only in the two hex digits after A026EE.
            /// </summary>
            public static Guid GemFwUpdate = new("A026EE01-0A7D-4AB3-97FA-F1500F9FEB8B");
            public static Guid Cable1 = new("4B480001-6E6F-7274-6870-6F6C65656E67");
            public static Guid Cable1530 = new("00001530-1212-EFDE-1523-6F6C65656E67");
            public static Guid WahooStearingAndBreaking = new("A026EE0D-0A7D-4AB3-97FA-F1500F9FEB8B");
            public static Guid Wahoo3 = new("A026EE03-0A7D-4AB3-97FA-F1500F9FEB8B");
            public static Guid Wahoo6 = new("A026EE06-0A7D-4AB3-97FA-F1500F9FEB8B");
            public static Guid WahooB = new("A026EE0B-0A7D-4AB3-97FA-F1500F9FEB8B");
            public static Guid TaxcTrainingService = new("FE031000-17D0-470A-8798-4AD3E1C1F35B");
            public static Guid CycplusBc2 = new("6E400001-B5A3-F393-E0A9-E50E24DCCA9E");
            public static Guid Muov = new("14580001-0574-4A8E-BA7C-ED79E9FE65AE");
            public static Guid BikeControl = new("D273F680-D548-419D-B9D1-FA0472345229");
        };

        /// <summary>
        /// The standard entries follow the Bluetooth Base UUID pattern. For example, HrMeasurement
        /// 2A37 and BodySensorLocation 2A38 belong under HeartRate 180D, and CscMeasurement,
        /// CscFeature and ScControlPoint belong under Csc 1816.
        /// </summary>
        public static class Characteristics
        {
            public static Guid HrMeasurement = new("00002A37-0000-1000-8000-00805F9B34FB");
            public static Guid BodySensorLocation = new("00002A38-0000-1000-8000-00805F9B34FB");
            public static Guid CscMeasurement = new("00002A5B-0000-1000-8000-00805F9B34FB");
            public static Guid CscFeature = new("00002A5C-0000-1000-8000-00805F9B34FB");
            /// <summary>
            /// SensorLocation 2A5D is one UUID that the Bluetooth specification uses in the Cycling
            /// Speed and Cadence, Cycling Power and Running Speed and Cadence services alike.
            /// </summary>
            public static Guid SensorLocation = new("00002A5D-0000-1000-8000-00805F9B34FB");
            public static Guid ScControlPoint = new("00002A55-0000-1000-8000-00805F9B34FB");
            public static Guid CyclingPowerMeasurement = new("00002A63-0000-1000-8000-00805F9B34FB");
            public static Guid CyclingPowerVector = new("00002A64-0000-1000-8000-00805F9B34FB");
            public static Guid CyclingPowerFeature = new("00002A65-0000-1000-8000-00805F9B34FB");
            public static Guid CyclingPowerControlPoint = new("00002A66-0000-1000-8000-00805F9B34FB");
            /// <summary>
            /// Fitness Machine characteristics are not kept together: the training-status and
            /// supported-range entries for the same service appear further down.
            /// </summary>
            public static Guid FitnessMachineFeature = new("00002ACC-0000-1000-8000-00805F9B34FB");
            public static Guid FitnessMachineControlPoint = new("00002AD9-0000-1000-8000-00805F9B34FB");
            public static Guid IndoorBikeData = new("00002AD2-0000-1000-8000-00805F9B34FB");
            public static Guid FitnessMachineStatus = new("00002ADA-0000-1000-8000-00805F9B34FB");
            /// <summary>
            /// FirmwareRevision through PnPId are the standard characteristics of the Device
            /// Information service, DeviceInfo 180A.
            /// </summary>
            public static Guid FirmwareRevision = new("00002A26-0000-1000-8000-00805F9B34FB");
            public static Guid HardwareRevision = new("00002A27-0000-1000-8000-00805F9B34FB");
            public static Guid SoftwareRevision = new("00002A28-0000-1000-8000-00805F9B34FB");
            public static Guid ManufactureNameString = new("00002A29-0000-1000-8000-00805F9B34FB");
            public static Guid ModelNumber = new("00002A24-0000-1000-8000-00805F9B34FB");
            public static Guid SerialNumber = new("00002A25-0000-1000-8000-00805F9B34FB");
            public static Guid PnPId = new("00002A50-0000-1000-8000-00805F9B34FB");
            public static Guid BatteryLevel = new("00002A19-0000-1000-8000-00805F9B34FB");
            public static Guid RscMeasurement = new("00002A53-0000-1000-8000-00805F9B34FB");
            public static Guid RscFeature = new("00002A54-0000-1000-8000-00805F9B34FB");
            public static Guid TreadmillData = new("00002ACD-0000-1000-8000-00805F9B34FB");
            public static Guid StepClimberData = new("00002ACF-0000-1000-8000-00805F9B34FB");
            public static Guid StairClimberData = new("00002AD0-0000-1000-8000-00805F9B34FB");
            public static Guid RowerData = new("00002AD1-0000-1000-8000-00805F9B34FB");
            /// <summary>
            /// The CycleOps characteristics share no trailing groups with the CycleOps service
            /// UUID, so neither can be derived from the other.
            /// </summary>
            public static Guid CycleOpsControlPoint = new("CA31A533-A858-4DC7-A650-FDEB6DAD4C14");
            public static Guid CycleOpsFtmsSystemWeight = new("0D18A170-5498-11E9-8647-D663BD873D93");
            /// <summary>
            /// Elite characteristics keep the 7635-408B-8918-8FF3949CE592 tail of the EliteTrainers
            /// service 347B0001 and vary only the first group.
            /// </summary>
            public static Guid EliteBreak = new("347B0010-7635-408B-8918-8FF3949CE592");
            public static Guid EliteOutOfRange = new("347B0011-7635-408B-8918-8FF3949CE592");
            public static Guid EliteSystemWeight = new("347B0018-7635-408B-8918-8FF3949CE592");
            public static Guid EliteTrainerCapabilities = new("347B0019-7635-408B-8918-8FF3949CE592");
            public static Guid EliteStatusSquareBike = new("347B0043-7635-408B-8918-8FF3949CE592");
            public static Guid EliteStatusButtonsBike = new("347B0045-7635-408B-8918-8FF3949CE592");
            /// <summary>
            /// Read and write pairs sit one step apart: Stages uses BEB0 and BEB1 after service
            /// BEAF, and Tacx FEC uses FEC2 and FEC3 after service FEC1.
            /// </summary>
            public static Guid StagesRead = new("0C46BEB0-9C22-48FF-AE0E-C6EAE1A2F4E5");
            public static Guid StagesWrite = new("0C46BEB1-9C22-48FF-AE0E-C6EAE1A2F4E5");
            public static Guid TacxFecRead = new("6E40FEC2-B5A3-F393-E0A9-E50E24DCCA9E");
            public static Guid TacxFecWrite = new("6E40FEC3-B5A3-F393-E0A9-E50E24DCCA9E");
            public static Guid TechnoGymStSimulation = new("58094966-498C-470D-8051-37E617A13895");
            /// <summary>
            /// For Zwift the service is 00000001, and the characteristics run 00000002 async,
            /// 00000003 Rx and 00000004 Tx.
            /// </summary>
            public static Guid ZwiftRx = new("00000003-19CA-4651-86E5-FA29DCDD09D1");
            public static Guid ZwiftTx = new("00000004-19CA-4651-86E5-FA29DCDD09D1");
            public static Guid ZwiftAsync = new("00000002-19CA-4651-86E5-FA29DCDD09D1");
            public static Guid BkoolCommand = new("F03EE002-4910-473C-BE46-960948C2F59C");
            public static Guid BkoolStatus = new("F03EE004-4910-473C-BE46-960948C2F59C");
            public static Guid BkoolMagnitude = new("F03EE006-4910-473C-BE46-960948C2F59C");
            /// <summary>
            /// CycplusBc2 numbering does not follow Rx-then-Tx order: Rx is 6E400003 and Tx is
            /// 6E400002, under service 6E400001.
            /// </summary>
            public static Guid CycplusBc2Rx = new("6E400003-B5A3-F393-E0A9-E50E24DCCA9E");
            public static Guid CycplusBc2Tx = new("6E400002-B5A3-F393-E0A9-E50E24DCCA9E");
            public static Guid WahooControlPoint = new("A026E005-0A7D-4AB3-97FA-F1500F9FEB8B");
            /// <summary>
            /// Each Wattbike model's read and write characteristics are its service's first group
            /// plus one and plus two; for example, WattbikeAtom service B4CC1223 gives read
            /// B4CC1224 and write B4CC1225.
            /// </summary>
            public static Guid WattbikeAtomRead = new("B4CC1224-BC02-4CAE-ADB9-1217AD2860D1");
            public static Guid WattbikeAtomWrite = new("B4CC1225-BC02-4CAE-ADB9-1217AD2860D1");
            public static Guid WattbikeAtomXRead = new("BABF1724-CEDB-444C-88C3-C672C7A59806");
            public static Guid WattbikeAtomXWrite = new("BABF1725-CEDB-444C-88C3-C672C7A59806");
            public static Guid WattbikeProtonRead = new("BF123224-CABB-4EA4-A48E-FF072837244B");
            public static Guid WattbikeProtonWrite = new("BF123225-CABB-4EA4-A48E-FF072837244B");
            public static Guid FitnessMachineTrainingStatus = new("00002AD3-0000-1000-8000-00805F9B34FB");
            public static Guid FitnessMachineSupportedResistanceLevelRange = new("00002AD6-0000-1000-8000-00805F9B34FB");
            public static Guid FitnessMachineSupportedPowerRange = new("00002AD8-0000-1000-8000-00805F9B34FB");
            /// <summary>
            /// Wahoo-family characteristics use A026E0xx where the matching services use A026EExx,
            /// with the same trailing groups.
            /// </summary>
            public static Guid GemFwUpdate = new("A026E002-0A7D-4AB3-97FA-F1500F9FEB8B");
            public static Guid GemFwUpdate4 = new("A026E004-0A7D-4AB3-97FA-F1500F9FEB8B");
            public static Guid WahooA = new("A026E00A-0A7D-4AB3-97FA-F1500F9FEB8B");
            public static Guid Wahoo23 = new("A026E023-0A7D-4AB3-97FA-F1500F9FEB8B");
            public static Guid Wahoo37 = new("A026E037-0A7D-4AB3-97FA-F1500F9FEB8B");
            public static Guid WahooFitnessType = new("A026E01F-0A7D-4AB3-97FA-F1500F9FEB8B");
            public static Guid WahooFitnessState = new("A026E01E-0A7D-4AB3-97FA-F1500F9FEB8B");
            public static Guid WahooFitnessStateName = new("A026E020-0A7D-4AB3-97FA-F1500F9FEB8B");
            public static Guid WahooFitnessMeasurement = new("A026E01D-0A7D-4AB3-97FA-F1500F9FEB8B");
            public static Guid WahooFitnessWorkoutProgramName = new("A026E01B-0A7D-4AB3-97FA-F1500F9FEB8B");
            public static Guid WahooFitnessSensorMeasurementInput = new("A026E016-0A7D-4AB3-97FA-F1500F9FEB8B");
            public static Guid WahooSteeringAndBrakingStatusCharacteristic = new("A026E03A-0A7D-4AB3-97FA-F1500F9FEB8B");
            public static Guid WahooBikeShifterButtonCharacteristic = new("A026E03C-0A7D-4AB3-97FA-F1500F9FEB8B");
            /// <summary>
            /// The Tacx training characteristics reuse the tail of TaxcTrainingService FE031000,
            /// with first groups FE031001, FE031003 and FE03100F.
            /// </summary>
            public static Guid TacxTrainingFeatureFlagsCharacteristic = new("FE031001-17D0-470A-8798-4AD3E1C1F35B");
            public static Guid TacxTrainingGearStatusCharacteristic = new("FE031003-17D0-470A-8798-4AD3E1C1F35B");
            public static Guid TacxTraininControlPointCharacteristic = new("FE03100F-17D0-470A-8798-4AD3E1C1F35B");
            /// <summary>
            /// Muov characteristics put A1, A2 and A3 in place of the 01 that ends the first group
            /// of the Muov service UUID.
            /// </summary>
            public static Guid MuovAsync = new("145800A1-0574-4A8E-BA7C-ED79E9FE65AE");
            public static Guid MuovSyncTx = new("145800A2-0574-4A8E-BA7C-ED79E9FE65AE");
            public static Guid MuovSyncRx = new("145800A3-0574-4A8E-BA7C-ED79E9FE65AE");
        }

        /// <summary>
        /// The names pair each value with one of the two vendor-id sources that the PnP ID
        /// characteristic allows, USB and Bluetooth SIG. A match on the 16-bit vendor id is
        /// therefore meaningful only together with the source the device reported.
        /// </summary>
        public static class PnpVendorId
        {
            public const ushort SarisUsb = 0x22EB;
            public const ushort SarisSig = 0xB1;
        }
    }
}
