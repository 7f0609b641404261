// Stand-in for Aliyun's SMS API (dysmsapi.aliyuncs.com, not reachable here), reached as an HTTP proxy:
// it checks the access key, the signature and the message, and logs and keeps what it sends.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Aliyun.Acs.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Dysmsapi
{
    public record SentSms(string PhoneNumbers, string SignName, string TemplateCode, string TemplateParam, string OutId);

    public static class Program
    {
        public static ConcurrentQueue<SentSms> Sent { get; } = new();

        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        public static WebApplication Build(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
            WebApplication app = builder.Build();
            // Only POST is answered here, while Aliyun's RPC endpoint also accepts GET.
            app.MapPost("/", (HttpRequest request, IConfiguration configuration, ILogger<SentSms> logger) =>
            {
                var query = request.Query.ToDictionary(p => p.Key, p => p.Value.ToString());
                string requestId = Guid.NewGuid().ToString();
                IResult Answer(int status, string code, string message) =>
                    Results.Json(new { RequestId = requestId, Code = code, Message = message }, statusCode: status);

                string secret = configuration[$"AccessKeys:{query.GetValueOrDefault("AccessKeyId")}"];
                if (secret == null)
                {
                    return Answer(404, "InvalidAccessKeyId.NotFound", "Specified access key is not found.");
                }
                query.Remove("Signature", out string signature);
                // Timestamp and SignatureNonce are not checked here, unlike Aliyun, which refuses
                // stale timestamps and reused nonces.
                if (signature != DefaultAcsClient.Sign(request.Method, query, secret))
                {
                    return Answer(400, "SignatureDoesNotMatch", "The signature does not match.");
                }
                SentSms sms = new(query.GetValueOrDefault("PhoneNumbers", ""), query.GetValueOrDefault("SignName"),
                    query.GetValueOrDefault("TemplateCode"), query.GetValueOrDefault("TemplateParam", "{}"), query.GetValueOrDefault("OutId"));
                // Numbers must be 11 ASCII digits, and the sign and template need only be
                // non-empty; Aliyun also accepts international numbers and requires an approved
                // sign and template.
                string code = sms.PhoneNumbers.Split(',').Any(phone => phone.Length != 11 || !phone.All(char.IsAsciiDigit)) ? "isv.MOBILE_NUMBER_ILLEGAL"
                    : string.IsNullOrEmpty(sms.SignName) ? "isv.SMS_SIGNATURE_ILLEGAL"
                    : string.IsNullOrEmpty(sms.TemplateCode) ? "isv.SMS_TEMPLATE_ILLEGAL"
                    : !IsJsonObject(sms.TemplateParam) ? "isv.INVALID_JSON_PARAM" : null;
                if (code != null)
                {
                    return Answer(200, code, "The message is refused: " + code);
                }
                logger.LogInformation("SMS to {PhoneNumbers}, sign {SignName}, template {TemplateCode}, variables {TemplateParam}, OutId {OutId}",
                    sms.PhoneNumbers, sms.SignName, sms.TemplateCode, sms.TemplateParam, sms.OutId);
                Sent.Enqueue(sms);
                return Results.Json(new { RequestId = requestId, Code = "OK", Message = "OK", BizId = Guid.NewGuid().ToString("N") });
            });
            return app;
        }

        private static bool IsJsonObject(string text)
        {
            try
            {
                return JsonDocument.Parse(text).RootElement.ValueKind == JsonValueKind.Object;
            }
            catch (JsonException)
            {
                return false;
            }
        }
    }
}
