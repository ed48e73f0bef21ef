/*
 * Describes a request object that exposes its URL, a cancel flag, the parameters to send, and a
 * response slot filled through SetResponse.
 */
namespace RenmeTra.Network.Api
{
    /// <summary>
    /// API interface
    /// </summary>
    public interface IApi
    {
        string Url { get; }
        bool Cancelled { get; set; }

        ApiRequestParameter GetRequest();
        ApiResponse GetResponse();
        void SetResponse(ApiResponse response);
    }

    public interface IJsonRpc2 : IApi
    {
        int Id { get; set; }
        string Method { get; }
    }
}
