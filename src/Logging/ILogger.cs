/*
 * Declares a logging abstraction: a Configure step plus Debug, Error and Fatal calls. Each call
 * takes a message template with positional property values, and each has an overload that takes an
 * exception as well.
 */
using System;

namespace Dalrotix.Common.Logging
{
    public interface ILogger
    {
        void Configure();

        void Debug(string messageTemplate, params object[] propertyValues);

        void Debug(Exception exception, string messageTemplate, params object[] propertyValues);

        void Error(string messageTemplate, params object[] propertyValues);

        void Error(Exception exception, string messageTemplate, params object[] propertyValues);

        void Fatal(string messageTemplate, params object[] propertyValues);

        void Fatal(Exception exception, string messageTemplate, params object[] propertyValues);
    }
}
