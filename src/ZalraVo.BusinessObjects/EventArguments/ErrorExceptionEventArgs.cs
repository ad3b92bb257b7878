/*
 * Event data for an error, holding a message and an optional exception. The three constructors
 * cover a message only, an exception only, or both.
 */
using System;

namespace ZalraVo.BusinessObjects.EventArguments
{
    public class ErrorExceptionEventArgs : EventArgs
    {
        private readonly string _errorMessage;
        private readonly Exception _errorException;

        /// <summary>
        /// ErrorException stays null here, so handlers must check it before use.
        /// </summary>
        public ErrorExceptionEventArgs(string errorMessage)
        {
            _errorMessage = errorMessage;
            _errorException = null;
        }

        /// <summary>
        /// Takes the message from the exception, so a null errorException throws
        /// NullReferenceException here.
        /// </summary>
        public ErrorExceptionEventArgs(Exception errorException)
        {
            _errorMessage = errorException.Message;
            _errorException = errorException;
        }

        public ErrorExceptionEventArgs(string errorMessage, Exception errorException)
        {
            _errorMessage = errorMessage;
            _errorException = errorException;
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
        }

        public Exception ErrorException
        {
            get { return _errorException; }
        }
    }
}
