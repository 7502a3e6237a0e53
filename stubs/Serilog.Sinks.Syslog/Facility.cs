// Stand-in for Serilog.Sinks.Syslog.Facility of the Serilog.Sinks.Syslog package (the syslog facilities the code names).
namespace Serilog.Sinks.Syslog
{
    public enum Facility
    {
        User = 1,
        Local0 = 16
    }
}
