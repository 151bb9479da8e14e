/*
 * Collects the image paths the UI refers to as string constants, grouped by screen or feature in
 * nested static classes. Most groups declare a private BasePath built from ImageSpace
 * ("Images/Design3") plus a folder. Each public path is a base plus a file name, concatenated at
 * compile time, so every value is a constant usable wherever the language requires one. Nested
 * classes such as Notification.Impression and Training.Kudos reuse the enclosing BasePath. The
 * only mutable state is CurrentUserImageUrl, a static property shared by every reader.
 */
namespace Sydenor.UI.Common.Consts
{
    /// <summary>
    /// Never instantiated; the nested classes exist only to group constants, so a path is
    /// referenced as, for example, Icons.Tiles.Coin.
    /// </summary>
    public static class Icons
    {
        /// <summary>
        /// Sits outside ImageSpace, so the full path is just "Images/avatar-placeholder".
        /// </summary>
        public const string PlaceholderUserImage = "Images/avatar-placeholder";

        // Used to keep the url from sydenor api for later loading of user image
        public static string CurrentUserImageUrl { get; set; }

        /// <summary>
        /// Root of most paths below; for example, Achievements.Trophy resolves to
        /// "Images/Design3/Achievements/icon-trophy". Being const, these values are copied into the
        /// code that uses them when that code is compiled, so changing one means recompiling its
        /// users.
        /// </summary>
        private const string ImageSpace = "Images/Design3";

        /// <summary>
        /// Used only by the two StatusBar animation paths.
        /// </summary>
        private const string AnimationsSpace = "Images/Animations";

        /// <summary>
        /// Each nested class has its own private BasePath. The repeated name does not conflict,
        /// because each one is scoped to its class.
        /// </summary>
        public static class Achievements
        {
            private const string BasePath = ImageSpace + "/Achievements";

            public const string Trophy = BasePath + "/icon-trophy";
            /// <summary>
            /// Shares its file name with GlobalChallenge.Yes and DetailPage.Yes, but the folders
            /// differ, so these are three distinct paths.
            /// </summary>
            public const string Yes = BasePath + "/icon-yes-bold";
        }

        public static class Collections
        {
            /// <summary>
            /// Favorite resolves to "Images/Design3/Collections/icon-heart". Garage.Heart uses the
            /// same file name in another folder.
            /// </summary>
            private const string BasePath = ImageSpace + "/Collections";

            public const string Favorite = BasePath + "/icon-heart";
            public const string Downloaded = BasePath + "/icon-download";
            public const string Unfinished = BasePath + "/icon-ride-default";
            public const string Created = BasePath + "/icon-add-circle";
            public const string Challenge = BasePath + "/icon-challenge";
            public const string Refresh = BasePath + "/icon-refresh";
        }

        /// <summary>
        /// Common has no BasePath, so each path spells out its folder in full.
        /// </summary>
        public static class Common
        {
            /// <summary>
            /// Resolves to "Images/Design3/MainScreen/ContentMenu/icon-close", the folder
            /// ContentMenu.BasePath names, although ContentMenu itself declares no Close.
            /// </summary>
            public const string Close = ImageSpace + "/MainScreen/ContentMenu/icon-close";

            /// <summary>
            /// These paths sit directly in ImageSpace, e.g. "Images/Design3/icon-spinner".
            /// </summary>
            public const string Spinner = ImageSpace + "/icon-spinner";
            public const string ButtonSpinner = ImageSpace + "/icon-button_spinner";

            public const string Options = ImageSpace + "/icon-options";
            public const string SimpleOptions = ImageSpace + "/icon-settings-controls";
        }
        
        public static class CompletionScreen
        {
            private const string BasePath = ImageSpace + "/CompletionScreen";

            public const string BackgroundEffect = BasePath + "/background-effect";
            public const string Coin = BasePath + "/icon-coin-big";
            public const string Experience = BasePath + "/icon-xp-big";
            public const string RewardPlaceholder = BasePath + "/jersey-placeholder";
        }

        public static class ConnectScreen
        {
            private const string BasePath = ImageSpace + "/ConnectScreen";

