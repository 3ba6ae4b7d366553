/*
 * Maps a site key to the importer object that crawls that site.
 */
using HouseClient.WebInfoImport.Website;

namespace HouseClient.WebInfoImport
{
    /// <summary>
    /// 网址操作类的创建管理类
    /// </summary>
    public class ImportCreateManager
    {
        /// <summary>
        /// 根据指定的标识创建相关类
        /// </summary>
        /// <param name="key">标识</param>
        /// <returns></returns>
        public static WebInfoImportBase Create(string key)
        {
            WebInfoImportBase import = null;

            // Keys must match exactly; 'sinaleju' maps to LejuImport and '58vip' to Tc58vipImport.
            // Any other key, including a null one, leaves the result null, so callers must check
            // for it.
            switch (key)
            {
                case "soufun":
                    import = new SoufunImport(key);
                    break;
                case "anjuke":
                    import = new AnjukeImport(key);
                    break;
                case "sinaleju":
                    import = new LejuImport(key);
                    break;
                case "58vip":
                    import = new Tc58vipImport(key);
                    break;
                case "ganjivip":
                    import = new GanjiVipImport(key);
                    break;
                default:
                    break;
            }
            return import;
        }
    }
}
