// Stand-in for the host program's logging service: log records are written to the standard error stream.
using Agilent.B1500.Logging.ServiceInterface;
using Agilent.B1500.Nls;

namespace Agilent.B1500.Logging
{
    public class LoggingServiceProvider
    {
        public ILogWriter CreateLogWriter()
        {
            return new LogWriter();
        }

        private class LogWriter : ILogWriter
        {
            public void Write(LogRecord record)
            {
                System.Console.Error.WriteLine(record);
            }

            public void Close()
            {
                System.Console.Error.Flush();
            }
        }
    }
}

namespace Agilent.B1500.Logging.ServiceInterface
{
    public interface ILogWriter
    {
        void Write(LogRecord record);
        void Close();
    }

    public class LogRecord
    {
        public LogRecord(string text)
        {
            Text = text;
        }

        public LogRecord(NlsMessage message) : this(message == null ? null : message.Text)
        {
        }

        public LogRecord(NlsMessage message, string detail)
            : this((message == null ? null : message.Text) + System.Environment.NewLine + detail)
        {
        }

        public string Text { get; private set; }

        public override string ToString()
        {
            return Text ?? "";
        }
    }
}
