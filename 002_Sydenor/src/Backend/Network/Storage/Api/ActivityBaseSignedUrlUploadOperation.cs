/*
 * Serializes activity upload data to JSON with a mutable copy of the shared options and sends it
 * as an application/json body without charset in the signed-URL PUT.
 */
using System.Threading;
using Sydenor.Backend.Activity.Model.Upload;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;

namespace Sydenor.Backend.Network.Storage.Api
{
	public class ActivityBaseSignedUrlUploadOperation : BaseSignedUrlUploadOperation
	{
		public ActivityBaseSignedUrlUploadOperation(string signedUrl, ActivityUploadData activity, CancellationToken cancellationToken = default) : base(signedUrl, cancellationToken)
		{
			var jsonOptions = JsonOptionsProvider.GetMutableCopy();
			var json = JsonUtils.ToNiceJSON(activity, jsonOptions);
			SetJsonBodyNoCharset(json);
		}
	}
}
