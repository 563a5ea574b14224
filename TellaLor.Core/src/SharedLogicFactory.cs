/*
 * Returns the first registered shared-logic object of the requested type, or the type's default
 * when the list is null or nothing matches.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System;
using Akavache;
using System.Reactive.Linq;
using Plugin.Connectivity;

namespace TellaLor.Core
{
	public class SharedLogicFactory : ISharedLogicFactory
	{
        private IEnumerable<Lazy<ISharedLogic>> logicList;

        public SharedLogicFactory(IEnumerable<Lazy<ISharedLogic>> logicList)
        {
            this.logicList = logicList;
        }

        public T GetSharedLogic<T>()
        {
            if (logicList != null)
            {
                foreach (var logic in logicList)
                {
                    // Each type test creates that Lazy's value, so every entry before the match
                    // also gets constructed.
                    if (logic.Value is T)
                        return (T)logic.Value;
                }
            }

            return default(T);
        }
	}
}
