/*
 * Debounces work per key. Each call cancels any pending call for the same key, waits updateWindow
 * milliseconds, then runs func only if it was not itself cancelled in the meantime. With the
 * default of 150, calls at 0 and 100 ms run func once, at 250 ms.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TellaLor.Core
{
    public class BatchUpdatesService : IBatchUpdatesService
    {
        private Dictionary<object, CancellationTokenSource> Batches = new Dictionary<object, CancellationTokenSource>();

        public async Task BatchUpdates(object key, Action func, int updateWindow = 150)
        {
            if (Batches.ContainsKey(key))
            {
                Batches[key].Cancel();
                Batches[key].Dispose();
                Batches.Remove(key);
            }

            var token_source = new CancellationTokenSource();
            Batches.Add(key, token_source);

            CancellationToken token = token_source.Token;
            // The token is not passed to Delay, so a superseded call still waits out its full
            // window before skipping func.
            await Task.Delay(updateWindow);

            if(!token.IsCancellationRequested)
            {
                func();
                Batches[key].Dispose();
                Batches.Remove(key);
            }
        }
    }
}
