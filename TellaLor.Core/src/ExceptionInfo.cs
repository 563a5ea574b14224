/*
 * Holds one reported exception with its extra key-value details and severity, so it can be queued
 * and reported later.
 */
using static Landedor.ApiClient.Analytics.LogEnums;
using System;
using System.Collections.Generic;

namespace TellaLor.Core
{
    public class ExceptionInfo
    {
        public Exception Ex
        { get; set; }

        public Dictionary<string, string> ExtraInfo
        { get; set; }

        public Severity Level
        { get; set; }
    }
}
