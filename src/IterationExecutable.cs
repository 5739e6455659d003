/*
 * Runs an external program with the configured path and arguments, with no window and with its
 * standard output redirected, and turns that output into an IterationExecutableResponse. Start
 * creates the process and an in-memory buffer. WaitForExit copies standard output into the buffer
 * and waits up to the timeout; on exit it parses the buffer and releases both. Kill ends the
 * process and releases both. These three calls take one mutex, so they run one at a time, while
 * KillForce does not take it. With an empty path Start does nothing, HasExited reports true and
 * WaitForExit returns true at once.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using Agilent.B1500.InterOpModels;

namespace Agilent.B1500.Test.Bench
{
[XmlRootAttribute("IterationExecutable",
        Namespace = "Agilent.B1500.Test.Bench")]
public class IterationExecutable : AutoMarshalByRefObject,
        ServiceInterface.IIterationExecutable, ICloneable
{
    public IterationExecutable()
    {
        path = string.Empty;
        arguments = string.Empty;

        mutex = new Mutex();
        process = null;
        stream = null;
    }

    protected IterationExecutable(IterationExecutable x)
    {
        path = x.path;
        arguments = x.arguments;

        // Each copy gets its own mutex and no running process, so clones share only path and
        // arguments.
        mutex = new Mutex();
        process = null;
        stream = null;
    }

    public string Path
    {
        get
        {
            return path;
        }
        set
        {
            // Null becomes empty and surrounding whitespace is dropped, so "  run.exe " is stored
            // as "run.exe"; an empty path makes Start a no-op.
            path = value == null ? string.Empty : value.Trim();
        }
    }

    public string Arguments
    {
        get
        {
            return arguments;
        }
        set
        {
            arguments = value == null ? string.Empty : value.Trim();
        }
    }

    public bool HasExited
    {
        get
        {
            // Also true when no process was started, or after WaitForExit or Kill has released it.
            return (process == null || process.HasExited);
        }
    }

    public IterationExecutable Clone()
    {
        return new IterationExecutable(this);
    }

    object ICloneable.Clone()
    {
        return Clone();
    }

    public void Start()
    {
        mutex.WaitOne();
        try
        {
            if (path.Length == 0)
            {
                return;
            }
            process = new Process();
            stream = new MemoryStream();
            try
            {
                // If setup or start throws a SystemException, the buffer and process are released
                // and the fields cleared before the error is rethrown wrapped with the path, which
                // leaves the object as if Start had not run.
                process.StartInfo = CreateProcessStartInfo();
                process.Start();
            }
            catch (SystemException exception)
            {
                stream.Close();
                process.Close();
                stream = null;
                process = null;

                throw new ServiceInterface
                        .IterationExecutableInvocationException(path, exception);
            }
        }
        finally
        {
            mutex.ReleaseMutex();
        }
    }

    public void Kill()
    {
        mutex.WaitOne();
        try
        {
            if(process == null)
            {
                return;
            }
            try
            {
                // Any exception from Kill, such as when the process has already ended, is ignored;
                // the finally block releases the buffer and process either way.
                process.Kill();
            }
            catch
            {
                // do nothing here
            }
            finally
            {
                stream.Close();
                process.Close();
                stream = null;
                process = null;
            }
        }
        finally
        {
            mutex.ReleaseMutex();
        }
    }

    public void KillForce()
    {
        // use in emergency only
        // Read once, because WaitForExit or Kill may close and clear the process meanwhile; a
        // process closed or gone by then needs no kill.
        Process target = process;
        if (target != null)
        {
            try
            {
                target.Kill();
            }
            catch (InvalidOperationException)
            {
            }
        }
    }

    public bool WaitForExit(int timeout,
            ref IterationExecutableResponse response)
    {
        mutex.WaitOne();
        try
        {
            if (process == null)
            {
                // With no process there is nothing to wait for, and response keeps the value the
                // caller passed in.
                return true;
            }
            // Read blocks until output arrives and returns 0 only once the child closes its
            // standard output, so this call returns only then and the timeout applies after it.
            FeedStdOut();
            if (process.WaitForExit(timeout))
            {
                // Collect anything left after exit, then rewind so the parser reads the buffer
                // from its start.
                FeedStdOut();
                stream.Position = 0;
                response = new IterationExecutableResponse(new StreamReader(stream));
                stream.Close();
                process.Close();
                stream = null;
                process = null;
                return true;
            }
            // On timeout the process and buffer stay in place, so a later WaitForExit can keep
            // waiting or Kill can end it.
            response = IterationExecutableResponse.Empty;
            return false;
        }
        finally
        {
            mutex.ReleaseMutex();
        }
    }

    private ProcessStartInfo CreateProcessStartInfo()
    {
        ProcessStartInfo info = new ProcessStartInfo();
        info.FileName = path;
        info.Arguments = arguments;
        info.CreateNoWindow = true;
        info.UseShellExecute = false;
        info.RedirectStandardOutput = true;
        // UseShellExecute must be false for output redirection, and CreateNoWindow keeps the
        // console hidden.
        return info;
    }

    private void FeedStdOut()
    {
        if (process == null || stream == null)
        {
            return;
        }
        // Output is read in chunks of up to 4096 characters and appended to the buffer through a
        // writer that is flushed after each chunk.
        char[] buffer = new char[4096];
        int length = 0;
        while ((length
                = process.StandardOutput.Read(buffer, 0, buffer.Length)) > 0)
        {
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(buffer, 0, length);
            writer.Flush();
        }
    }

    private string path;
    private string arguments;
    private Mutex mutex;
    private Process process;
    private MemoryStream stream;
}

}
