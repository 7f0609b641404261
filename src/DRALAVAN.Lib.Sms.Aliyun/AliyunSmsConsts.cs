/*
 * Fixed request settings for the SMS send call, which the service copies into its own fields when
 * it is created.
 */
namespace DRALAVAN.Lib.Sms.Aliyun
{
    public static class AliyunSmsConsts
    {
        public static readonly string RegionId = "default";

        public static readonly string Version = "2017-05-25";

        public static readonly string Action = "SendSms";

        public static readonly string Format = "JSON";

        public static readonly string Domain = "dysmsapi.aliyuncs.com";
    }
}
