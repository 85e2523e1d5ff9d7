/*
 * One string constant; being a const, its value is compiled into each caller, so changing it means
 * rebuilding those callers.
 */
namespace SydaDor.GAIA.Service.Messager.Lib
{
    public static class Constants
    {
        /// <summary>
        ///     日志的应用模块名
        /// </summary>
        public const string LogAppModule = "SydaDor.GAIA.Service.Messager";
    }
}
