using System;

namespace X2Sdk.Connections
{
    /// <summary>
    /// Base unit HTTP API <see cref="Exception"/>.
    /// </summary>
    public class HttpConnectionException : Exception
    {
        public HttpConnectionError Error { get; }

        /// <summary>
        /// Open maps Incompatible to BaseUnitNotCompatibleHttp; every other value maps to
        /// BaseUnitUnreachableHttp.
        /// </summary>
        public HttpConnectionException(HttpConnectionError error)
        {
            Error = error;
        }
    }
}
