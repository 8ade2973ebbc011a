/*
 * Declares a sealed class that holds one private static ILog reference.
 */
using DorbeVex.Common.Logging;

public sealed class LogHolder
{
  private static ILog log;
}
