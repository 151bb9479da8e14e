/*
 * Dispatches an incoming companion action by name. The name is parsed into
 * CompAppIncomingActionType, and the switch chooses the payload type that Create deserializes from
 * the JSON text. The result is a generic CompAppActionMessage<T> carrying the payload, or a plain
 * CompAppActionMessage for actions that carry none.
 */
using System;
using MPCommon.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp
{
    /// <summary>
    /// Turns an incoming companion action (name and JSON payload) into the message its handlers
    /// listen for; an unknown name or bad payload throws.
    /// </summary>
    public static class CompAppIncomingDataFactory
    {
        public static CompAppActionMessage CreateMessage(string action, string data)
        {
            // Case is ignored, so "startTraining" and "StartTraining" parse to the same value.
            var type = (CompAppIncomingActionType)Enum.Parse(typeof(CompAppIncomingActionType), action, true);
            switch (type)
            {
                case CompAppIncomingActionType.StartEvent: return Create<CompAppStartEventAction>(type, data);
                case CompAppIncomingActionType.StartTraining: return Create<CompAppStartTrainingAction>(type, data);
                case CompAppIncomingActionType.StartWorkout: return Create<CompAppStartWorkoutAction>(type, data);
                case CompAppIncomingActionType.StartControlWorkout: return Create<CompAppStartControlWorkoutAction>(type, data);
                case CompAppIncomingActionType.SetTargetValue: return Create<CompAppSetTargetValueAction>(type, data);
                case CompAppIncomingActionType.ChangePosition: return Create<CompAppChangePositionData>(type, data);
                case CompAppIncomingActionType.DialogAction: return Create<CompAppDialogActionData>(type, data);
                case CompAppIncomingActionType.SelectSnapshots: return Create<CompAppSelectSnapshots>(type, data);
                case CompAppIncomingActionType.PacePartnerAdjust: return Create<CompAppPacePartnerAdjustAction>(type, data);
                case CompAppIncomingActionType.SendKudos: return Create<KudosType>(type, data);
                // Rate falls through to SetGearIndex, so both payloads are read as a bare JSON
                // integer such as 4.
                case CompAppIncomingActionType.Rate:
                case CompAppIncomingActionType.SetGearIndex: return Create<int>(type, data);
                // Any other parsed type gets no payload, and the data string is not read at all.
                default: return new CompAppActionMessage(type);
            }
        }

        /// <summary>
        /// Wraps whatever JsonUtils.ToObject returns for the text together with the action type.
        /// </summary>
        private static CompAppActionMessage<T> Create<T>(CompAppIncomingActionType type, string data) =>
            new CompAppActionMessage<T>(type, JsonUtils.ToObject<T>(data));
    }
}