            /// <summary>
            /// Same file name as ContentMenu.Sensors but in the ConnectScreen folder, so the two
            /// paths differ.
            /// </summary>
            public const string Trainer = BasePath + "/icon-ride-trainer";
        }

        public static class ContentMenu
        {
            /// <summary>
            /// The folder is nested under MainScreen: "Images/Design3/MainScreen/ContentMenu".
            /// </summary>
            private const string BasePath = ImageSpace + "/MainScreen/ContentMenu";

            public const string Search = BasePath + "/icon-search";
            public const string Challenges = BasePath + "/icon-challenges";
            public const string Routes = BasePath + "/icon-routes";
            public const string Home = BasePath + "/icon-home";
            public const string Workouts = BasePath + "/icon-workout";
            public const string Events = BasePath + "/icon-events";
            public const string More = BasePath + "/icon-dots-horizontal";
            public const string GoBack = BasePath + "/icon-back";
            public const string Profile = BasePath + "/icon-user-profile";
            public const string Customization = BasePath + "/icon-bicycle-standby";
            public const string WhatsNew = BasePath + "/icon-whats-new";
            public const string WeeklyGoals = BasePath + "/icon-weekly-goals";
            public const string Logout = BasePath + "/icon-user-logout";
            public const string Quit = BasePath + "/icon-exit";
            public const string Sensors = BasePath + "/icon-ride-trainer";
            public const string Settings = BasePath + "/icon-settings";
            public const string Tutorial = BasePath + "/icon-tutorial";
            public const string Sydenor = BasePath + "/icon-sydenor";
            public const string Link = BasePath + "/icon-new-window";
            public const string Download = BasePath + "/icon-download-outline";
            public const string Friends = BasePath + "/icon-group";
            public const string Achievements = BasePath + "/icon-achievement";
            public const string Statistics = BasePath + "/icon-stopwatch";
            public const string About = BasePath + "/icon-info-outline";
            public const string Subscription = BasePath + "/icon-subscription";
            public const string NewContent = BasePath + "/icon-new-content";
        }

        public static class DetailPage
        {
            /// <summary>
            /// The folder is RouteDetail rather than the class name, and RideSettings reads from
            /// the same folder.
            /// </summary>
            private const string BasePath = ImageSpace + "/RouteDetail";

            public const string BackToTop = BasePath + "/icon-back-to-top";
            /// <summary>
            /// File names here mix hyphens and underscores, as in icon-favorite_on and
            /// icon-user-bigger. Each string must match the asset's name exactly.
            /// </summary>
            public const string FavoritesOn = BasePath + "/icon-favorite_on";
            public const string FavoritesOff = BasePath + "/icon-favorite";
            public const string Watch = BasePath + "/icon-watch";
            public const string More = BasePath + "/icon-elipsis";
            public const string Download = BasePath + "/icon-download";
            public const string Ride = BasePath + "/icon-just_ride";
            public const string Lobby = BasePath + "/icon-bicycle_standby";
            public const string Register = BasePath + "/icon-user_plus";
            public const string Unregister = BasePath + "/icon-user_minus";
            public const string List = BasePath + "/icon-start_list";
            public const string Coin = BasePath + "/icon-coin";
            public const string Xp = BasePath + "/icon-xp";
            public const string Climb = BasePath + "/icon-elevation";
            public const string Distance = BasePath + "/icon-distance";
            public const string LiveRiders = BasePath + "/icon-user-bigger";
            public const string Eta = BasePath + "/icon-eta";
            public const string Checkmark = BasePath + "/icon-checkmark";
            public const string CircledCheckmark = BasePath + "/icon-yes-circle";
            public const string StarFull = BasePath + "/icon-star_full";
            public const string StarEmpty = BasePath + "/icon-star_empty";
            public const string StarHalf = BasePath + "/icon-star_half";
            public const string Challenge = BasePath + "/icon-challenge";
            public const string Hyperlink = BasePath + "/icon-hyperlink";
            public const string Dropdown = BasePath + "/icon-dropdown";
            public const string Power = BasePath + "/icon-power";
            public const string Pr = BasePath + "/icon-pr-time";
            public const string AllTrainers = BasePath + "/icon-bicycle-athletic";
            public const string SmartTrainers = BasePath + "/icon-smart-trainer";
            public const string JoinedRiders = BasePath + "/icon-user-check";
            public const string ShowMoreDescription = BasePath + "/icon-show_more_desc";
            public const string ShowMoreDescriptionHover = BasePath + "/icon-show_more_desc-hover";
            public const string TrainingPlan = BasePath + "/icon-training-plan";
            /// <summary>
            /// Private and Lock resolve to the same path, "Images/Design3/RouteDetail/icon-lock".
            /// </summary>
            public const string Private = BasePath + "/icon-lock";
            public const string Close = BasePath + "/icon-close";
            public const string Yes = BasePath + "/icon-yes-bold";
            public const string NoDrafting = BasePath + "/icon-no-drafting";
            public const string Official = BasePath + "/icon-official";
            public const string Lock = BasePath + "/icon-lock";
            public const string Edit = BasePath + "/icon-edit";
        }

