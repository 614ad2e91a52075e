/*
 * Web API action filter that writes Cache-Control and Expires headers when a max age, read from
 * app settings at construction, is above zero. The constructors chain down to the three-argument
 * one, defaulting to public caching, the setting key MaxAgeInSecondsConfigKey and no
 * must-revalidate. OnActionExecuted marks 201, 204 and statuses above 400 as no-store. It gives
 * 200 responses the chosen cacheability, the max age and a one-hour Expires. Other statuses get no
 * new directives.
 */
using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Web.Http.Filters;
using System.Web;
using System.Web.Http.Controllers;
using System.Net.Http;

namespace Crestron.Utilities
{
    public class ResponseCacheAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Constructor to add a Public caching with MaxAgeInSecondsConfigKey
        /// </summary>
        public ResponseCacheAttribute()
            : this(CacheabilityValue.Public)
        {
        }

        /// <summary>
        /// Constructor to add a Public caching with MaxAgeInSecondsConfigKey
        /// </summary>
        /// <param name="cacheabilityValue"> Caching type</param>
        public ResponseCacheAttribute(CacheabilityValue cacheabilityValue) : this(cacheabilityValue, "MaxAgeInSecondsConfigKey")
        {
        }

        /// <summary>
        /// Constructor for Http response Cachine
        /// </summary>
        /// <param name="cacheabilityValue">Caching type in http response</param>
        /// <param name="maxAgeInSecondsConfigKey">Caching time in http response</param>
        public ResponseCacheAttribute(CacheabilityValue cacheabilityValue, string maxAgeInSecondsConfigKey)
			: this  (cacheabilityValue, maxAgeInSecondsConfigKey,false)
        {

        }

		/// <summary>
		/// Constructor for Http response Cachine
		/// </summary>
		/// <param name="cacheabilityValue">Caching type in http response</param>
		/// <param name="maxAgeInSecondsConfigKey">Caching time in http response</param>
		/// <param name="mustRevalidate"></param>
		public ResponseCacheAttribute(CacheabilityValue cacheabilityValue, string maxAgeInSecondsConfigKey, bool mustRevalidate)
        {
            // A null or empty key falls back to the default key, so the max age still comes from
            // the usual setting.
            if (String.IsNullOrEmpty(maxAgeInSecondsConfigKey))
                maxAgeInSecondsConfigKey = "MaxAgeInSecondsConfigKey";
            int maxAgeInSeconds = 0;
            // The setting is read once, when the attribute is built, so
            // CacheServiceDIResolver.Config must already be set at that point. Without it, or
            // without the key, the max age is 0 and the filter writes nothing. A value that does
            // not parse as an integer also gives 0, since TryParse sets its output to 0 on
            // failure.
            if (CacheServiceDIResolver.Config != null && CacheServiceDIResolver.Config.AppSettings.Keys.Contains(maxAgeInSecondsConfigKey))
            {
                int.TryParse(CacheServiceDIResolver.Config.AppSettings[maxAgeInSecondsConfigKey], out maxAgeInSeconds);
                MaxAge = TimeSpan.FromSeconds(maxAgeInSeconds);
            }
            else
                maxAgeInSeconds = 0;

            MaxAge = TimeSpan.FromSeconds(maxAgeInSeconds);
            Cacheability = cacheabilityValue;
            MustRevalidate = mustRevalidate;
        }

        /// <summary>
        /// Nullable so that null means the matching Cache-Control directive is left untouched.
        /// </summary>
        private CacheabilityValue? Cacheability { get; set; }
        private Boolean? NoStore { get; set; }
        private TimeSpan? SharedMaxAge { get; set; }
        private TimeSpan? MaxAge { get; set; }
        private TimeSpan? MinFresh { get; set; }
        private Boolean? MaxStale { get; set; }
        private Boolean? OnlyIfCached { get; set; }
        private Boolean? MustRevalidate { get; set; }
        private Boolean? ProxyRevalidate { get; set; }
        private Boolean? NoTransform { get; set; }

		/// <summary>
		/// Method for httpresponse cahcing based on the http reponse message
		/// </summary>
		/// <param name="actionExecutedContext"></param>
		public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            // Example: a setting of 300 gives a five-minute MaxAge and the headers are written. A
            // setting of 0, a negative value or a missing key skips everything below.
            if (actionExecutedContext.Response != null && MaxAge.HasValue && MaxAge.Value > TimeSpan.FromSeconds(0))
            {
                CacheControlHeaderValue cacheControl = actionExecutedContext.Response.Headers.CacheControl;
                if (cacheControl == null)
                {
                    // Created when absent so that the directives below land on the response's own
                    // header.
                    cacheControl = actionExecutedContext.Response.Headers.CacheControl = new CacheControlHeaderValue();
                }

                // Greater than BadRequest means 401 and up, so 400 itself matches neither branch.
                // A 404 or 500 becomes no-store, and so do 201 and 204.
                if (actionExecutedContext.Response.StatusCode > System.Net.HttpStatusCode.BadRequest ||
                    actionExecutedContext.Response.StatusCode == System.Net.HttpStatusCode.NoContent ||
                    actionExecutedContext.Response.StatusCode == System.Net.HttpStatusCode.Created)
                {
                    cacheControl.NoStore = true;
                }
                else if (actionExecutedContext.Response.StatusCode == System.Net.HttpStatusCode.OK) // Cache only on
														// OK
														{
                    // Cacheability is always set by the constructor. Any value other than Public
                    // or Private becomes no-cache.
                    switch (Cacheability)
                    {
                        case CacheabilityValue.Public:
							cacheControl.Public = true;
							break;
						case CacheabilityValue.Private:
							cacheControl.Private = true;
							break;
						default:
							cacheControl.NoCache = true;
							break;
                    }

                    if (SharedMaxAge.HasValue) cacheControl.SharedMaxAge = SharedMaxAge.Value;
                    // With Public and 300 seconds, the header reads public, max-age=300.
                    // MustRevalidate always has a value, but false adds no directive.
                    if (MaxAge.HasValue) cacheControl.MaxAge = MaxAge.Value;
                    if (MinFresh.HasValue) cacheControl.MinFresh = MinFresh.Value;
                    if (OnlyIfCached.HasValue) cacheControl.OnlyIfCached = OnlyIfCached.Value;
                    if (MustRevalidate.HasValue) cacheControl.MustRevalidate = MustRevalidate.Value;
                    if (ProxyRevalidate.HasValue) cacheControl.ProxyRevalidate = ProxyRevalidate.Value;
                    if (NoTransform.HasValue) cacheControl.NoTransform = NoTransform.Value;

                    // Expires is one hour from now whatever the max age is. DateTimeOffset carries
                    // its offset, so using the local clock still gives the correct instant.
                    actionExecutedContext.Response.Content.Headers.Expires = DateTimeOffset.Now.AddHours(1);
                }
            }
            base.OnActionExecuted(actionExecutedContext);
        }


    }
}
