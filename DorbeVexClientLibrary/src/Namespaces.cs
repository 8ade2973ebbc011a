// Namespaces that the callers import and use nothing from; each type here only makes its namespace exist.
namespace DorbeVex.Client.Library.Core.File
{
    public static class FileNamespace
    {
    }
}

namespace DorbeVex.Client.Library.Core.Schedule
{
    public static class ScheduleNamespace
    {
    }
}

namespace DorbeVex.SysUtil
{
    public static class SysUtilNamespace
    {
    }
}

namespace DorbeVex.Client.Library.Recovery
{
    public static class RecoveryNamespace
    {
    }
}

namespace DorbeVex.Common.Command
{
    public static class CommandNamespace
    {
    }
}
