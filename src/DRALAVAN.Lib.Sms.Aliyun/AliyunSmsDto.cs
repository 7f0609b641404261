using System.Collections.Generic;
using DRALAVAN.Lib.Sms.Abstraction;

namespace DRALAVAN.Lib.Sms.Aliyun
{
    /// <summary>
    /// The service only sends requests of this type; any other ISmsRequestDto gets a parameter
    /// error.
    /// </summary>
    public class AliyunSmsDto : ISmsRequestDto
    {
        /// <summary>
        /// 手机号码。多个以英文逗号隔开。	验证码
        /// </summary>
        public string PhoneNumber { get; set; }

        /// <summary>
        /// 签名名称。	短信通道提供	短信平台控制台》签名管理下已审核通过的签名名称。访问控制台查看签名名称。
        /// </summary>
        public string SignName { get; set; }

        /// <summary>
        ///  短信模板 ID。	短信通道提供	短信平台控制台》模板管理下 已审核通过的模板 CODE, 请登录 云通信短信服务控制台 添加模板，通过审核后，才能生效。
        /// </summary>
        public string TemplateCode { get; set; }

        /// <summary>
        /// 防操作提醒- 手机验证码 - 多因子认证 - 动态密码登录 - 异常留言审批- 手机登录 - 找回密码 - 绑定手机 - 其他短信验证码- 登录保护 - 动态口令开通- 修改密码或登录设置 - 该用户已开通动态口令 - 转账
        /// 短信模板变量对应的实际值，JSON格式。支持传入多个参数，若传入多个参数，请使用Key1，Key2格式。示例如下：{"Key1":"Value1","Key2":"Value2"}
        /// </summary>
        public IDictionary<string, string> Data { get; set; }

        /// <summary>
        /// 发送短信携带的一个用来标识当前发送短信的唯一ID，最终此ID会随短信发送回执返回给调用者。
        /// </summary>
        public string OutId { get; set; }

        /// <summary>
        /// 阿里云限定长度11
        /// </summary>
        public string UserName { get; set; } = "";

        /// <param name="phone">手机号</param>
        /// <param name="message">message</param>
        /// <param name="username">用户省获取真实姓名全名</param>
        public AliyunSmsDto(string phone, string message, string sign = "", string template = "", string username = "", string outid = "")
        {
            PhoneNumber = phone;
            SignName = sign;
            TemplateCode = template;
            UserName = username;
            OutId = outid;

            // The message always goes under "code", and "name" is added only for a non-empty
            // username. For example, ("123456", "u1") yields {code:123456, name:u1}.
            Dictionary<string, string> data = new()
            {
                { "code", message },
            };
            if (!string.IsNullOrEmpty(username))
            {
                data.Add("name", username);
            }

            Data = data;
        }

        /// <summary>
        /// Phone, sign and template stay null here, so callers must set them before sending.
        /// </summary>
        public AliyunSmsDto(IDictionary<string, string> data)
        {
            Data = data;
        }
    }
}
