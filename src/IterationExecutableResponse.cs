/*
 * Parses the XML a child program prints into a breaking flag and a target string; anything not
 * found keeps its default of false, an empty string or no exception. Parsing skips ahead to the
 * first Response element and then hands every later element to ReadParameter. ReadParameter reads
 * Break as a boolean and Target as raw inner XML, and ignores other names. An XmlException ends
 * parsing and is stored rather than thrown, so values read before the error remain. Empty is a
 * shared instance that holds only the defaults.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.IO;

namespace Agilent.B1500.Test.Bench
{

/// <summary>
/// Process stdout class. IterationExecutable process is  
/// supposed to print an xml message.
/// </summary>
public class IterationExecutableResponse
{
    static IterationExecutableResponse()
    {
        Empty = new IterationExecutableResponse();
    }

    public IterationExecutableResponse(StreamReader reader)
            : this()
    {
        Throw.ForNull(reader);
        try
        {
            XmlTextReader xmlReader = new XmlTextReader(reader);
            // With no resolver, external entities and DTD references are not fetched while
            // reading.
            xmlReader.XmlResolver = null;
            ReadResponse(xmlReader);
        }
        catch (XmlException exception)
        {
            xmlException = exception;
        }
    }

    private IterationExecutableResponse()
    {
        breaking = false;
        target = string.Empty;
        xmlException = null;
    }

    public bool Breaking
    {
        get { return breaking; }
    }

    public string Target
    {
        get { return target; }
    }

    public XmlException XmlException
    {
        get { return xmlException; }
    }

    private void ReadResponse(XmlTextReader reader)
    {
        while (reader.Read())
        {
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    // Elements before Response are skipped; once it is found, ReadParameters
                    // consumes the rest of the document.
                    if (reader.Name == TagTraits.Response.Name)
                    {
                        ReadParameters(reader);
                    }
                    break;
                case XmlNodeType.None:
                    return;
            }
        }
    }

    private void ReadParameters(XmlTextReader reader)
    {
        while (reader.Read())
        {
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    ReadParameter(reader);
                    break;
                case XmlNodeType.None:
                    return;
            }
        }
    }

    private void ReadParameter(XmlTextReader reader)
    {
        if (reader.Name == TagTraits.Response.Break.Name)
        {
            try
            {
                // bool.Parse accepts true or false in any letter case with surrounding whitespace,
                // so <Break> True </Break> sets breaking; other text leaves it unchanged.
                breaking = bool.Parse(reader.ReadString());
            }
            catch (FormatException)
            {
            }
        }
        else if (reader.Name == TagTraits.Response.Target.Name)
        {
            // Inner markup is kept as text, so <Target>a<b/></Target> gives "a<b/>".
            target = reader.ReadInnerXml();
            // ReadInnerXml has already moved to the next node, which the caller's Read would skip.
            if (reader.NodeType == XmlNodeType.Element)
            {
                ReadParameter(reader);
            }
        }
    }

    public class TagTraits
    {
        public TagTraits()
        {
        }

        public class Response
        {
            public Response()
            {
            }

            public const string Name = "Response";

            public class Break
            {
                public Break()
                {
                }

                public const string Name = "Break";
            }

            public class Target
            {
                public Target()
                {
                }

                public const string Name = "Target";
            }
        }
    }

    public static readonly IterationExecutableResponse Empty;

    private bool breaking;
    private string target;
    private XmlException xmlException;
}

}
