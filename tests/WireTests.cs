/*
 * Packs and unpacks calls with Serializable, reads reply attachments with
 * AttachmentProcessorUtility, checks its progress and cancel reporting, and builds requests with
 * Service, all without a server. The assembly attribute turns off parallel runs for the whole test
 * assembly, which the shared log appender and static client proxy in ConnectionTests, and the
 * global ServiceLocator replaced here, need. Helpers make random TripleDES session keys and pack
 * results the way a reply carries them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using CommonServiceLocator;
using DI.Classes;
using Example;
using GARRALIN.DataInsight.Database.Edx.Configuration;
using Magellan.Client;
using Magellan.Client.localhost;
using Microsoft.Web.Services2;
using Microsoft.Web.Services2.Attachments;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Magellan.Client.Tests
{
    /// <summary>
    /// How a call is packed into attachments and unpacked, without a server.
    /// </summary>
    public class WireTests
    {
        [Fact]
        public void SerializableRoundTripsUnderEachEncryptionAndCompression()
        {
            // The writer gets a provider holding only the public parameters and the reader gets
            // the full pair, so a round trip works only if reading uses the private key.
            RSACryptoServiceProvider keyPair = new RSACryptoServiceProvider();
            RSACryptoServiceProvider publicKey = new RSACryptoServiceProvider();
            publicKey.ImportParameters(keyPair.ExportParameters(false));
            SessionKeyClass sessionKey = NewSessionKey();
            // The 400-character string gives compression something to shrink; "secret" is the text
            // looked for in the written bytes.
            object[] arguments = { "secret", new string('x', 400), 42 };

            // Enum.GetValues covers every encryption and compression member, so new members join
            // the test without changes.
            foreach (EnumEncryptionType encryption in Enum.GetValues(typeof(EnumEncryptionType)))
                foreach (EnumCompressionType compression in Enum.GetValues(typeof(EnumCompressionType)))
                {
                    Serializable sent = new Serializable(encryption, compression, EnumSerializationType.Binary);
                    sent.ac.Arguments = arguments;
                    MemoryStream stream = (MemoryStream)sent.ToStream(publicKey, sessionKey, new Trace(true));
                    if (encryption != EnumEncryptionType.None)
                        Assert.DoesNotContain("secret", Encoding.ASCII.GetString(stream.ToArray()));

                    Serializable received = Serializable.FromStream(stream, keyPair, sessionKey, new Trace(true));
                    Assert.Equal(arguments, received.ac.Arguments);
                    // The compression type must be read back from the stream itself, not assumed
                    // by the reader.
                    Assert.Equal(compression, received.CompressionType);
                }
        }

        [Fact]
        public void SerializableReadWithAnotherSessionKeyDoesNotGiveBackTheCall()
        {
            Serializable sent = new Serializable(EnumEncryptionType.SessionKey, EnumCompressionType.None, EnumSerializationType.Binary);
            sent.ac.Arguments = new object[] { "secret" };
            Stream stream = sent.ToStream(null, NewSessionKey(), new Trace(false));

            // Any exception is accepted; the test only requires that a different key fails instead
            // of giving back the call.
            Assert.ThrowsAny<Exception>(() => Serializable.FromStream(stream, null, NewSessionKey(), new Trace(false)));
        }

        [Fact]
        public void ProcessAttachmentReadsTheFileAfterTheResultAndTheServerTrace()
        {
            SessionKeyClass sessionKey = NewSessionKey();
            byte[] file = { 7, 0, 255, 3 };
            // A stream filled by writing has spare capacity past its length.
            MemoryStream fileStream = new MemoryStream();
            fileStream.Write(file, 0, file.Length);
            // Order matters: the packed result first, the raw file second, the packed server trace
            // third. The exact four-byte check shows that only the written length of the file
            // stream is read.
            AttachmentCollection attachments = new AttachmentCollection
            {
                Packed(new BinaryFileResponse(), sessionKey),
                new Attachment("application/octet-stream", fileStream),
                Packed(new Trace(true) { QueryId = "query-7" }, sessionKey)
            };

            string queryId;
            BinaryFileResponse result = (BinaryFileResponse)AttachmentProcessorUtility.ProcessAttachment(attachments, sessionKey, out queryId);

            Assert.Equal(file, result.BinaryContent);
            Assert.Equal("query-7", queryId);
        }

        [Fact]
        public void ReportProgressReportsUntilCancelled()
        {
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            List<string> reports = new List<string>();
            worker.ProgressChanged += (sender, e) => reports.Add(e.ProgressPercentage + " " + e.UserState);
            DoWorkEventArgs work = new DoWorkEventArgs(null);
            AttachmentProcessorUtility utility = new AttachmentProcessorUtility(worker, work);

            // Before cancellation ReportProgress returns false and passes the caller's text
            // through.
            Assert.False(utility.ReportProgress(10, "Sending"));
            Assert.False(work.Cancel);
            worker.CancelAsync();
            // After CancelAsync it returns true, sets Cancel on the DoWorkEventArgs, and reports
            // "Cancelled" in place of the given text, as the expected "20 Cancelled" shows.
            Assert.True(utility.ReportProgress(20, "Receiving"));
            Assert.True(work.Cancel);
            Assert.Equal(new[] { "10 Sending", "20 Cancelled" }, reports);
        }

        [Fact]
        public void GetWebRequestDisablesKeepAliveOnlyWhenConfigured()
        {
            // Kept in a variable so the test can change a setting after the locator is set; each
            // new request reads the current value.
            ConfigProvider config = new ConfigProvider();
            ServiceLocator.SetLocatorProvider(() => new ConfigLocator(config));
            Uri uri = new Uri("http://localhost:2996/DI.WebService/Service.asmx");

            Assert.True(new OpenService().Request(uri).KeepAlive);
            config.CommonConfig.ProxySettings.DisableKeepAlive = true;
            Assert.False(new OpenService().Request(uri).KeepAlive);
        }

        private static SessionKeyClass NewSessionKey()
        {
            // TripleDES.Create makes a random key and IV, so two calls give different session
            // keys.
            TripleDES des = TripleDES.Create();
            return new SessionKeyClass(des.Key, des.IV);
        }

        private static Attachment Packed(object result, SessionKeyClass sessionKey)
        {
            // Session-key encryption with GZip and binary serialization, as the results in
            // ProcessAttachmentReadsTheFileAfterTheResultAndTheServerTrace are read back.
            Serializable serializable = new Serializable(EnumEncryptionType.SessionKey, EnumCompressionType.GZip, EnumSerializationType.Binary);
            serializable.ac.Result = result;
            return new Attachment("application/octet-stream", serializable.ToStream(null, sessionKey, new Trace(false)));
        }

        /// <summary>
        /// Subclass that exposes the protected GetWebRequest; the cast shows Service wraps each
        /// HTTP request in a SoapWebRequest.
        /// </summary>
        private class OpenService : Service
        {
            public HttpWebRequest Request(Uri uri)
            {
                return ((SoapWebRequest)GetWebRequest(uri)).Request;
            }
        }
    }
}
