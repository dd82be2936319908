/*
 * Lists the error kinds for an HTTP connection: unreachable, unknown or incompatible.
 */
using System.Net.Http;
using System.Net.NetworkInformation;
using X2Sdk.Exceptions;

namespace X2Sdk.Connections
{
    public enum HttpConnectionError
    {
        Unreachable,
        Unknown,
        Incompatible
    }
}
