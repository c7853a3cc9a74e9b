namespace NationalInstruments.Cvi.VS2008
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    internal class CviException : ApplicationException
    {
        private string _details;
        private string _stackTrace;

        public CviException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// The stack trace is read here, before the exception is thrown, so it is usually empty at
        /// this point; the override below then gives the trace of the throw.
        /// </summary>
        public CviException(string errorMessage) : base(errorMessage)
        {
            _stackTrace = base.StackTrace;
            _details = Resources.NoMoreInformation;
        }

        public CviException(string errorMessage, string details) : base(errorMessage)
        {
            _details = details;
            _stackTrace = base.StackTrace;
        }

        /// <summary>
        /// Takes the inner exception's message as the details and its stack trace as this
        /// exception's trace, so callers see where the original failure happened.
        /// </summary>
        public CviException(string errorMessage, Exception exception) : base(errorMessage, exception)
        {
            _details = exception.Message;
            _stackTrace = exception.StackTrace;
        }

        public CviException(string errorMessage, string details, Exception exception) : base(errorMessage, exception)
        {
            _details = details;
            _stackTrace = exception.StackTrace;
        }

        /// <summary>
        /// Returns the captured trace rather than the runtime's own, so wrapping keeps the inner
        /// exception's stack trace; with none captured, the runtime's own.
        /// </summary>
        public override string StackTrace
        {
            get { return String.IsNullOrEmpty(_stackTrace) ? base.StackTrace : _stackTrace; }
        }

        public string Details
        {
            get { return _details; }
            set { _details = value; }
        }
    }
}