        public static class Devices
        {
            /// <summary>
            /// Device paths resolve under "Images/Design3/Devices", e.g. Power becomes
            /// "Images/Design3/Devices/icon-power".
            /// </summary>
            private const string BasePath = ImageSpace + "/Devices";

            public const string Power = BasePath + "/icon-power";
            public const string Controllable = BasePath + "/icon-controllable-device";
            public const string Cadence = BasePath + "/icon-cadence";
            public const string Speed = BasePath + "/icon-speed";
            public const string HeartRate = BasePath + "/icon-heart-rate";
            public const string Signal = BasePath + "/icon-wifi";
            public const string Help = BasePath + "/icon-book-open";
            public const string Chat = BasePath + "/icon-question-bubble";
            public const string Bluetooth = BasePath + "/icon-bluetooth";
            public const string AntPlus = BasePath + "/icon-ant-plus";
            /// <summary>
            /// A format string rather than a path. Formatting it with 3 gives
            /// "Images/Design3/Devices/icon-wifi-3", the same value as Wftnp.
            /// </summary>
            public const string SignalStrengthIconPathFormat = BasePath + "/icon-wifi-{0}";
            public const string Check = BasePath + "/icon-yes-circle";
            public const string Shifting = BasePath + "/icon-handlebars";
            public const string Wftnp = BasePath + "/icon-wifi-3";
        }

        public static class Dialogs
        {
            private const string BasePath = ImageSpace + "/Dialogs";

            public const string Empty = BasePath + "/void"; // Use void images for empty space in the tiles.
            /// <summary>
            /// Heart and Power reuse file names from Devices (icon-heart-rate, icon-power) but live
            /// in the Dialogs folder.
            /// </summary>
            public const string Heart = BasePath + "/icon-heart-rate";
            public const string Power = BasePath + "/icon-power";
            public const string Watch = BasePath + "/icon-stopwatch";
            public const string NewWindow = BasePath + "/icon-new-window";
            public const string DevicesLink = BasePath + "/icon-devices";
            public const string SettingsLink = BasePath + "/icon-settings";
            public const string RidersCount = BasePath + "/icon-rider-head";
            public const string Ride = BasePath + "/icon-ride-default";
        }

        public static class DownloadRoute
        {
            /// <summary>
            /// DownloadRoute.Download and Tiles.Download are both icon-download files in different
            /// folders, while ContentMenu.Download uses icon-download-outline.
            /// </summary>
            private const string BasePath = ImageSpace + "/DownloadRoute";

            public const string Download = BasePath + "/icon-download";
            public const string Done = BasePath + "/icon-download_complete";
            public const string Paused = BasePath + "/icon-pause";
            public const string ProgressFill = BasePath + "/icon-progress_fill";
            public const string ProgressOutline = BasePath + "/icon-progress_outline";
        }

        public static class Filtering
        {
            private const string BasePath = ImageSpace + "/Filtering";

