using UnityEngine;

namespace JallaRio.Interface
{
    /// <summary>
    /// 可选择行为规范
    /// </summary>
    public interface ISelectable
    {
        /// <summary>
        /// Transform 组件
        /// </summary>
        Transform TForm { get; set; }

        /// <summary>
        /// 选中状态值
        /// </summary>
        bool Selected { get; set; }

        /// <summary>
        /// 选中
        /// </summary>
        void Select();

        /// <summary>
        /// 取消选中
        /// </summary>
        void UnSelect();
    }
}
