/*
 * Base of every site importer: holds the site key, the HousePostData session that all downloads go
 * through, and the ImportData that the listings are stored in. LoadViewList gathers the listings
 * and raises NewViewData for each one and LoadViewDataOver at the end; ImportNext then imports the
 * selected listings one at a time through GetCurrentHouseData.
 */
using System;
using System.Text;
using HousePost;

namespace HouseClient.WebInfoImport
{
    /// <summary>
    /// 网站房源导入基类
    /// </summary>
    public abstract class WebInfoImportBase
    {
        static WebInfoImportBase()
        {
            // GB2312 and the other code pages are not built into .NET; SoufunImport asks for GB2312.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public string Key;
        public HousePostData PostHelper = new HousePostData();
        public ImportData ImportData = new ImportData();

        public event Action<ImportDataItem> NewViewData;
        public event Action LoadViewDataOver;

        protected WebInfoImportBase(string key)
        {
            Key = key;
        }

        /// <summary>
        /// 页面编码，交给 PostHelper 解码
        /// </summary>
        public Encoding Encoding
        {
            get { return PostHelper.Encoding; }
            set { PostHelper.Encoding = value; }
        }

        public abstract void LoadViewList();

        protected abstract HouseData GetCurrentHouseData(string url, string html);

        /// <summary>
        /// 导入下一条选中的房源，没有时返回 false
        /// </summary>
        public bool ImportNext()
        {
            if (!ImportData.TryImportNext())
            {
                return false;
            }
            var item = ImportData.CurrImportItem;
            var html = PostHelper.DownloadString(item.ViewData.Url);
            item.HouseData = GetCurrentHouseData(item.ViewData.Url, html);
            return true;
        }

        protected void GetNewViewDataHandler(ImportDataItem item)
        {
            NewViewData?.Invoke(item);
        }

        protected void LoadViewDataOverHandler()
        {
            LoadViewDataOver?.Invoke();
        }
    }
}
