/*
 * Rewrites one URL string by two fixed text rules and returns any other input unchanged.
 */
using System;
namespace TellaLor.Core {

	public class UrlCleaner : IUrlCleaner {
		public UrlCleaner () {
		}

		public string Clean (string dirtyUrl) {
			//Time for hack of the week!
			if(dirtyUrl.StartsWith("https://runkeeper.comhttp//", StringComparison.OrdinalIgnoreCase)){
				return "http://" + dirtyUrl.Substring("https://runkeeper.comhttp//".Length);
			}
			if(dirtyUrl.Contains("images/avatar")){
				return dirtyUrl.Replace("?size=large",string.Empty);
			}
			return dirtyUrl;
		}
	}
}
