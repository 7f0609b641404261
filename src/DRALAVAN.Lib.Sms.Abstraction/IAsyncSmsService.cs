using System.Threading.Tasks;

namespace DRALAVAN.Lib.Sms.Abstraction
{
    /// <summary>
    /// 异步发送短信
    /// </summary>
    public interface IAsyncSmsService
    {
        /// <summary>
        /// 发送短信，返回是否成功及通道返回的内容或错误信息
        /// </summary>
        Task<(bool success, string messge)> Send(ISmsRequestDto dto);
    }
}
