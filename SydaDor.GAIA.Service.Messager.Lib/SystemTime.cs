/*
 * A replaceable clock delegate; ParserTaskHandler stamps LastRunOn with it.
 */
using System;

namespace SydaDor.GAIA.Service.Messager.Lib
{
    /// <summary>
    ///     所有规则读取的时钟；测试可以替换它
    /// </summary>
    public static class SystemTime
    {
        public static Func<DateTime> Now = () => DateTime.Now;
    }
}
