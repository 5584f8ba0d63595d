/// <summary>
/// 参数配置数据
/// </summary>
public class ConfigData
{
    /// <summary>
    /// JSON keys that are absent leave these fields as empty strings rather than null.
    /// </summary>
    public string name = string.Empty;
    public string assetbundleName = string.Empty;
    public string prefabName = string.Empty;
    public string uiName = string.Empty;
}
