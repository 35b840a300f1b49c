/*
 * Runs a single XSLT transform with Saxon and returns the serialized output as an in-memory stream
 * rewound to its start. The input and the stylesheet are passed either as URIs or as streams. Each
 * call creates its own Processor, so no compiled stylesheets or documents are shared between
 * calls.
 */
using Saxon.Api;
using System;
using System.IO;

namespace CDACommon.Validation.Validators
{
    internal static class XSLTransform
    {


        public static Stream Transform(Uri xmluri, Uri xsluri, Uri baseUri)
        {
            Processor p = new Processor();

            var builder = p.NewDocumentBuilder();
            builder.BaseUri = baseUri;

            var xmlDoc = p.NewDocumentBuilder().Build(xmluri);
            var compiler = p.NewXsltCompiler();
            compiler.BaseUri = baseUri;
            XsltTransformer transformer = compiler.Compile(xsluri).Load();
            // Any recorded compile error aborts with a generic exception, without the Saxon error
            // details.
            if (compiler.ErrorList.Count > 0)
            {
                throw new Exception("Exception loading xsl");
            }
            transformer.InitialContextNode = xmlDoc;

            Serializer serializer = p.NewSerializer();

            var stream = new MemoryStream();
            serializer.SetOutputStream(stream);

            transformer.Run(serializer);

            // The stream is rewound so the caller can read it at once, or pass it straight to
            // another Transform as input or stylesheet.
            stream.Position = 0;
            return stream;
        }

        public static Stream Transform(Stream xmlstream, Stream xslstream, Uri baseUri)
        {
            Processor p = new Processor();

            var builder = p.NewDocumentBuilder();
            builder.BaseUri = baseUri;

            // The builder's base URI lets relative references in the input document resolve
            // against the same folder as the stylesheet.
            var xmlDoc = builder.Build(xmlstream);
            var compiler = p.NewXsltCompiler();
            compiler.BaseUri = baseUri;
            XsltTransformer transformer = compiler.Compile(xslstream).Load();
            if (compiler.ErrorList.Count > 0)
            {
                throw new Exception("Exception loading xsl");
            }
            transformer.InitialContextNode = xmlDoc;

            Serializer serializer = p.NewSerializer();

            var stream = new MemoryStream();
            serializer.SetOutputStream(stream);

            transformer.Run(serializer);

            stream.Position = 0;
            return stream;
        }
    }
}
