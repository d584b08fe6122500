/*
 * Returns every declared value of an enum as a typed sequence; the generic constraint cannot
 * demand an enum, so Preconditions checks it at run time.
 */
using Microsoft.Applications.Telemetry.External;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Applications.Telemetry.Metrics.Core
{
    internal static class EnumHelper
    {
        internal static IEnumerable<T> GetAllValues<T>() where T : struct, IConvertible
        {
            Type type = typeof(T);
            Preconditions.IsTrue(type.IsEnum, "T must be an enumerated type");
            return Enum.GetValues(type).Cast<T>();
        }
    }
}
