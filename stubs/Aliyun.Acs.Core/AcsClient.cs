// Stand-in for Aliyun's SDK (aliyun-net-sdk-core, not served here): what AliyunSmsService calls.
// It signs the request and sends it with HttpClient, whose default proxy (HTTP_PROXY) points it here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Aliyun.Acs.Core.Exceptions;
using Aliyun.Acs.Core.Http;
using Aliyun.Acs.Core.Profile;

namespace Aliyun.Acs.Core
{
    /// <summary>
    /// The SDK's IAcsClient also offers typed calls such as GetAcsResponse; this one has only
    /// GetCommonResponse.
    /// </summary>
    public interface IAcsClient
    {
        CommonResponse GetCommonResponse(CommonRequest request);
    }

    public class DefaultAcsClient : IAcsClient
    {
        private readonly IClientProfile _profile;
        private readonly HttpClient _http = new();

        public DefaultAcsClient(IClientProfile profile)
        {
            _profile = profile;
        }

        public CommonResponse GetCommonResponse(CommonRequest request)
        {
            Dictionary<string, string> parameters = new(request.QueryParameters)
            {
                ["Format"] = "JSON",
                ["Version"] = request.Version,
                ["Action"] = request.Action,
                ["RegionId"] = _profile.RegionId,
                ["AccessKeyId"] = _profile.AccessKeyId,
                ["SignatureMethod"] = "HMAC-SHA1",
                ["SignatureVersion"] = "1.0",
                ["SignatureNonce"] = Guid.NewGuid().ToString(),
                ["Timestamp"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture),
            };
            string method = request.Method.ToString();
            string signature = Sign(method, parameters, _profile.AccessKeySecret);
            string url = $"http://{request.Domain}/?{Canonicalize(parameters)}&Signature={Uri.EscapeDataString(signature)}";
            HttpResponseMessage answer;
            try
            {
                answer = _http.Send(new HttpRequestMessage(new HttpMethod(method), url));
            }
            catch (HttpRequestException e)
            {
                throw new ClientException("SDK.HttpError", e.Message);
            }
            byte[] content = answer.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
            if (answer.IsSuccessStatusCode)
            {
                return new CommonResponse { Data = Encoding.UTF8.GetString(content), HttpResponse = new HttpResponse { Content = content } };
            }
            JsonElement body = JsonDocument.Parse(content).RootElement;
            string code = body.GetProperty("Code").GetString();
            string message = body.GetProperty("Message").GetString();
            throw (int)answer.StatusCode >= 500 ? new ServerException(code, message) : new ClientException(code, message);
        }

        public static string Sign(string method, IEnumerable<KeyValuePair<string, string>> parameters, string secret)
        {
            string toSign = method + "&%2F&" + Uri.EscapeDataString(Canonicalize(parameters));
            return Convert.ToBase64String(HMACSHA1.HashData(Encoding.UTF8.GetBytes(secret + "&"), Encoding.UTF8.GetBytes(toSign)));
        }

        private static string Canonicalize(IEnumerable<KeyValuePair<string, string>> parameters)
        {
            return string.Join("&", parameters.OrderBy(p => p.Key, StringComparer.Ordinal)
                .Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
        }
    }

    public class CommonRequest
    {
        internal Dictionary<string, string> QueryParameters { get; } = [];

        public MethodType Method { get; set; }
        public string Domain { get; set; }
        public string Version { get; set; }
        public string Action { get; set; }

        public void AddQueryParameters(string name, string value)
        {
            QueryParameters[name] = value;
        }
    }

    public class CommonResponse
    {
        public string Data { get; set; }
        public HttpResponse HttpResponse { get; set; }
    }
}

namespace Aliyun.Acs.Core.Http
{
    /// <summary>
    /// Only POST is defined here, while the SDK's MethodType also has GET, PUT, DELETE and other
    /// verbs.
    /// </summary>
    public enum MethodType
    {
        POST,
    }

    public class HttpResponse
    {
        public byte[] Content { get; set; }
    }
}

namespace Aliyun.Acs.Core.Profile
{
    public interface IClientProfile
    {
        string RegionId { get; }
        string AccessKeyId { get; }
        string AccessKeySecret { get; }
    }

    public class DefaultProfile : IClientProfile
    {
        public string RegionId { get; private init; }
        public string AccessKeyId { get; private init; }
        public string AccessKeySecret { get; private init; }

        public static IClientProfile GetProfile(string regionId, string accessKeyId, string accessKeySecret)
        {
            return new DefaultProfile { RegionId = regionId, AccessKeyId = accessKeyId, AccessKeySecret = accessKeySecret };
        }
    }
}

namespace Aliyun.Acs.Core.Exceptions
{
    /// <summary>
    /// The SDK's ClientException keeps the code and message in ErrorCode and ErrorMessage; here
    /// they exist only inside Message, as "code: message".
    /// </summary>
    public class ClientException : Exception
    {
        public ClientException(string code, string message) : base($"{code}: {message}")
        {
        }
    }

    public class ServerException : ClientException
    {
        public ServerException(string code, string message) : base(code, message)
        {
        }
    }
}
