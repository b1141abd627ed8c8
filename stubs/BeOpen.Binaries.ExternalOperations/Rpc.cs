// Stand-in for BeOpen.Binaries.ExternalOperations, the kiosk's RPC library, which no package registry serves.
// Requests and responses travel as UTF-8 JSON.
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace BeOpen.Binaries.ExternalOperations.RPC
{
    public class RpcRequest
    {
        public Dictionary<string, object> Params { get; set; } = new Dictionary<string, object>();
    }

    public class RpcResponse
    {
        public bool Success { get; set; }
        public Dictionary<string, object> Params { get; set; }
        public RpcException Exception { get; set; }
    }

    public class RpcException
    {
        public RpcException(string message) => Message = message;

        public string Message { get; }
    }

    public static class Helper
    {
        public static RpcRequest ByteArrayToRequest(byte[] bytes) => JsonConvert.DeserializeObject<RpcRequest>(Encoding.UTF8.GetString(bytes));

        public static byte[] RequestToByteArray(RpcRequest request) => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request));

        public static RpcResponse ByteArrayToResponse(byte[] bytes) => JsonConvert.DeserializeObject<RpcResponse>(Encoding.UTF8.GetString(bytes));

        public static byte[] ResponseToByteArray(RpcResponse response) => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(response));
    }
}
