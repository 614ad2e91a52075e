/*
 * Buffers each request body in memory before passing the request on, so downstream code can read
 * the content more than once, such as parsing and then rewinding it.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Crestron.Utilities.CustomAuthorization.Helpers
    {
    public sealed class GenericMessageHandler : DelegatingHandler
        {
        protected override async Task<HttpResponseMessage> SendAsync ( HttpRequestMessage request, CancellationToken cancellationToken )
            {
            await request.Content.LoadIntoBufferAsync ();
            var result = await base.SendAsync ( request, cancellationToken );

            return result;
            }
        }
    }
