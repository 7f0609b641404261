/*
 * Runs the Aliyun SMS service end to end against the local Dysmsapi app. Before each test the app
 * starts on a free port and becomes HttpClient's default proxy, so the client's HTTP requests
 * reach it. Each test builds a provider from in-memory configuration. It then checks the returned
 * tuple and, for accepted messages, the entries in the static Program.Sent queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DRALAVAN.Lib.Sms.Abstraction;
using Dysmsapi;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DRALAVAN.Lib.Sms.Aliyun.Tests
{
    public class AliyunSmsServiceTests : IAsyncLifetime
    {
        private const string KeyId = "testKeyId";
        private const string KeySecret = "testKeySecret";
        private WebApplication _standIn;

        private class OtherDto : ISmsRequestDto
        {
        }

        public async Task InitializeAsync()
        {
            // Port 0 takes a free port, and the last argument gives the app the secret for
            // testKeyId.
            _standIn = Program.Build(["--urls", "http://127.0.0.1:0", $"--AccessKeys:{KeyId}={KeySecret}"]);
            await _standIn.StartAsync();
            // Urls holds the bound port only after StartAsync. The proxy is process-wide, so
            // setting it here also undoes the previous test's change.
            HttpClient.DefaultProxy = new WebProxy(_standIn.Urls.First());
        }

        public async Task DisposeAsync()
        {
            await _standIn.DisposeAsync();
        }

        /// <summary>
        /// A different secret makes the app's signature check fail while the key id still matches.
        /// </summary>
        private static IServiceProvider Services(string secret = KeySecret)
        {
            IConfiguration configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["AliyunSmsOptions:AppId"] = KeyId,
                ["AliyunSmsOptions:AppSecret"] = secret,
                ["AliyunSmsOptions:SignName"] = "DRALAVAN",
            }).Build();
            return new ServiceCollection().AddLogging().AddAliyunSmsService(configuration).BuildServiceProvider().CreateScope().ServiceProvider;
        }

        private static Task<(bool success, string messge)> Send(ISmsRequestDto dto, string secret = KeySecret)
        {
            return Services(secret).GetRequiredService<IAsyncSmsService>().Send(dto);
        }

        [Fact]
        public async Task RegistersFromConfigurationAndRefusesOtherDtos()
        {
            IServiceProvider services = Services();
            Assert.Equal("DRALAVAN", services.GetRequiredService<AliyunSmsOptions>().SignName);
            IAsyncSmsService sms = services.GetRequiredService<IAsyncSmsService>();
            Assert.IsType<AliyunSmsService>(sms);
            // Any other ISmsRequestDto is expected to return false with 参数错误 rather than throw.
            Assert.Equal((false, "参数错误"), await sms.Send(new OtherDto()));
        }

        [Fact]
        public async Task SendsVerificationCode()
        {
            var (success, body) = await Send(new AliyunSmsDto("13800138001", "123456", "DRALAVAN", "SMS_1", "Zhang", "out-1"));
            Assert.True(success);
            Assert.Contains("\"Code\":\"OK\"", body);
            // Sent keeps messages from earlier tests, hence Contains and a separate phone number
            // for each test. The exact string also fixes the TemplateParam JSON order: code, then
            // name.
            Assert.Contains(new SentSms("13800138001", "DRALAVAN", "SMS_1", "{\"code\":\"123456\",\"name\":\"Zhang\"}", "out-1"), Program.Sent);
            // The app refuses the five-digit number with status 200 and Code
            // isv.MOBILE_NUMBER_ILLEGAL, and success must still be false.
            Assert.False((await Send(new AliyunSmsDto("12345", "123456", "DRALAVAN", "SMS_1"))).success);
        }

        [Fact]
        public async Task SendsTemplateVariables()
        {
            AliyunSmsDto dto = new(new Dictionary<string, string> { ["product"] = "DRALAVAN", ["minutes"] = "5" })
            {
                PhoneNumber = "13800138002",
                SignName = "DRALAVAN",
                TemplateCode = "SMS_2",
            };
            Assert.True((await Send(dto)).success);
            Assert.Contains(new SentSms("13800138002", "DRALAVAN", "SMS_2", "{\"product\":\"DRALAVAN\",\"minutes\":\"5\"}", "common_API"), Program.Sent);
        }

        [Fact]
        public async Task RefusedRequestComesBackAsClientError()
        {
            // The key id is known but the signature differs, so the app answers 400
            // SignatureDoesNotMatch, which DefaultAcsClient throws as ClientException.
            var (success, message) = await Send(new AliyunSmsDto("13800138003", "123456", "DRALAVAN", "SMS_1"), "wrongSecret");
            Assert.False(success);
            Assert.StartsWith("[CLIENT ERROR] SignatureDoesNotMatch", message);
        }

        [Fact]
        public async Task ServerFailureComesBackAsServerError()
        {
            await using WebApplication busy = WebApplication.Create();
            busy.Urls.Add("http://127.0.0.1:0");
            busy.Run(context =>
            {
                context.Response.StatusCode = 503;
                return context.Response.WriteAsync("{\"Code\":\"ServiceUnavailable\",\"Message\":\"busy\"}");
            });
            await busy.StartAsync();
            // Overrides the proxy so the send reaches this 503 server, for which DefaultAcsClient
            // throws ServerException.
            HttpClient.DefaultProxy = new WebProxy(busy.Urls.First());
            Assert.Equal((false, "[SERVER ERROR] ServiceUnavailable: busy"), await Send(new AliyunSmsDto("13800138004", "123456", "DRALAVAN", "SMS_1")));
        }
    }
}