            /// <summary>
            /// Close uses icon-no-circle, a different file name from the icon-close files of Common
            /// and DetailPage.
            /// </summary>
            public const string Close = BasePath + "/icon-no-circle";
            public const string Add = BasePath + "/icon-add-circle";
            public const string Spinner = BasePath + "/icon-search_spinner";
        }

        public static class Garage
        {
            /// <summary>
            /// Three groups keep their images in an Icons subfolder: Garage, GlobalChallenge and
            /// LongTermChallenge.
            /// </summary>
            private const string BasePath = ImageSpace + "/Garage/Icons";

            public const string Heart = BasePath + "/icon-heart";
            public const string HeartOutline = BasePath + "/icon-heart-outline";

            public const string Frame = BasePath + "/icon-frame";
            public const string Wheels = BasePath + "/icon-wheel";
            public const string Jersey = BasePath + "/icon-jersey";
            public const string Bibs = BasePath + "/icon-bibs";
            public const string Helmet = BasePath + "/icon-helmet";
            public const string Shoes = BasePath + "/icon-shoes";
            public const string Glasses = BasePath + "/icon-glasses";
            public const string Gloves = BasePath + "/icon-gloves";
            public const string Socks = BasePath + "/icon-socks";
            public const string Watch = BasePath + "/icon-watch";

            public const string Check = BasePath + "/icon-check";
            public const string Back = BasePath + "/icon-back";

            public const string FilterControls = BasePath + "/icon-filter-controls";
        }

        public static class GlobalChallenge
        {
            private const string BasePath = ImageSpace + "/GlobalChallenge/Icons";

            /// <summary>
            /// RegisteredUsers and EndsIn use the same file names as in LongTermChallenge, but the
            /// two folders differ.
            /// </summary>
            public const string RegisteredUsers = BasePath + "/icon-user-check";
            public const string EndsIn = BasePath + "/icon-clock-outline";
            public const string Friend = BasePath + "/icon-user-star";
            public const string Yes = BasePath + "/icon-yes-bold";
        }

        public static class LongTermChallenge
        {
            private const string BasePath = ImageSpace + "/LongTermChallenge/Icons";

            public const string RegisteredUsers = BasePath + "/icon-user-check";
            public const string EndsIn = BasePath + "/icon-clock-outline";
            public const string Diamond = BasePath + "/icon-diamond-stone";
            public const string ChevronRight = BasePath + "/icon-chevron-right";
            public const string ChevronLeft = BasePath + "/icon-chevron-left";
            /// <summary>
            /// Resolves to "Images/Design3/LongTermChallenge/Icons/icon-yes-circle".
            /// </summary>
            public const string AllStagesCompleted = BasePath + "/icon-yes-circle";
            public const string ChallengeIncomplete = BasePath + "/icon-bicycle-standby";
        }

        public static class Notification
        {
            private const string BasePath = ImageSpace + "/Notification";

            /// <summary>
            /// Notification has its own Spinner file, separate from Common.Spinner and
            /// Filtering.Spinner.
            /// </summary>
            public const string Placeholder = BasePath + "/notification-placeholder";
            public const string Deeplink = BasePath + "/icon-chevron-right";
            public const string Link = BasePath + "/icon-new-window";
            public const string Spinner = BasePath + "/notification-spinner";
            public const string EmptyNotifications = BasePath + "/empty-notifications";

            /// <summary>
            /// A nested class can read its enclosing class's private BasePath, so Positive becomes
            /// "Images/Design3/Notification/icon-yes".
            /// </summary>
            public static class Impression
            {
                public const string Positive = BasePath + "/icon-yes";
                public const string Negative = BasePath + "/icon-no";
            }
        }

        public static class RideSettings
        {
            /// <summary>
            /// Same folder as DetailPage, so JustRide equals DetailPage.Ride:
            /// "Images/Design3/RouteDetail/icon-just_ride".
            /// </summary>
            private const string BasePath = ImageSpace + "/RouteDetail";

            public const string JustRide = BasePath + "/icon-just_ride";
            public const string TimeTrial = BasePath + "/icon-time_trial";
            public const string Plus = BasePath + "/icon-plus";
            public const string Minus = BasePath + "/icon-minus";
        }

