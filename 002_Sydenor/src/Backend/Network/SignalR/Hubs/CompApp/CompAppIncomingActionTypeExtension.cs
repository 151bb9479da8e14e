/*
 * Counts the four start actions (event, training, workout, control workout) as starts; CompAppHub
 * passes these on only while no ride runs.
 */
namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp
{
  public static class CompAppIncomingActionTypeExtension
  {
    public static bool IsStartTrainingSessionAction(this CompAppIncomingActionType actionType)
    {
      switch (actionType)
      {
        case CompAppIncomingActionType.StartEvent:
        case CompAppIncomingActionType.StartTraining:
        case CompAppIncomingActionType.StartWorkout:
        case CompAppIncomingActionType.StartControlWorkout:
          return true;
        default:
          return false;
      }
    }
  }
}
