/*
 * Exercises the framework's exception helpers. It covers flattening and XML rendering of nested
 * exceptions, the retry mappers that wrap web timeouts in RetryableOperationException, deadlock
 * detection on SqlException, the enumeration retry helper and collecting task faults. The second
 * test finds each Exception type in the framework's exceptions namespace and round-trips it
 * through SerializationLib.Clone. SqlError builds SqlException instances by reflection because the
 * type has no public constructor, which lets the deadlock checks receive a chosen error number.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Data.SqlClient;
using System.Runtime.Serialization;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using cyviRix.Framework.Exceptions;
using cyviRix.Framework.Util;
using Xunit;

namespace Framework.Tests
{
    public class ExceptionTests
    {
        [Fact]
        public void MessagesAndRetryMappingWork()
        {
            var nested = new LoadException("outer", new DeveloperException("inner"));
            // The expected text shows each message in the chain, outer first, with a newline after
            // every one.
            Assert.Equal("outer" + Environment.NewLine + "inner" + Environment.NewLine, ErrorMessage.FullErrorMessage(nested));
            Assert.Equal("inner", ErrorMessage.InnerMostException(nested).Message);
            // The inner exception is rendered as a child exception element, so its message is read
            // at exception/exception/@message.
            var xml = InterfaceXmlExceptions.GetException(nested, null);
            Assert.Equal("inner", xml.SelectSingleNode("exception/exception/@message").Value);
            Assert.Equal("12", InterfaceXmlExceptions.FormatError("12", "bad").DocumentElement.GetAttribute("ErrorNumber"));

            // The web mapper is registered before MapException is called. A timeout nested one
            // level inside a plain Exception is still found and wrapped.
            RetryableOperationExceptionMapper.RegisterMapper(new RetryableWebExceptionMapper());
            var timeout = new WebException("slow", WebExceptionStatus.Timeout);
            var mapped = RetryableOperationExceptionMapper.MapException(new Exception("call failed", timeout));
            Assert.Same(timeout, Assert.IsType<RetryableOperationException>(mapped).InnerException);
            // A connection failure is not retryable, so MapException hands back the very same
            // object instead of wrapping it.
            var refused = new WebException("no", WebExceptionStatus.ConnectFailure);
            Assert.Same(refused, RetryableOperationExceptionMapper.MapException(refused));
            Assert.True(RetryableWebExceptionMapper.IsRetryableException(new Exception("x", timeout)));
            // The SQL mapper rejects the timeout that the web mapper accepted, so retryability is
            // judged per mapper.
            Assert.False(RetryableSqlExceptionMapper.IsRetryableException(timeout));
            // FrontEndSqlDatastore retries a deadlock, not a timeout, which may have saved already
            Assert.True(ExceptionProcessor.IsSqlDeadlock(new Exception("save failed", SqlError(1205))));
            // A bare SqlException with error -2 is not a deadlock, so the check keys on the error
            // number, not on the exception type.
            Assert.False(ExceptionProcessor.IsSqlDeadlock(SqlError(-2)));

            int calls = 0;
            // calls counts the invocations. Only the first one throws, so the retry succeeds on
            // the second call and returns true.
            Assert.True(RetryExceptionUtility.CollectionEnumerationRetry(() => { if (calls++ == 0) throw new InvalidOperationException(); }));
            // With the flag false, a NullReferenceException gives false instead of being thrown.
            Assert.False(RetryExceptionUtility.CollectionEnumerationRetry(() => throw new NullReferenceException(), false));
            // An action that throws InvalidOperationException every time lets the exception escape
            // after the retry.
            Assert.Throws<InvalidOperationException>(() => RetryExceptionUtility.CollectionEnumerationRetry(() => throw new InvalidOperationException()));

            // Waiting on the IAsyncResult handle lets the task fault without Wait rethrowing its
            // AggregateException into the test.
            var failed = Task.Run(() => throw new DeveloperException());
            ((IAsyncResult)failed).AsyncWaitHandle.WaitOne();
            // Only the faulted task adds an inner exception; the completed task adds none.
            Assert.Single(TaskException.GetAggregateException(failed, Task.CompletedTask).InnerExceptions);
        }

        /// <summary>
        /// Builds a SqlException holding one SqlError with the given number, without running any
        /// constructor. The number field is found by its name with leading underscores trimmed, and
        /// the error is added through the collection's non-public Add.
        /// </summary>
        static SqlException SqlError(int number)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.NonPublic;
            var ex = (SqlException)FormatterServices.GetUninitializedObject(typeof(SqlException));
            var error = FormatterServices.GetUninitializedObject(typeof(SqlError));
            typeof(SqlError).GetFields(all).First(f => f.Name.TrimStart('_') == "number").SetValue(error, number);
            typeof(SqlErrorCollection).GetMethod("Add", all).Invoke(ex.Errors, new[] { error });
            return ex;
        }

        [Fact]
        public void EveryExceptionTypeSurvivesBinaryFormatter()
        {
            // GetTypes throws ReflectionTypeLoadException when some types cannot load. In that
            // case the loadable types are taken from e.Types, whose failed entries are null.
            Type[] all;
            // Mono lacks System.DirectoryServices.AccountManagement, so the AD types may fail to load.
            try { all = typeof(DeveloperException).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { all = e.Types.Where(t => t != null).ToArray(); }
            var types = all
                .Where(t => t.Namespace == typeof(DeveloperException).Namespace && typeof(Exception).IsAssignableFrom(t)).ToList();
            // Requiring at least 20 types stops the test from passing when the filter matches
            // nothing.
            Assert.True(types.Count >= 20);
            foreach (var type in types)
            {
                // Picks the shortest constructor whose first parameter is a string. First throws
                // if a type has none, which fails the test.
                var ctor = type.GetConstructors().OrderBy(c => c.GetParameters().Length).First(c => c.GetParameters().FirstOrDefault()?.ParameterType == typeof(string));
                // The string slot gets a message naming the type, value-type parameters get their
                // default instance and reference parameters get null. For example, (string, int)
                // becomes "broken X", 0.
                var args = ctor.GetParameters().Select((p, i) => i == 0 ? "broken " + type.Name : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
                var original = (Exception)ctor.Invoke(args);
                var back = (Exception)SerializationLib.Clone(original);
                Assert.IsType(type, back);
                Assert.Equal(original.Message, back.Message);
                // ToString includes the type name, message and inner exception text, so all of
                // these must survive the clone.
                Assert.Equal(original.ToString(), back.ToString());
            }
            var db = (FailToConnectToDatabaseException)SerializationLib.Clone(new FailToConnectToDatabaseException("db1", "main", new Exception("refused")));
            // The text is built from the first two arguments and the inner message: "db1", "main"
            // and "refused" give the asserted string after cloning.
            Assert.Equal("Failed to connect to db1/main :refused.", db.ErrorMessage);
            Assert.Equal("refused", db.InnerException.Message);
            // the message and the cause reach Exception's own members, which logs and GetBaseException read
            Assert.Equal(db.ErrorMessage, db.Message);
            Assert.Equal("refused", db.GetBaseException().Message);
        }
    }
}
