/*
 * Declares an exception for failed web service or HTTP calls that carries an IsRetriable flag
 * telling callers whether trying again may help, plus a pair of email service exceptions in which
 * the not-set-up case derives from the general one.
 */
using System;
using System.Runtime.Serialization;

namespace cyviRix.Framework.Exceptions
{
   /// <summary>
   /// This exception is thrown when an error occurs during a web service or HTTP call
   /// </summary>
   [ Serializable ]
   public class DirectMessageException : DeveloperException
   {
      public DirectMessageException()
         : base("Developer: The method or operation is not implemented.")
      {
          IsRetriable = false;
      }

      public DirectMessageException(string message) : base(message)
      {
          IsRetriable = false;
      }

      public DirectMessageException(string message, Exception innerException) : base(message, innerException)
      {
          IsRetriable = false;
      }

       /// <summary>
       /// Only this constructor and the next can mark the error retriable; all the others set
       /// false.
       /// </summary>
       public DirectMessageException(string message, bool retriable)
           : base(message)
      {
          IsRetriable = retriable;
      }

      public DirectMessageException(string message, Exception innerException, bool retriable)
          : base(message, innerException)
      {
          IsRetriable = retriable;
      }

       /// <summary>
       /// The flag is not read from the serialization data, so a deserialized instance reports
       /// false.
       /// </summary>
       protected DirectMessageException( SerializationInfo info, StreamingContext context ) : base( info, context )
       {
           IsRetriable = false;
       }

       /// <summary>
       /// The private setter fixes the flag once construction finishes.
       /// </summary>
       public bool IsRetriable { get; private set; }
   }

   /// <summary>
   /// General email sending failure; catching it also catches the not-set-up subtype.
   /// </summary>
   [Serializable]
   public class EmailServiceException : System.ApplicationException
   {
       public EmailServiceException(string message) : base(message) { }
       public EmailServiceException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt) : base(info, ctxt) { } 
   }

   /// <summary>
   /// Thrown when email sending is attempted but email preferences are not setup.
   /// </summary>
   [Serializable]
   public class EmailServiceNotSetupException : EmailServiceException
   {
       public EmailServiceNotSetupException(string message) : base(message)          { }
       public EmailServiceNotSetupException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt) : base(info, ctxt) { } 
   }
}
