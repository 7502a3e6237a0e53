// Replacement of GraphQL.Client.Http.GraphQLHttpRequestException (GraphQL.Client package, not served here).
using System;
using System.Net;
using System.Net.Http.Headers;

namespace GraphQL.Client.Http
{
    public class GraphQLHttpRequestException : Exception
    {
        public GraphQLHttpRequestException(HttpStatusCode statusCode, HttpResponseHeaders responseHeaders, string content)
            : base($"The HTTP request failed with status code {statusCode}")
        {
            StatusCode = statusCode;
            ResponseHeaders = responseHeaders;
            Content = content;
        }

        public HttpStatusCode StatusCode { get; }

        public HttpResponseHeaders ResponseHeaders { get; }

        public string Content { get; }
    }
}
