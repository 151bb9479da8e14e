/*
 * Groups the string keys and values used to build analytics data into nested static classes: event
 * names, parameter keys, context names with their own keys, component type values and app type
 * values. Each value is a const, so it is copied into calling assemblies at compile time and can
 * serve as a switch case label. After a value changes, every assembly that reads it has to be
 * rebuilt.
 */
namespace PeldaRia.Analytics
{
    // Added as string const because when using enum, values has to be converted to ToString() anyway
    public static class BaseAnalyticsConstants
    {
        /// <summary>
        /// Event names. The constant name and the string can differ: SignUp is "registration" and
        /// SignupFailed is "registration_failed".
        /// </summary>
        public static class BaseSnowplowEvents
        {
            public const string Interaction = "interaction_event";
            public const string ScreenView = "screen_view";
            public const string AppStarted = "app_started";
            public const string AbTesting = "ab_testing";
            public const string Login = "login";
            public const string LoginFailed = "login_failed";
            public const string SignUp = "registration";
            public const string SignupFailed = "registration_failed";
        }

        /// <summary>
        /// Three keys that line up with the testName, group and action arguments of
        /// SendAbTestingAnalyticsAsync; AbTestName's key is "ab_test_feature_name".
        /// </summary>
        public static class AbTestingEventParam
        {
            public const string AbTestGroup = "ab_test_group";
            public const string AbTestAction = "ab_test_action";
            public const string AbTestName = "ab_test_feature_name";
        }

        /// <summary>
        /// Lowercase string forms of the AnalyticsComponentType members Screen, View, Rect and
        /// Tile, one constant for each member.
        /// </summary>
        public static class AnalyticsComponentAnalyticValue
        {
            public const string Screen = "screen";
            public const string View = "view";
            public const string Rect = "rect";
            public const string Tile = "tile";
        }

        /// <summary>
        /// Common keys; IAnalyticConfig has AppVersion and ClientId properties with matching names.
        /// </summary>
        public static class BaseEventParam
        {
            public const string EventParamAppName = "app_name";
            public const string EventParamAppVersion = "app_version";
            public const string ClientId = "client_id";
        }

        /// <summary>
        /// Keys that describe a UI element and an interaction with it. ElementId's key is the bare
        /// "id", which is kept apart from "ui_id" and "interaction_id".
        /// </summary>
        public static class BaseInteractionAndViewParam
        {
            public const string ParentScreenParameter = "parent_screen";
            public const string ElementType = "element_type";
            public const string ElementName = "element_name";
            public const string ElementId = "id";
            public const string UiId = "ui_id";

            public const string InteractionId = "interaction_id";
            public const string InteractionElementType = "interaction_element_type";

            public const string ComponentRowIndex = "row_index";
            public const string ComponentColumnIndex = "column_index";
        }

        // context
        public static class BaseContext
        {
            /// <summary>
            /// Context names. Each value ends in "_context", unlike the parameter keys in the
            /// classes that follow.
            /// </summary>
            public const string ElementContext = "app_element_context";
            public const string UserContextName = "user_context";
            public const string EventFailedContext = "event_failed_context";
            public const string LoginContextName = "login_context";
        }

        public static class UserContext
        {
            /// <summary>
            /// Keys "firebase_uid" and "email"; despite the class name, this holds keys, not a
            /// context name.
            /// </summary>
            public const string FirebaseUIDParamName = "firebase_uid";
            public const string EmailParamName = "email";
        }

        public static class AuthContextParam
        {
            /// <summary>
            /// Keys "provider" and "auto_login".
            /// </summary>
            public const string ProviderParamName = "provider";
            public const string AutoLoginParamName = "auto_login";
        }

        public static class FailedContextParam
        {
            /// <summary>
            /// The single key for an error reason.
            /// </summary>
            public const string ErrorReason = "error_reason";
        }

        public static class ApplicationContextParam
        {
            /// <summary>
            /// Keys for the device identifier, graphics name and processor type.
            /// </summary>
            public const string DeviceUidParamName = "device_unique_identifier";
            public const string DeviceGraphicsName = "device_graphics_name";
            public const string DeviceProcessorTypeParamName = "device_processor_type";
        }

        public static class AppTypeValue
        {
            /// <summary>
            /// Platform display strings. MacOS maps to "OSX", which matches the Osx member of
            /// AnalyticAppType rather than its own name.
            /// </summary>
            public const string Ios = "iOS";
            public const string TvOs = "tvOS";
            public const string MacOS = "OSX";
            public const string Android = "Android";
            public const string Desktop = "Desktop";
            public const string Unknown = "Unknown";
        }
    }
}