        public static class SearchPage
        {
            /// <summary>
            /// SearchPage and Sort share this folder, and their file names do not overlap.
            /// </summary>
            private const string BasePath = ImageSpace + "/MainScreen/Search";

            public const string Search = BasePath + "/icon-search";
            public const string Clear = BasePath + "/icon-clear";
            public const string ChevronUp = BasePath + "/icon-chevron-up";
            public const string ChevronDown = BasePath + "/icon-chevron-down";
            public const string Filters = BasePath + "/icon-filter";
            public const string Drag = BasePath + "/icon-drag";
            public const string Info = BasePath + "/icon-info-outline";
            public const string DurationShort = BasePath + "/icon-duration-short";
            public const string DurationMedium = BasePath + "/icon-duration-medium";
            public const string DurationLong = BasePath + "/icon-duration-long";
        }

        public static class Segments
        {
            /// <summary>
            /// Segment paths live in the RRS folder, e.g. "Images/Design3/RRS/icon-segment-climb".
            /// </summary>
            private const string BasePath = ImageSpace + "/RRS";

            public const string Climb = BasePath + "/icon-segment-climb";
            public const string Sprint = BasePath + "/icon-segment-sprint";
            public const string Rolling = BasePath + "/icon-segment-rolling";
        }

        public static class Sort
        {
            private const string BasePath = ImageSpace + "/MainScreen/Search";

            public const string Ascending = BasePath + "/icon-ascending";
            public const string Descending = BasePath + "/icon-descending";
            public const string Rating = BasePath + "/icon-rating";
            public const string Distance = BasePath + "/icon-distance";
            public const string Time = BasePath + "/icon-time";
            public const string Elevation = BasePath + "/icon-elevation";
            public const string Riders = BasePath + "/icon-riders";
            public const string Name = BasePath + "/icon-name";
            public const string DatePublished = BasePath + "/icon-event";
        }

        public static class StatusBar
        {
            /// <summary>
            /// Status bar images sit under MainScreen, e.g.
            /// "Images/Design3/MainScreen/StatusBar/icon-power".
            /// </summary>
            private const string BasePath = ImageSpace + "/MainScreen/StatusBar";

            public const string Power = BasePath + "/icon-power";
            public const string Cadence = BasePath + "/icon-cadence";
            public const string Pulse = BasePath + "/icon-pulse";
            public const string CompApp = BasePath + "/icon-compapp";
            public const string Coin = BasePath + "/icon-coin";
            public const string Sydenor = BasePath + "/icon-sydenor";
            public const string BikePlaceholder = BasePath + "/icon-default_bike";
            public const string Friends = BasePath + "/icon-group";
            public const string Notifications = BasePath + "/icon-notification-outline";
            public const string Shifting = BasePath + "/icon-handlebars";

            /// <summary>
            /// These two use AnimationsSpace instead of BasePath, giving
            /// "Images/Animations/notifications-hover" and "Images/Animations/coin-hover".
            /// </summary>
            public const string NotificationAnimation = AnimationsSpace + "/notifications-hover";
            public const string CoinAnimation = AnimationsSpace + "/coin-hover";
        }

        public static class Tiles
        {
            /// <summary>
            /// Tiles repeats many DetailPage file names (stars, coin, xp, lock) in its own folder,
            /// so changing one group's image leaves the other group's as it is.
            /// </summary>
            private const string BasePath = ImageSpace + "/Tiles";

