/*
 * Declares two classes that have no members, so neither holds data.
 */
namespace NVMeCraft.Hardware
{
    public class CommandHistory
    {
    }

    public class QueueMemChunk
    {
    }
}
