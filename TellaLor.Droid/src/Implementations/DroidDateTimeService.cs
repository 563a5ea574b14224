/*
 * Implements IDateTimeService by returning the framework's OLE Automation date double for a
 * DateTime.
 */
using TellaLor.Core;
using System;

namespace TellaLor.Droid.Implementations
{
    public class DroidDateTimeService : IDateTimeService
    {
        public double ToOADate(DateTime datetime)
        {
            return datetime.ToOADate();
        }
    }
}
