namespace FlexInfoTool {
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

/// <summary>
/// Represents an <see cref="System.Net.Http.HttpContent"/> that reports upload progress to an <see cref="UploadProgress"/> instance.
/// </summary>
internal class ProgressableStreamContent : HttpContent {

    private const int defaultBufferSize = 4096;

    private Stream content;
    private int bufferSize;
    private bool contentConsumed;
    UploadProgress Uploader;

    /// <summary>
    /// Initializes a new instance of the <see cref="ProgressableStreamContent"/> class. 
    /// The stream will be read with a buffer size of 4096 bytes.
    /// </summary>
    /// <param name="content">The <see cref="System.IO.Stream"/> containing the content data that should be send as part of the HTTP request.</param>
    public ProgressableStreamContent (Stream content, UploadProgress Uploader) : this (content, defaultBufferSize, Uploader) {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProgressableStreamContent"/> class. 
    /// </summary>
    /// <param name="content">The <see cref="System.IO.Stream"/> containing the content data that should be send as part of the HTTP request.</param>
    /// <param name="bufferSize">The size, in bytes, of the buffer for copying content from the stream into the buffer.</param>
    public ProgressableStreamContent (Stream content, int bufferSize, UploadProgress Uploader) {
        if (content == null)  {
            throw new ArgumentNullException ("content");
        }
        if (bufferSize <= 0) {
            throw new ArgumentOutOfRangeException ("bufferSize");
        }

        this.content = content;
        this.bufferSize = bufferSize;
        this.Uploader = Uploader;
    }

    

    protected override Task SerializeToStreamAsync (Stream stream, TransportContext context) {
        PrepareContent ();

        return Task.Run (() => {
            var buffer = new Byte[this.bufferSize];
            var size = content.Length;
            var uploaded = 0;
            Uploader.Filesize = size;

            using (this.content)
                while (true) {
                    var length = content.Read (buffer, 0, buffer.Length);
                    if (length <= 0) break;

                    Uploader.Uploaded = uploaded += length;

                    try {
                        stream.Write (buffer, 0, length);
                    }
                    catch (Exception) {
                        return;
                    }
                }
        });
    }

    protected override bool TryComputeLength (out long length) {
        length = content.Length;
        return true;
    }

    protected override void Dispose (bool disposing) {
        if (disposing) {
            this.content.Dispose ();
        }
        base.Dispose (disposing);
    }

    private void PrepareContent () {
        if (contentConsumed) {
            // If the content needs to be written to a target stream a 2nd time, then the stream must support
            // seeking (e.g. a FileStream), otherwise the stream can't be copied a second time to a target 
            // stream (e.g. a NetworkStream).
            if (content.CanSeek) {
                content.Position = 0;
            }
            else {
                throw new InvalidOperationException ("SR.net_http_content_stream_already_read");
            }
        }

        contentConsumed = true;
    }
}

}
