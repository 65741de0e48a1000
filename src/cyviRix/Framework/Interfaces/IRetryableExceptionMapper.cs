/*
 * Maps exceptions of the HandledException type to another exception.
 */
using System;

namespace cyviRix.Framework.Interfaces
{
    public interface IRetryableExceptionMapper
    {
        Type HandledException { get; }
        Exception MapException(Exception exception);
    }
}
