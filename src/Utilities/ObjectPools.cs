/*
 * Keeps one shared pool of up to 512 StringBuilders, each starting at 256 characters; the Return
 * extension clears a builder and hands it back, ignoring null.
 */
using Microsoft.Extensions.ObjectPool;
using System.Text;

namespace Dalrotix.Common.Utilities;

public static class ObjectPools
{
    public static readonly ObjectPool<StringBuilder> StringBuilderPool = new DefaultObjectPool<StringBuilder>(
        new StringBuilderPooledObjectPolicy
        {
            InitialCapacity = 256,           // Starting capacity for each StringBuilder
            MaximumRetainedCapacity = 8192   // Prevent retaining very large buffers (8KB max)
        },
        512 // Max number of objects in pool
    );

    public static void Return(this StringBuilder builder)
    {
        if (builder != null)
        {
            // Clearing first keeps old text out of the builder the next caller rents.
            builder.Clear();
            StringBuilderPool.Return(builder);
        }
    }
}
