/*
 * Declares the channel enum that the example passes to ReportAppLaunch as
 * DataServicesPlatform.direct_package.
 */
namespace DradaVio
{
    /// <summary>
    /// 发行渠道，ReportAppLaunch 以其名称作为渠道名发送
    /// </summary>
    public enum DataServicesPlatform
    {
        google_play,
        xiaomi_store,
        huawei_store,
        wandoujia_store,
        windows_store,
        direct_package
    }
}
