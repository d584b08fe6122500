/*
 * Defines the exception types that Bond code throws. BondException passes its message and inner
 * exception to Exception and also keeps the message in the protected _message property for
 * subclasses. ApplicationException here is Bond's own subclass, so inside this namespace the
 * unqualified name resolves to it rather than to System.ApplicationException.
 * SchemaValidateException takes only a message.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Microsoft.Bond
{
    // this matches c++ bond .hpp code for exceptions at the moment
    [Serializable]
    [SuppressMessage(
        "StyleCop.CSharp.OrderingRules",
        "SA1201:ElementsMustAppearInTheCorrectOrder",
        Justification = "We want the constructors to match the base class.")]
    [SuppressMessage(
        "StyleCop.CSharp.NamingRules",
        "SA1304:NonPrivateReadonlyFieldsMustBeginWithUpperCaseLetter",
        Justification = "This code matches C++, which uses lower-case.")]
    public class BondException : Exception
    {
        protected string _message { get; set; }

        /// <summary>
        /// This parameterless form leaves _message null; being protected, it is reachable only
        /// through subclasses such as ApplicationException().
        /// </summary>
        protected BondException()
        {
        }

        public BondException(string message)
            : this(message, (Exception)null)
        {
        }

        public BondException(string message, Exception exception)
            : base(message, exception)
        {
            _message = message;
        }
    }

    [Serializable]
    public class ApplicationException : BondException
    {
        public ApplicationException()
            : base()
        {
        }

        public ApplicationException(string message)
            : base(message)
        {
        }

        public ApplicationException(string message, Exception exception)
            : base(message, exception)
        {
        }
    }

    [Serializable]
    public class SchemaValidateException : BondException
    {
        public SchemaValidateException(string message)
            : base(message)
        {
        }
    }
}
