/*
 * Builds the step-by-step view models for each stage of the new-user tutorial. Create picks a
 * builder by tutorial type, and each builder returns a model holding an ordered list of steps.
 * Informational steps show a title and description over a full or gradient overlay; action steps
 * point at one control with a focused overlay. Controls to highlight are found through delegates,
 * so the lookup into the dashboard's visual tree or a screen's components runs when a step asks
 * for its view, not when the model is built. Only the workouts model is flagged as the last one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.ContentMenu;
using Sydenor.UI.ContentMenu.Buttons;
using Sydenor.UI.UIToolkit.Dashboard;
using Sydenor.UI.UserProfile;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UIElements;
using ScreenSystem = Sydenor.UI.Common.ScreenSystem;

namespace Sydenor.UI.Tutorial.NewUserTutorial {
    public static class ExtendedTutorialViewModelFactory {
        /// <summary>
        /// Step names label each step; ProfileName is shared by the last home-intro step and the
        /// only step of the user-menu tutorial.
        /// </summary>
        private const string WelcomeName = "welcome";
        private const string HomeName = "home";
        private const string StatusBarName = "status_bar";
        private const string ProfileName = "profile";
        private const string ProfileDetailName = "profile_detail";
        private const string ProfileBackName = "profile_back";
        private const string RoutesName = "routes";
        private const string RoutesDetailName = "routes_detail";
        private const string EventsName = "events";
        private const string EventsDetailName = "events_detail";
        private const string WorkoutsName = "workouts";
        private const string WorkoutsDetailName = "workouts_detail";
        private const string ChallengesName = "challenges";
        private const string ChallengeYourselfName = "challenge_yourself";

        /// <summary>
        /// Resource path of the background image shown only on the opening welcome step.
        /// </summary>
        private const string WelcomeBackgroundPath = "Images/Backgrounds/Tutorial/tutorial_welcome";

        /// <summary>
        /// Looks up the dashboard content screen once and passes its root element to the builders
        /// that highlight dashboard controls; the user-menu, profile and workouts builders find
        /// their own screen or need none. If no dashboard screen is found the root is null, and it
        /// is only touched later when a highlight delegate runs. Any tutorial type not listed in
        /// the switch throws.
        /// </summary>
        public static NewUserTutorialViewModel Create(NewUserTutorialType tutorialType) {
            var desktopScreen = ScreenSystem.Screens.GetScreen<DashboardContentScreen>();
            var mainScreenVE = desktopScreen == null ? null : desktopScreen.RootVisualElement;

            // For example, RoutesToEvents calls CreateRoutesToEvents with the dashboard root,
            // giving two steps named routes_detail and events.
            return tutorialType switch {
                NewUserTutorialType.HomeIntroToUserProfile => CreateHomeIntroToUserProfile(mainScreenVE),
                NewUserTutorialType.UserProfileMenuToUserProfile => CreateUserProfileMenuToUserProfile(),
                NewUserTutorialType.UserProfileToHome => CreateUserProfileToHome(),
                NewUserTutorialType.HomeToChallenges => CreateHomeToChallenges(mainScreenVE),
                NewUserTutorialType.ChallengesToRoutes => CreateChallengesToRoutes(mainScreenVE),
                NewUserTutorialType.RoutesToEvents => CreateRoutesToEvents(mainScreenVE),
                NewUserTutorialType.EventsToWorkouts => CreateEventsToWorkouts(mainScreenVE),
                NewUserTutorialType.WorkoutsOutro => CreateWorkouts(),
                _ => throw new Exception($"Can't create view for tutorial {tutorialType}")
            };
        }

        /// <summary>
        /// Four steps: a full-screen welcome, a home screen briefing, a focused highlight of the
        /// StatusBar element with pointer location Top, and a final step pointing at MenuButton
        /// inside ContentMenu. Each highlight returns a tuple whose first slot is null and whose
        /// second is a UI Toolkit element found by name with Q. The final step hides the Next
        /// button and the title, leaving only the instruction to tap.
        /// </summary>
        private static NewUserTutorialViewModel CreateHomeIntroToUserProfile(VisualElement mainScreenVE) {
            return new NewUserTutorialViewModel() {
                Steps = new List<NewUserTutorialStepViewModel>() {
                    new NewUserTutorialStepViewModel() {
                        // The opening step alone uses the full overlay with a background image;
                        // later informational steps use the gradient overlay.
                        OverlayStyle = OverlayStyle.Full,
                        Title = I18n.Get("tutorialWelcomeToSydenorTitle"),
                        Description = I18n.Get("tutorialWelcomeBriefing"),
                        BackgroundImagePath = WelcomeBackgroundPath,
                        Name = WelcomeName
                    },
                    new NewUserTutorialStepViewModel() {
                        Title = I18n.Get("tutorialHomeScreenTitle"),
                        Description = I18n.Get("tutorialHomeSceenDescription"),
                        OverlayStyle = OverlayStyle.Gradient,
                        Name = HomeName
                    },
                    new NewUserTutorialStepViewModel() {
                        Title = I18n.Get("tutorialStatusBarTitle"),
                        Description = I18n.Get("tutorialStatusBarDescription"),
                        GetHighlightedView = () => (null, mainScreenVE.Q("StatusBar")),
                        OverlayStyle = OverlayStyle.Focused,
                        PointerLocation = PointerLocation.Top,
                        Name = StatusBarName
                    },
                    new NewUserTutorialStepViewModel() {
                        Description = I18n.Get("tutorialTapUserMenu"),
                        GetHighlightedView = () => (null, mainScreenVE.Q("ContentMenu").Q("MenuButton")),
                        OverlayStyle = OverlayStyle.Focused,
                        PointerLocation = PointerLocation.TopLeft,
                        Hide = { HideView.NextButton, HideView.Title },
                        Name = ProfileName
                    }
                }
            };
        }

        private static NewUserTutorialViewModel CreateUserProfileMenuToUserProfile() {
            // The screen reference is taken at build time, but UserProfileButton is read only when
            // the highlight delegate runs. Unlike the dashboard steps, the highlight fills the
            // tuple's first slot and leaves the second null.
            var userMenuScreen = ScreenSystem.Screens.GetScreen<UserMenuScreen>();
            return new NewUserTutorialViewModel() {
                Steps = new List<NewUserTutorialStepViewModel>() {
                    new NewUserTutorialStepViewModel() {
                        Description = I18n.Get("tutorialTapUserProfile"),
                        GetHighlightedView = () => (userMenuScreen.UserProfileButton, null),
                        OverlayStyle = OverlayStyle.Focused,
                        PointerLocation = PointerLocation.TopLeft,
                        Hide = { HideView.NextButton, HideView.Title },
                        Name = ProfileName
                    }
                }
            };
        }

        private static NewUserTutorialViewModel CreateUserProfileToHome() {
            var profileScreen = ScreenSystem.Screens.GetScreen<ProfileScreenBase>();
            // Building this model changes the live screen: escape no longer closes the profile
            // screen, and this happens as soon as Create runs, before any step is shown.
            profileScreen.CloseOnEscape = false;
            // The back-button step highlights the first UIIconButton found on this object or its
            // children when the delegate runs, so the back button must be the first such component
            // in that hierarchy.
            var profileScreenGo = profileScreen.gameObject;
            return new NewUserTutorialViewModel() {
                Steps = new List<NewUserTutorialStepViewModel>() {
                    new NewUserTutorialStepViewModel() {
                        Title = I18n.Get("tutorialUserProfileTitle"),
                        Description = I18n.Get("tutorialUserProfileDescription"),
                        OverlayStyle = OverlayStyle.Gradient,
                        Name = ProfileDetailName
                    },
                    new NewUserTutorialStepViewModel() {
                        Description = I18n.Get("tutorialTapBackButton"),
                        GetHighlightedView = () => (profileScreenGo.GetComponentInChildren<UIIconButton>(), null),
                        OverlayStyle = OverlayStyle.Focused,
                        PointerLocation = PointerLocation.TopLeft,
                        Hide = { HideView.NextButton, HideView.Title },
                        Name = ProfileBackName
                    }
                }
            };
        }
        
        /// <summary>
        /// Single action step pointing at ChallengeButton inside ContentMenu; with Next and title
        /// hidden, it shows only its tap instruction.
        /// </summary>
        private static NewUserTutorialViewModel CreateHomeToChallenges(VisualElement mainScreenVE) {
            return new NewUserTutorialViewModel() {
                Steps = new List<NewUserTutorialStepViewModel>() {
                    new NewUserTutorialStepViewModel() {
                        Description = I18n.Get("tutorialTapChallenges"),
                        GetHighlightedView = () => (null, mainScreenVE.Q("ContentMenu").Q("ChallengeButton")),
                        OverlayStyle = OverlayStyle.Focused,
                        PointerLocation = PointerLocation.TopLeft,
                        Hide = { HideView.NextButton, HideView.Title },
                        Name = ChallengesName
                    }
                }
            };
        }

        /// <summary>
        /// Same two-step shape as the routes, events and workouts transitions: an informational
        /// gradient step about the screen just reached, then an action step pointing at the next
        /// ContentMenu button, here RoutesButton.
        /// </summary>
        private static NewUserTutorialViewModel CreateChallengesToRoutes(VisualElement mainScreenVE) {
            return new NewUserTutorialViewModel() {
                Steps = new List<NewUserTutorialStepViewModel>() {
                    new NewUserTutorialStepViewModel() {
                        Title = I18n.Get("tutorialChallengeYourselfTitle"),
                        Description = I18n.Get("tutorialChallengeYourselfDescription"),
                        OverlayStyle = OverlayStyle.Gradient,
                        Name = ChallengeYourselfName
                    },
                    new NewUserTutorialStepViewModel() {
                        Description = I18n.Get("tutorialTapRoutes"),
                        GetHighlightedView = () => (null, mainScreenVE.Q("ContentMenu").Q("RoutesButton")),
                        OverlayStyle = OverlayStyle.Focused,
                        PointerLocation = PointerLocation.TopLeft,
                        Hide = { HideView.NextButton, HideView.Title },
                        Name = RoutesName
                    }
                }
            };
        }
        
        /// <summary>
        /// Explains routes, then points at EventsButton inside ContentMenu.
        /// </summary>
        private static NewUserTutorialViewModel CreateRoutesToEvents(VisualElement mainScreenVE) {
            return new NewUserTutorialViewModel() {
                Steps = new List<NewUserTutorialStepViewModel>() {
                    new NewUserTutorialStepViewModel() {
                        Title = I18n.Get("tutorialRoutesTitle"),
                        Description = I18n.Get("tutorialRoutesDescription"),
                        OverlayStyle = OverlayStyle.Gradient,
                        Name = RoutesDetailName
                    },
                    new NewUserTutorialStepViewModel() {
                        Description = I18n.Get("tutorialTapEvents"),
                        GetHighlightedView = () => (null, mainScreenVE.Q("ContentMenu").Q("EventsButton")),
                        OverlayStyle = OverlayStyle.Focused,
                        PointerLocation = PointerLocation.TopLeft,
                        Hide = { HideView.NextButton, HideView.Title },
                        Name = EventsName
                    }
                }
            };
        }

        /// <summary>
        /// Explains events, then points at WorkoutsButton inside ContentMenu.
        /// </summary>
        private static NewUserTutorialViewModel CreateEventsToWorkouts(VisualElement mainScreenVE) {
            return new NewUserTutorialViewModel() {
                Steps = new List<NewUserTutorialStepViewModel>() {
                    new NewUserTutorialStepViewModel() {
                        Title = I18n.Get("tutorialEventsTitle"),
                        Description = I18n.Get("tutorialEventsDescription"),
                        OverlayStyle = OverlayStyle.Gradient,
                        Name = EventsDetailName
                    },
                    new NewUserTutorialStepViewModel() {
                        Description = I18n.Get("tutorialTapWorkouts"),
                        GetHighlightedView = () => (null, mainScreenVE.Q("ContentMenu").Q("WorkoutsButton")),
                        OverlayStyle = OverlayStyle.Focused,
                        PointerLocation = PointerLocation.TopLeft,
                        Hide = { HideView.NextButton, HideView.Title },
                        Name = WorkoutsName
                    }
                }
            };
        }
        
        /// <summary>
        /// Closing model: one informational step with no highlight, and IsLast set, which no other
        /// builder here sets.
        /// </summary>
        private static NewUserTutorialViewModel CreateWorkouts() {
            return new NewUserTutorialViewModel() {
                Steps = new List<NewUserTutorialStepViewModel>() {
                    new NewUserTutorialStepViewModel() {
                        Title = I18n.Get("tutorialWorkoutsTitle"),
                        Description = I18n.Get("tutorialWorkoutsDescription"),
                        OverlayStyle = OverlayStyle.Gradient,
                        Name = WorkoutsDetailName
                    }
                },
                IsLast = true
            };
        }

        private static UIView GetActionButton(ContentMenuButton[] buttons, DashboardScreenTab dashboardScreenTab) {
            var button = buttons
                .Where(b => b.Address.ScreenType == ScreenType.DashboardScreen)
                .FirstOrDefault(b => {
                    if (b.Address is not DashboardScreenAddress address) {
                        return false;
                    }

                    return address.ActiveTab == dashboardScreenTab;
                });

            if (button == null) {
                throw new Exception($"Can't find button of type {dashboardScreenTab}");
            }
            
            return button;
        }
    }
}
