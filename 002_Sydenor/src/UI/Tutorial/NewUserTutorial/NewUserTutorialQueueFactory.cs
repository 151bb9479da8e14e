/*
 * Builds a fresh queue of the eight tutorial stages in the order they run. The stages form a
 * chain: each stage's navigation target is the next stage's required screen. Home leads to
 * UserMenu, then UserProfile, back to Home, then Challenges, Routes, Events and Workouts, and the
 * outro returns to Home.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Sydenor.UI.Tutorial.NewUserTutorial {
    public static class NewUserTutorialQueueFactory {
        public static Queue<NewUserTutorialModel> CreateAvailableTutorialsQueue() {
            var queue = new Queue<NewUserTutorialModel>();
            
            // Reordering these lines breaks the chain, since a stage's required screen would no
            // longer match where the previous stage leads.
            queue.Enqueue(new NewUserTutorialModel(NewUserTutorialType.HomeIntroToUserProfile, TutorialScreenType.Home, TutorialScreenType.UserMenu));
            queue.Enqueue(new NewUserTutorialModel(NewUserTutorialType.UserProfileMenuToUserProfile, TutorialScreenType.UserMenu, TutorialScreenType.UserProfile));
            queue.Enqueue(new NewUserTutorialModel(NewUserTutorialType.UserProfileToHome, TutorialScreenType.UserProfile, TutorialScreenType.Home));
            queue.Enqueue(new NewUserTutorialModel(NewUserTutorialType.HomeToChallenges, TutorialScreenType.Home, TutorialScreenType.Challenges));
            queue.Enqueue(new NewUserTutorialModel(NewUserTutorialType.ChallengesToRoutes, TutorialScreenType.Challenges, TutorialScreenType.Routes));
            queue.Enqueue(new NewUserTutorialModel(NewUserTutorialType.RoutesToEvents, TutorialScreenType.Routes, TutorialScreenType.Events));
            queue.Enqueue(new NewUserTutorialModel(NewUserTutorialType.EventsToWorkouts, TutorialScreenType.Events, TutorialScreenType.Workouts));
            queue.Enqueue(new NewUserTutorialModel(NewUserTutorialType.WorkoutsOutro, TutorialScreenType.Workouts, TutorialScreenType.Home));
            
            return queue;
        }
    }
}
