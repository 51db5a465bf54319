/*
 * An extension that uploads an image model's file through the remote queue and returns a
 * definition pointing at the remote URL. On success, both the definition and the model take the
 * new absolute URL. An UploadFailedException caused by an IOException is traced and reported to
 * telemetry. The definition is then returned with the old URL, and any other exception propagates.
 */
using RemoteCollaboration;
using RemoteCollaboration.CollaborationSchema;
using Qualadex.Model;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Telemetry;

namespace Qualadex.Utilities
{
    public static class RemoteImageQueueExtensions
    {
        #region Image adapter

        public static async Task<ModelDefinition> RemoteImageUploadAsync(this RemoteImageProcessingQueue queue,
            ImageModel image, bool newUrlForThisId = false)
        {
            // The definition is built before the upload so it can still be returned when the
            // upload fails.
            ImageDefinition imageDefinition = (ImageDefinition)image.ToDefinition();

            try
            {
                Uri remoteUrl;

                // When true, the queue is given only the URL; otherwise the image's Id is passed
                // along with it.
                if (newUrlForThisId)
                {
                    remoteUrl = await queue.RemoteImageUploadAsync(image.Url);
                }
                else
                {
                    remoteUrl = await queue.RemoteImageUploadAsync(image.Id, image.Url);
                }

                // queue handles http errors and locals. Update model URL
                imageDefinition.Url = remoteUrl.AbsoluteUri;

                // The model is updated as well, so later definitions built from it carry the
                // remote URL.
                image.Url = remoteUrl.AbsoluteUri;
            }
            catch (UploadFailedException imageAddOrUpdateException)
                when (imageAddOrUpdateException.InnerException is System.IO.IOException)
            {
                Trace.TraceError(string.Format(
                    "RemoteSketchAdapter::AddImageAsync: Failed to upload local image file '{0}'. " +
                    "Exception: {1}",
                    image.Url, imageAddOrUpdateException));
                Telemetry.TelemetryHelper.Instance.TrackException(imageAddOrUpdateException);
            }

            return imageDefinition;
        }

        #endregion
    }
}
