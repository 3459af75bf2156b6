namespace UC_Storage
{
    /// <summary>
    /// 数据中心用于共享数据
    /// </summary>
    public static class DataCenter
    {
        /// <summary>
        /// 由组件管理器创建时赋值
        /// </summary>
        public static ComponentLoader componentLoader;

 

        /// <summary>
        /// Set on first MapToContent and kept for later calls.
        /// </summary>
        public static UserControl1 myUc1;
        /// <summary>
        /// 组件名称用于连接设置分类和组件配置
        /// </summary>
        public static string ComponentName = "Storage";
    }
}
