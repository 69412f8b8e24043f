using System;

namespace BestGoogleReader
{
    /// <summary>
    /// 一个允许用户中止的异步操作
    /// </summary>
    interface IRevocable
    {
        /// <summary>
        /// 启动撤销动作
        /// </summary>
        void RevokeAsync();

        /// <summary>
        /// 当动作撤销完成后引发事件
        /// </summary>
        event Action ProcessCompleted;
    }
}
