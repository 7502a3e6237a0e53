/*
 * Carries an action name together with a cached attribution item, and defines the set of action
 * strings that an Action value can be compared against, such as copying a citation.
 */
using Serilog.Core;
using Serilog;
using System;

namespace SourceFileAttribution
{
	public class WebView2Message
	{
		public string Action { get; set; }

		public CachedSourceFileAttributionItem Data { get; set; }

		public static string CopyCitationToClipboard = "copyCitation";
		public static string OpenURLInBrowser = "openInBrowser";
		public static string ViewFilingURL = "viewFile";
		public static string ContactSupport = "contactSupport";
		public static string ViewBamSec = "viewBamSec";
		public static string ShowLearnMoreLink = "showLearnMoreLink";
	}
}
