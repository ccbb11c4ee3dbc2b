namespace LorvadexMain
{
    /// <summary>
    /// The values are explicit and continuous from 0, so they can be used directly as an index into
    /// the pages.
    /// </summary>
    public enum PageIndex
    {
        PgIdxWelcome=0,     //欢迎页
        PgIdxInputInfo=1,   //填写信息页
        PgIdxPrePay=2,     // 付款页
        PgIdxNetworkError = 3, //网络错误
    }
}