            public const string StarFull = BasePath + "/icon-star_full";
            public const string StarEmpty = BasePath + "/icon-star_empty";
            public const string StarHalf = BasePath + "/icon-star_half";
            public const string Checkmark = BasePath + "/icon-tag-checkmark";
            public const string Coin = BasePath + "/icon-coin";
            public const string Xp = BasePath + "/icon-xp";
            public const string Climb = BasePath + "/icon-elevation";
            public const string Distance = BasePath + "/icon-distance";
            public const string LiveRiders = BasePath + "/icon-user-bigger";
            public const string SydenorOfficial = BasePath + "/icon-tag-official";
            public const string ProgressDone = BasePath + "/icon-progress_done";
            public const string ShowMoreArrow = BasePath + "/icon-show_more";
            public const string Eta = BasePath + "/icon-eta";
            public const string Calendar = BasePath + "/icon-calendar";
            public const string Duration = BasePath + "/icon-duration";
            public const string Power = BasePath + "/icon-power";
            public const string ChallengeBadgePlaceholder = BasePath + "/image-challenge-placehoder";
            public const string ChallengeSunbeams = BasePath + "/image-challenge-sun-beams";
            public const string AchievementBadgePlaceholder = BasePath + "/image-achievement-placehoder";
            public const string JoinedRiders = BasePath + "/icon-user-check";
            public const string Trash = BasePath + "/icon-trash";
            public const string Tss = BasePath + "/icon-tss";
            public const string Filter = BasePath + "/icon-filter-grid";
            public const string ChevronRight = BasePath + "/icon-chevron-right";
            public const string Search = BasePath + "/icon-search";
            /// <summary>
            /// Lock and Private resolve to the same path here as well.
            /// </summary>
            public const string Lock = BasePath + "/icon-lock";
            public const string SmartTrainers = BasePath + "/icon-smart-trainer";
            public const string AllTrainers = BasePath + "/icon-bicycle-athletic";
            public const string NoDrafting = BasePath + "/icon-no-drafting";
            public const string Private = BasePath + "/icon-lock";
            public const string Download = BasePath + "/icon-download";
            public const string Pause = BasePath + "/icon-pause";
        }

        public static class Toast
        {
            /// <summary>
            /// Yes and Close use icon-yes and icon-no, the same file names as
            /// Notification.Impression, but in the Toast folder.
            /// </summary>
            private const string BasePath = ImageSpace + "/Toast";

            public const string Info = BasePath + "/icon-info-circle";
            public const string Yes = BasePath + "/icon-yes";
            public const string Warning = BasePath + "/icon-warning-triangle";
            public const string Close = BasePath + "/icon-no";
            public const string Update = BasePath + "/icon-update";
            public const string Lap = BasePath + "/icon-lap";
            public const string Snapshot = BasePath + "/icon-snapshot";
            public const string Rider = BasePath + "/icon-rider-head";
        }

        public static class Training
        {
            /// <summary>
            /// InRide uses icon-ride-default-alt, a different file from the icon-ride-default used
            /// by Dialogs.Ride and Collections.Unfinished.
            /// </summary>
            private const string BasePath = ImageSpace + "/Training";

            public const string Friend = BasePath + "/icon-user-star";
            public const string GhostRider = BasePath + "/icon-ghost";
            public const string PacePartner = BasePath + "/icon-pace-partners";
            public const string SegmentRider = BasePath + "/icon-stopwatch";
            public const string InRide = BasePath + "/icon-ride-default-alt";
            public const string InWorkout = BasePath + "/icon-workout";
            public const string InGroupRide = BasePath + "/icon-group";
            public const string InRace = BasePath + "/icon-race-big";

            /// <summary>
            /// Kudos and MainIndicator read Training.BasePath, so Nice becomes
            /// "Images/Design3/Training/icon-kudos-nice".
            /// </summary>
            public static class Kudos
            {
                public const string Nice = BasePath + "/icon-kudos-nice";
                public const string FollowMe = BasePath + "/icon-kudos-follow-me";
                public const string GoAhead = BasePath + "/icon-kudos-go-ahead";
            }

            public static class MainIndicator
            {
                /// <summary>
                /// Resolves to "Images/Design3/Training/icon-power", distinct from Devices.Power
                /// and Values.Power even though the file name is the same.
                /// </summary>
                public const string Power = BasePath + "/icon-power";
                public const string Speed = BasePath + "/icon-speed";
                public const string HeartRate = BasePath + "/icon-heart-rate";
                public const string Cadence = BasePath + "/icon-cadence";
                public const string Energy = BasePath + "/icon-fire";
                public const string Distance = BasePath + "/icon-distance";
                public const string Elevation = BasePath + "/icon-elevation";
            }
        }

