/*
 * Lists the three outcomes an update can report.
 */
namespace DrameVo;

public enum UpdateResult
{
    Successful,
    Failed,
    Canceled
}
