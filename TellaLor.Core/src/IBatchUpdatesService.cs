/*
 * Declares batching of an action under a key, with a default 150-millisecond update window.
 */
using System;
using System.Threading.Tasks;

namespace TellaLor.Core
{
    public interface IBatchUpdatesService
    {
        Task BatchUpdates(object key, Action func, int updateWindow = 150);
    }
}
