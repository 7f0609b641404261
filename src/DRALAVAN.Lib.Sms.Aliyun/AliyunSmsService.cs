/*
 * Sends one SMS through the Aliyun common-request API and reports the outcome as a success flag
 * plus a message instead of throwing. Credentials are copied from the bound options once, in the
 * constructor, and the endpoint, version, action and region come from the constants. Each Send
 * builds a new client and POST request from an AliyunSmsDto and serializes its Data into the
 * template parameter. A send counts as successful only when the response JSON has Code equal to
 * "OK".
 */
using Aliyun.Acs.Core;
using Aliyun.Acs.Core.Exceptions;
using Aliyun.Acs.Core.Http;
using Aliyun.Acs.Core.Profile;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using DRALAVAN.Lib.Sms.Abstraction;

namespace DRALAVAN.Lib.Sms.Aliyun
{
    /// <summary>
    /// 根据手机请求发送短信
    /// </summary>
    public class AliyunSmsService : IAsyncSmsService
    {
        #region  阿里云相关，官方配置

        private const string SEPARATOR = "&";
        /// <summary>
        /// Copied from the options once, so a service instance keeps the credentials it was created
        /// with.
        /// </summary>
        private string _accessKeyId;
        private string _accessKeySecret;
        private int MaxRetryNumber = 3;
        private bool AutoRetry = true;
        private int TimeoutInMilliSeconds = 100000;
        private string _regionId = AliyunSmsConsts.RegionId;
        private string _domain = AliyunSmsConsts.Domain;
        private string _version = AliyunSmsConsts.Version;
        private string _action = AliyunSmsConsts.Action;
        private string _format = AliyunSmsConsts.Format;

        #endregion 阿里云相关，官方配置

        private readonly AliyunSmsOptions _options;
        private readonly ILogger<AliyunSmsService> _logger;


        public AliyunSmsService(IOptions<AliyunSmsOptions> config, ILogger<AliyunSmsService> logger)
        {
            _options = config.Value;
            _accessKeyId = _options.AppId;
            _accessKeySecret = _options.AppSecret;
            _logger = logger;
        }

        /// <summary>
        /// 发送短信
        /// </summary>
        /// <returns></returns>
        public async Task<(bool success, string messge)> Send(ISmsRequestDto dto)
        {
            try
            {
                // Any other request type is rejected with the 参数错误 message and no network call.
                if (dto is AliyunSmsDto aliyunSmsDto)
                {
                    // 初始化请求内容：api账号，密码，api地址，版本。
                    IClientProfile profile = DefaultProfile.GetProfile(_regionId, _accessKeyId, _accessKeySecret);
                    // A new client is built on every call; nothing is shared between sends.
                    IAcsClient client = new DefaultAcsClient(profile);

                    CommonRequest request = new CommonRequest();
                    request.Method = MethodType.POST;
                    request.Domain = _domain;
                    request.Version = _version;
                    request.Action = _action;
                    request.AddQueryParameters("PhoneNumbers", aliyunSmsDto.PhoneNumber);  // 手机号
                    request.AddQueryParameters("SignName", aliyunSmsDto.SignName);         // 短信签名
                    request.AddQueryParameters("TemplateCode", aliyunSmsDto.TemplateCode); // 模板
                    // Builds the template JSON by hand. Data holding Key1→a and Key2→b becomes
                    // {"Key1":"a","Key2":"b"}, with keys and values placed verbatim between
                    // quotes. Null or empty Data gives {}.
                    List<string> keyValues = [];
                    if (aliyunSmsDto.Data != null)
                    {
                        foreach (var d in aliyunSmsDto.Data)
                        {
                            keyValues.Add($"\"{d.Key}\":\"{d.Value}\"");
                        }
                    }
                    var param = string.Join(",", keyValues);
                    var jsonstr = "{" + param + "}";
                    // 赋值给请求参数
                    request.AddQueryParameters("TemplateParam", jsonstr);

                    // Only a null OutId falls back to common_API; the constructor's default of an
                    // empty string is sent as is.
                    request.AddQueryParameters("OutId", aliyunSmsDto.OutId ?? "common_API"); // 设置发送短信流水号（可以自定义，我这里就common_API）

                    _logger.LogWarning(aliyunSmsDto.PhoneNumber + " request sms code.");
                    // 方法开始调用
                    try
                    {
                        // This is a blocking SDK call, and Send contains no await, so the task is
                        // already complete when the caller gets it.
                        var response = client.GetCommonResponse(request);
                        //sdk中是直接输出到控制台，这里通过logger统一管理日志
                        _logger.LogWarning(Encoding.Default.GetString(response.HttpResponse.Content));
                        // The raw response JSON is returned as the message whether or not Code is
                        // OK. A body without Code throws and ends in the outer GENERAL ERROR
                        // branch.
                        return (JsonDocument.Parse(response.Data).RootElement.GetProperty("Code").GetString() == "OK", response.Data);
                    }
                    catch (ServerException e)
                    {
                        _logger.LogError(e.ToString());
                        return (false, "[SERVER ERROR] " + e.Message);
                    }
                    catch (ClientException e)
                    {
                        _logger.LogError(e.ToString());
                        return (false, "[CLIENT ERROR] " + e.Message);
                    }
                }
                else
                {
                    return (false, "参数错误");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.ToString());
                return (false, "[GENERAL ERROR] " + ex.Message);
            }
        }
    }
}
