/*
 * Abstracts reading the current UTC time behind one method that implementations supply.
 */
using System;

namespace SEESpKitSrServerImpl.Helpers
{
    public interface ITimeProvider
    {
        DateTime GetCurrentTimeUtc();
    }
}