        public static class Values
        {
            /// <summary>
            /// Value icons live in ValueIcons, e.g. "Images/Design3/ValueIcons/icon-distance".
            /// </summary>
            private const string BasePath = ImageSpace + "/ValueIcons";

            public const string Distance = BasePath + "/icon-distance";
            public const string Elevation = BasePath + "/icon-elevation";
            public const string Slope = BasePath + "/icon-slope-avg";
            public const string DateTime = BasePath + "/icon-datetime";
            public const string TimeSpan = BasePath + "/icon-timespan";
            public const string Eta = BasePath + "/icon-eta";
            public const string PersonalBest = BasePath + "/icon-pb-time";
            public const string Pulse = BasePath + "/icon-pulse";
            public const string Coin = BasePath + "/icon-coin";
            public const string Riders = BasePath + "/icon-riders";
            public const string ScoreStar = BasePath + "/icon-scorestar";
            public const string RegisteredUsers = BasePath + "/icon-user-check";
            public const string Checkmark = BasePath + "/icon-yes";
            /// <summary>
            /// SegmentCount points at the icon-yes-circle file in this folder.
            /// </summary>
            public const string SegmentCount = BasePath + "/icon-yes-circle";
            public const string Experience = BasePath + "/icon-xp";
            public const string Power = BasePath + "/icon-power";
            public const string Calendar = BasePath + "/icon-calendar";
            public const string Duration = BasePath + "/icon-duration";
            public const string Tss = BasePath + "/icon-tss";
            public const string Cadence = BasePath + "/icon-cadence";
        }

        public static class VideoPlayer
        {
            /// <summary>
            /// DownloadRoute.Paused and Tiles.Pause also use icon-pause files, each in its own
            /// folder.
            /// </summary>
            private const string BasePath = ImageSpace + "/VideoPlayer";

            public const string Play = BasePath + "/icon-play";
            public const string Pause = BasePath + "/icon-pause";
        }

        public static class WaitingSpinner
        {
            /// <summary>
            /// Three sizes of the waiting spinner, each a separate file.
            /// </summary>
            private const string BasePath = ImageSpace + "/WaitingSpinner";

            public const string SpinnerLarge = BasePath + "/icon-waiting-spinner-large";
            public const string SpinnerMedium = BasePath + "/icon-waiting-spinner-medium";
            public const string SpinnerSmall = BasePath + "/icon-waiting-spinner-small";
        }

        public static class Workout
        {
            /// <summary>
            /// Nested under MainScreen: "Images/Design3/MainScreen/Workout".
            /// </summary>
            private const string BasePath = ImageSpace + "/MainScreen/Workout";

            public const string Search = BasePath + "/icon-search";
            public const string AddWorkout = BasePath + "/icon-plus-square";
            public const string RouteInfoDistance = BasePath + "/icon-mini-distance";
            public const string RouteInfoElevation = BasePath + "/icon-mini-elevation";
            public const string RouteInfoDownload = BasePath + "/icon-mini-download";
            public const string RouteSelectDistance = BasePath + "/icon-select_route-distance";
            public const string RouteSelectElevation = BasePath + "/icon-select_route-elevation";
            public const string Import = BasePath + "/icon-queue-plus";
            /// <summary>
            /// Resolves to "Images/Design3/MainScreen/Workout/icon-edit". Chart.FtpEdit uses the
            /// same file name in another folder.
            /// </summary>
            public const string Edit = BasePath + "/icon-edit";

            public static class Chart
            {
                /// <summary>
                /// Chart declares its own BasePath, which hides Workout.BasePath inside Chart.
                /// FtpEdit is therefore "Images/Design3/WorkoutChart/icon-edit", not a path under
                /// MainScreen/Workout.
                /// </summary>
                private const string BasePath = ImageSpace + "/WorkoutChart";

                public const string FtpIndicatorBackground = BasePath + "/workout-graph-indicator";
                public const string FtpEdit = BasePath + "/icon-edit";
            }
        }
    }
}
