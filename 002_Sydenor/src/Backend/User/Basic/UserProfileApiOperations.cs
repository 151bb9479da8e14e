/*
 * Declares the REST operations that the profile manager sends. Each class fixes an HTTP method, a
 * path and the result type the answer is read into, and passes an optional cancellation token to
 * the base operation. The user's own profile, zones and FTP are under /user; other users are under
 * /users.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.User.Model;

namespace Sydenor.Backend.User.Basic
{
    public class GetUserProfileApiOperation : BaseAuthApiGatewayOperation<UserProfileData>
    {
        public GetUserProfileApiOperation(CancellationToken ct = default) : base(HttpMethod.Get, "/user/profile", ct)
        {
        }
    }

    public class UpdateUserProfileApiOperation : BaseAuthApiGatewayOperation<UserProfileData>
    {
        public UpdateUserProfileApiOperation(UserProfileUpdateContractBuilder update, CancellationToken ct = default) : base(HttpMethod.Patch, "/user/profile", ct)
        {
            // Null fields are left out of the PATCH body, so the server receives only the fields
            // the builder set.
            SetJsonBody(update, new JsonSerializerOptions { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull });
        }
    }

    public class GetPublicUserProfileApiOperation : BaseAuthApiGatewayOperation<UserProfileData>
    {
        /// <summary>
        /// The uid is escaped, so characters such as a slash or a space stay inside one path
        /// segment.
        /// </summary>
        public GetPublicUserProfileApiOperation(string firebaseUid, CancellationToken ct = default)
            : base(HttpMethod.Get, "/users/" + System.Uri.EscapeDataString(firebaseUid), ct)
        {
        }
    }

    public class SearchUsersApiOperation : BaseAuthApiGatewayOperation<List<UserProfileData>>
    {
        /// <summary>
        /// A null user name searches with an empty username parameter. Escaping stops &amp; or = in
        /// the name from adding query parameters.
        /// </summary>
        public SearchUsersApiOperation(string userName, CancellationToken ct = default)
            : base(HttpMethod.Get, "/users?username=" + System.Uri.EscapeDataString(userName ?? string.Empty), ct)
        {
        }
    }

    public class GetUserZonesApiOperation : BaseAuthApiGatewayOperation<UserZoneItemsContainer[]>
    {
        public GetUserZonesApiOperation(CancellationToken ct = default) : base(HttpMethod.Get, "/user/zones", ct)
        {
        }
    }

    public class EstimateUserFtpApiOperation : BaseAuthApiGatewayOperation<int>
    {
        public EstimateUserFtpApiOperation(CancellationToken ct = default) : base(HttpMethod.Get, "/user/ftp/estimate", ct)
        {
        }
    }

    public class ResetUserFtpApiOperation : BaseAuthApiGatewayOperation<string>
    {
        /// <summary>
        /// ResetUserFtpAsync does not read the string result.
        /// </summary>
        public ResetUserFtpApiOperation(CancellationToken ct = default) : base(HttpMethod.Post, "/user/ftp/reset", ct)
        {
        }
    }
}
