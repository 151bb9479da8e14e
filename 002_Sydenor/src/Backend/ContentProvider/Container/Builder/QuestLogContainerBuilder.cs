/*
 * Builds the quest log tile for the QuestLog entity type when Data is a list of quests, wrapping
 * the list in a QuestLogViewModel.
 */
using System;
using System.Collections.Generic;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.QuestLog.Content.Container;
using Sydenor.Backend.QuestLog.Model;

namespace Sydenor.Backend.ContentProvider.Container.Builder
{
    public class QuestLogContainerBuilder: IContainerBuilder
    {
        public bool CanBuild(ContentEntityType entityType)
        {
            return entityType == ContentEntityType.QuestLog;
        }

        public IContentContainer Build(ContentDataContainerContractData dataContainer)
        {
            switch (dataContainer.Data)
            {
                // The pattern needs the runtime type to be List<QuestContractData> or a subclass
                // of it. An array or any other collection of quests falls to the default case and
                // throws.
                case List<QuestContractData> questData:
                    var viewModel = new QuestLogViewModel(questData);
                    return new QuestLogTileContainer(dataContainer.ExtractAddress(), viewModel);
                default:
                    throw new ArgumentOutOfRangeException("Unknown container data: " + (dataContainer.Data?.GetType().FullName ?? "null"));
            }
        }
    }
}
