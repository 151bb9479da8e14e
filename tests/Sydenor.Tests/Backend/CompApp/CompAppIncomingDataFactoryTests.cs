/*
 * Checks how CompAppIncomingDataFactory turns an action name and its JSON payload into a message.
 * Actions with a payload give a generic message with typed data. Plain actions give the
 * non-generic message, and an unknown name throws.
 */
using System;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Xunit;

namespace Sydenor.Tests.Backend.CompApp
{
    public class CompAppIncomingDataFactoryTests
    {
        [Fact]
        public void DialogActionBecomesTypedMessage()
        {
            // The camel-case JSON values "confirmTeleport" and "continue" map to the enum members
            // ConfirmTeleport and Continue.
            var message = CompAppIncomingDataFactory.CreateMessage("DialogAction", "{\"type\":\"confirmTeleport\",\"action\":\"continue\"}");

            var typed = Assert.IsType<CompAppActionMessage<CompAppDialogActionData>>(message);
            Assert.Equal(CompAppIncomingActionType.DialogAction, typed.Action);
            Assert.Equal(AppTrainingSessionDialogType.ConfirmTeleport, typed.Data.Type);
            Assert.Equal(CompAppDialogActionType.Continue, typed.Data.Action);
        }

        [Fact]
        public void StartWorkoutKeepsIdsAndPlainActionsCarryNoData()
        {
            var start = Assert.IsType<CompAppActionMessage<CompAppStartWorkoutAction>>(
                CompAppIncomingDataFactory.CreateMessage("startWorkout", "{\"itemId\":\"42\",\"routeId\":7}"));
            Assert.Equal("42", start.Data.ItemId);
            Assert.Equal(7, start.Data.RouteId);
            Assert.True(start.Action.IsStartTrainingSessionAction());

            var pause = CompAppIncomingDataFactory.CreateMessage("Pause", null);
            // Comparing types exactly means a generic subclass would fail here: Pause with null
            // data gives the plain CompAppActionMessage.
            Assert.Equal(typeof(CompAppActionMessage), pause.GetType());
            Assert.Equal(CompAppIncomingActionType.Pause, pause.Action);
        }

        [Fact]
        public void UnknownActionThrows()
        {
            // ThrowsAny also accepts exceptions derived from ArgumentException.
            Assert.ThrowsAny<ArgumentException>(() => CompAppIncomingDataFactory.CreateMessage("Fly", "{}"));
        }
    }
}
