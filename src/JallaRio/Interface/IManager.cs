namespace JallaRio.Interface
{
    /// <summary>
    /// 管理器接口规范
    /// 规定：管理器必须有初始化接口，更新接口
    /// </summary>
    public interface IManager
    {
        /// <summary>
        /// 管理器是否已初始化
        /// </summary>
        bool Initialized { get; }

        /// <summary>
        /// 管理器是否开启中
        /// </summary>
        bool Enabled { get; set; }

        /// <summary>
        /// 调用顺序（从小到大）
        /// </summary>
        int SortOrder { get; }

        /// <summary>
        /// 初始化调用方法
        /// </summary>
        void Initialize();

        /// <summary>
        /// 更新调用方法
        /// </summary>
        void Update();

        /// <summary>
        /// 切换到前台被激活时调用方法
        /// </summary>
        void Activated();

        /// <summary>
        /// 切换到后台被暂停时调用方法
        /// </summary>
        /// <param name="quit">被退出</param>
        void Deactivated(bool quit);
    }
}
