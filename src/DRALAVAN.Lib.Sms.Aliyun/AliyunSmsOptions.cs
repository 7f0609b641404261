/*
 * Configuration shape for the SMS account: the credential pair, the signature name and two
 * template codes. The registration extension binds the concrete class from configuration, and the
 * service reads its credentials from it.
 */
namespace DRALAVAN.Lib.Sms.Aliyun
{
    /// <summary>
    /// Only the secret can be set through the interface; the other members are read-only here.
    /// </summary>
    public interface IAliyunSmsOptions
    {
        /// <summary>
        /// 你的api账号
        /// </summary>
        string AppId { get; }

        /// <summary>
        /// 你的api密匙
        /// </summary>
        string AppSecret { get; set; }

        /// <summary>
        /// 短信签名
        /// </summary>
        string SignName { get; }

        /// <summary>
        /// 防操作提醒- 手机验证码
        /// </summary>
        string UserPhoneVerifySMSTemplateCode { get; }

        /// <summary>
        /// - 多因子认证
        /// </summary>
        string MultiFactorAuthSMSTemplateCode { get; }
    }

    public class AliyunSmsOptions : IAliyunSmsOptions
    {
        public string AppId { get; set; }
        public string AppSecret { get; set; }
        public string SignName { get; set; }
        public string UserPhoneVerifySMSTemplateCode { get; set; }
        public string MultiFactorAuthSMSTemplateCode { get; set; }

    }
}
