/*
 * Three lowercase status strings kept as compile-time constants.
 */
namespace MdsRequests.Auth
{
    public static class WebPortalAuthResultStatus
    {
        public const string Created = "created";
        public const string Ok = "ok";
        public const string BadRequest = "bad_request";
    }
}
