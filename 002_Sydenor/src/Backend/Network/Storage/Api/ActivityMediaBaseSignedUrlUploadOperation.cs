/*
 * Sends a snapshot's raw bytes with its own content type as the body of a signed-URL PUT, using
 * the base upload retry policy.
 */
using System.Threading;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Http.RequestManager.ContentSetup;
using Sydenor.Backend.Snapshots.Model;

namespace Sydenor.Backend.Network.Storage.Api
{
	public class ActivityMediaBaseSignedUrlUploadOperation : BaseSignedUrlUploadOperation
	{
		public ActivityMediaBaseSignedUrlUploadOperation(string signedUrl, BaseSharedMediaInfo media, CancellationToken cancellationToken = default) : base(signedUrl, cancellationToken)
		{
			var content = new OperationByteArrayContentSetup(media.Data, media.ContentType);
			SetByteArrayBody(content);
		}
	}
}
