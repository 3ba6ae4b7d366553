/*
 * Keeps the listings an importer finds in separate rent and sale lists, lets callers filter them
 * by keyword, and steps through a separate selection list one item at a time. Add sorts items by
 * type. TryImportNext advances a cursor over SelectList that CurrImportItem, IsOver and the count
 * properties read. One static lock object is shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace HouseClient.WebInfoImport
{
    /// <summary>
    /// 导入数据信息
    /// </summary>
    public class ImportData
    {
        /// <summary>
        /// Cursor into SelectList; it starts at -1 and only TryImportNext moves it.
        /// </summary>
        private int currImportIndex;
        public List<ImportDataItem> RentList;
        public List<ImportDataItem> SellList;
        public List<ImportDataItem> SelectList;
        /// <summary>
        /// 当前导入的数据单元（错误情况下可能为空）
        /// </summary>
        public ImportDataItem CurrImportItem
        {
            get
            {
                // Holding the lock keeps the count check and the index read together, so Add calls
                // on other threads cannot interleave with them.
                lock (_Lock)
                {
                    if (currImportIndex >= 0 && SelectList.Count > currImportIndex)
                    {
                        return SelectList[currImportIndex];
                    }
                    return null;
                }
            }
        }
        /// <summary>
        /// 是否已经到达列表不见
        /// </summary>
        public bool IsOver
        {
            get
            {
                // With three selected items the cursor goes -1, 0, 1, 2; at 2, 2 + 1 >= 3, so
                // IsOver is true and ImportOverCount is 3. An empty SelectList counts as over from
                // the start.
                return currImportIndex + 1 >= SelectList.Count;
            }
        }
        /// <summary>
        /// 已经导入的数量
        /// </summary>
        public int ImportOverCount
        {
            get
            {
                return currImportIndex + 1;
            }
        }
        /// <summary>
        /// 待导入的总量
        /// </summary>
        public int ImportAllCount
        {
            get
            {
                return SelectList.Count;
            }
        }

        public ImportData()
        {
            currImportIndex = -1;
            RentList = new List<ImportDataItem>();
            SellList = new List<ImportDataItem>();
            SelectList = new List<ImportDataItem>();
        }
        /// <summary>
        /// 添加一个房源列表URL
        /// </summary>
        /// <param name="item"></param>
        public void Add(ImportDataItem item)
        {
            lock (_Lock)
            {
                // Items of any other type are not stored.
                if (item.ViewData.Type == HouseDataType.Rent)
                {
                    RentList.Add(item);
                }
                else if (item.ViewData.Type == HouseDataType.Sell)
                {
                    SellList.Add(item);
                }
            }
        }

        public bool TryImportNext()
        {
            // Returns false without moving the cursor once the last item has been reached.
            if (IsOver)
            {
                return false;
            }
            currImportIndex++;
            return true;
        }

        public List<ImportDataItem> GetViewDataList(HouseDataType type, string keyword)
        {
            var resultList = new List<ImportDataItem>();
            // Any type other than Rent reads SellList.
            var list = type == HouseDataType.Rent ? RentList : SellList;
            if (string.IsNullOrEmpty(keyword))
            {
                // With no keyword the stored list itself is returned, not a copy, so changing it
                // changes ImportData.
                resultList = list;
            }
            else
            {
                if (list != null)
                {
                    lock (_Lock)
                    {
                        foreach (var item in list)
                        {
                            // A case-sensitive substring test on the summary decides the match.
                            if (item.ViewData.SimpleInfo.Contains(keyword))
                            {
                                resultList.Add(item);
                            }
                        }
                    }
                }
            }
            return resultList;
        }

        /// <summary>
        /// Static, so all ImportData instances share this single lock.
        /// </summary>
        static object _Lock = new object();
    }
    /// <summary>
    /// 导入的数据单元格
    /// </summary>
    public class ImportDataItem
    {
        public ViewData ViewData;
        public HouseData HouseData;
    }
    /// <summary>
    /// 浏览数据
    /// </summary>
    public class ViewData
    {
        public string Id;
        public string Url;
        public string SimpleInfo;
        public HouseDataType Type;

        public ViewData()
        {
            // Each view entry gets its own Guid id when it is created.
            Id = Guid.NewGuid().ToString();
        }
    }
}
