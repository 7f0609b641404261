namespace DRALAVAN.Lib.Sms.Abstraction
{
    /// <summary>
    /// 短信发送请求参数，由各短信通道实现
    /// </summary>
    public interface ISmsRequestDto
    {
    }
}
