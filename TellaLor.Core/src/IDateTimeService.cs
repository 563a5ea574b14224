/*
 * Declares conversion of a DateTime to its OLE Automation date, a double.
 */
using System;

namespace TellaLor.Core
{
    public interface IDateTimeService
    {
        double ToOADate(DateTime datetime);
    }
}
