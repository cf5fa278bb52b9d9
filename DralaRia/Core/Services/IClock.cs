/*
 * Supplies the current time in UTC through one read-only property.
 */
using System;

namespace DralaRia.Core.Services
{
    public interface IClock
    {
        DateTime UtcNow { get; }
    }
}
