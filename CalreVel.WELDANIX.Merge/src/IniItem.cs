/*
 * Plain data holders for a parsed INI file. IniItem carries one key, its value and the comment
 * line that came before it. IniSection groups items two ways: a list in file order and a
 * dictionary that IniSettings keys by the lowercased key, so lookups ignore case. Whoever fills
 * the two collections must keep them in step.
 */
using System.Collections.Generic;

namespace CalreVel.WELDANIX.Merge
{
    public class IniItem
    {
        private string m_strItemKey = string.Empty;
        private string m_strItemValue = string.Empty;
        private string m_strItemComment = string.Empty;
        private int m_nItemType;

        public string ItemKey
        {
            get { return m_strItemKey; }
            set { m_strItemKey = value; }
        }

        public string ItemValue
        {
            get { return m_strItemValue; }
            set { m_strItemValue = value; }
        }

        public string ItemComment
        {
            get { return m_strItemComment; }
            set { m_strItemComment = value; }
        }

        public int ItemType
        {
            get { return m_nItemType; }
            set { m_nItemType = value; }
        }
    }

    public class IniSection
    {
        private string m_strSection = string.Empty;
        private string m_strComment = string.Empty;
        /// <summary>
        /// Points at the same IniItem objects as m_items, stored under the lowercased key, so a
        /// repeated key replaces the map entry while the list keeps both copies.
        /// </summary>
        private Dictionary<string, IniItem> m_map = new Dictionary<string, IniItem>();
        /// <summary>
        /// Keeps items in the order they were read or added.
        /// </summary>
        private List<IniItem> m_items = new List<IniItem>();

        public string SectionName
        {
            get { return m_strSection; }
            set { m_strSection = value; }
        }

        public string SectionComment
        {
            get { return m_strComment; }
            set { m_strComment = value; }
        }

        public Dictionary<string, IniItem> SectionMap
        {
            get { return m_map; }
            set { m_map = value; }
        }

        public List<IniItem> SectionItems
        {
            get { return m_items; }
            set { m_items = value; }
        }
    }
}
