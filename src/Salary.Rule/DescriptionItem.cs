using System.Data;

namespace Salary.Rule
{
    /// <summary>
    /// 显示项
    /// </summary>
    public class DescriptionItem
    {
        /// <summary>
        /// 深度，1为同级别，2级子项
        /// </summary>
        public int deep;
        /// <summary>
        /// 项描述
        /// </summary>
        public string desc;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="deep"></param>
        /// <param name="desc"></param>
        public DescriptionItem(int deep, string desc)
        {
            // No range check is done here, so any int is stored as given; display code reading
            // deep sees exactly the caller's value.
            this.deep = deep;
            // desc is stored as passed, including null or empty text.
            this.desc = desc;
        }
    }
}
