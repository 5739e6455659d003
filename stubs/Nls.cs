// Stand-in for the host program's national-language message library: plain messages and the exception base.
using System;

namespace Agilent.B1500.Nls
{
    public class NlsMessage
    {
        public NlsMessage(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public override string ToString()
        {
            return Text ?? "";
        }
    }

    public class NlsException : Exception
    {
        private readonly NlsMessage nlsMessage;

        public NlsException()
        {
            nlsMessage = new NlsMessage(Message);
        }

        public NlsException(string message) : this(message, null)
        {
        }

        public NlsException(string message, Exception innerException) : base(message, innerException)
        {
            nlsMessage = new NlsMessage(message);
        }

        public NlsException(NlsMessage message, Exception innerException = null)
            : base(message == null ? null : message.Text, innerException)
        {
            nlsMessage = message;
        }

        public NlsMessage NlsMessage
        {
            get { return nlsMessage; }
        }
    }
}

namespace Agilent.B1500.NlsModels
{
    public sealed class NlsModelsPlaceholder
    {
    }
}
