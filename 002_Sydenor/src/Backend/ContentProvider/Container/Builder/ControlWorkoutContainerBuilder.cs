/*
 * Builds detail-page containers for the PowerControlWorkout and SlopeControlWorkout entity types.
 * Build picks a case by payload type, wraps the payload in its view model and passes it to
 * ContentContainerFactory as either a header or a button block. Each result therefore sits at the
 * extracted address plus a header or action-buttons component. No tile containers are produced
 * here.
 */
using System;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.ControlWorkout;
using Sydenor.Backend.Workout.ControlWorkout.Model;

namespace Sydenor.Backend.ContentProvider.Container.Builder
{
    public class ControlWorkoutContainerBuilder : IContainerBuilder
    {
        public bool CanBuild(ContentEntityType entityType)
        {
            return entityType == ContentEntityType.PowerControlWorkout || entityType == ContentEntityType.SlopeControlWorkout;
        }

        public IContentContainer Build(ContentDataContainerContractData dataContainer)
        {
            // The entity type is not rechecked here, so a slope payload arriving under the power
            // entity type still builds the slope container, and vice versa.
            switch (dataContainer.Data)
            {
                case SlopeControlWorkoutHeaderViewModelContractData slopeHeaderData:
                    return ContentContainerFactory
                        .CreateDetailPageHeader(dataContainer.ExtractAddress(),
                            new SlopeControlWorkoutHeaderViewModel(slopeHeaderData));
                case SlopeControlWorkoutButtonsViewModelContractData slopeActionsViewModel:
                    return ContentContainerFactory
                        .CreateDetailPageButtons(dataContainer.ExtractAddress(),
                            new SlopeControlWorkoutButtonsViewModel(slopeActionsViewModel));
                case PowerControlWorkoutHeaderViewModelContractData powerHeaderViewModelContractData:
                    return ContentContainerFactory
                        .CreateDetailPageHeader(dataContainer.ExtractAddress(),
                            new PowerControlWorkoutHeaderViewModel(powerHeaderViewModelContractData));
                case PowerControlWorkoutButtonsViewModelContractData powerActionsViewModel:
                    return ContentContainerFactory
                        .CreateDetailPageButtons(dataContainer.ExtractAddress(),
                            new PowerControlWorkoutButtonsViewModel(powerActionsViewModel));
                default:
                    // Any other payload, including a null one, throws ArgumentOutOfRangeException
                    // instead of being skipped.
                    throw new ArgumentOutOfRangeException($"Unknown container data: {dataContainer.Data?.GetType().FullName ?? "null"}");
            }
        }
    }
}
