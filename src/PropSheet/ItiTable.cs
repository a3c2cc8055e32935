using System;

namespace Itipro8.PropSheet.Table
{
    /// <summary>
    /// ドキュメントの表データ設定
    /// </summary>
    [Serializable]
    public class ItiTable
    {
        /// <summary>
        /// 表データと連結している場合、true
        /// </summary>
        public bool m_bTableDataLinked;
    }
}
