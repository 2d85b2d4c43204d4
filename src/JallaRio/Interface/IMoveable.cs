using JallaRio.Components;
using JetBrains.Annotations;
using UnityEngine;

namespace JallaRio.Interface
{
    /// <summary>
    /// 可移动行为规范
    /// </summary>
    public interface IMoveable
    {
        /// <summary>
        /// 是否正在移动
        /// </summary>
        bool Moving { get; set; }

        /// <summary>
        /// 开始移动
        /// </summary>
        void StartMove(Vector2 initPosition, System.Action<bool> callback);

        /// <summary>
        /// 使用进度条确认（页面外调用）开始移动
        /// </summary>
        void StartMove(ProgressBar confirmBar, [NotNull]System.Action<bool> callback);

        /// <summary>
        /// 移动到
        /// </summary>
        void MoveTo(Vector2 position);

        /// <summary>
        /// 结束移动
        /// </summary>
        void EndMove();
    }
}
