namespace SydaDor.GAIA.Service.Messager.Lib
{
    public static class MessagerConst
    {
        /// <summary>
        ///     一封邮件最多尝试的次数
        /// </summary>
        public const int MaxRunTimes = 3;
        /// <summary>
        ///     每次从数据库读取的最多邮件数
        /// </summary>
        public const int SyncDbTaskNum = 100;
        /// <summary>
        ///     两次读取数据库的间隔（毫秒）
        /// </summary>
        public const int SyncDbInterval = 3000;
        /// <summary>
        ///     失败后再次尝试前等待的分钟数
        /// </summary>
        public const int ErrorIntervalMinute = 1;
    }
}
