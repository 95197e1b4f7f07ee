/*
 * Exit codes for the console commands, where zero means success.
 */
namespace WexInstallerConsole
{
    public enum ResultCode
    {
        Success = 0,
        BadCommandLine = 1,
        Error = 2,
        MSIError = 3,
        ConfigError = 4
    }
}
