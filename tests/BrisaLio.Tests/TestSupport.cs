using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// One test at a time (the logs sit in the working folder), on no xunit synchronization context.
[assembly: CollectionBehavior(DisableTestParallelization = true, MaxParallelThreads = -1)]

namespace BrisaLio.Tests
{
    /// <summary>An HTTP server on 127.0.0.1 that serves one file to GET as a static file server does,
    /// with or without its Content-Length, honouring "Range: bytes=N-" with 206; other methods get 405.</summary>
    sealed class TestServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port, so tests never clash over one; Url reads back the
        /// port actually bound.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly byte[] content;
        readonly bool withLength;

        public TestServer(byte[] content, bool withLength = true)
        {
            this.content = content;
            this.withLength = withLength;
            listener.Start();
            // A background thread, so a listener left running never keeps the test process alive.
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public string Url { get { return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/1.0.0.1.zip"; } }

        void Accept()
        {
            // Dispose stops the listener, which makes AcceptTcpClient throw; the catches below end
            // this loop quietly.
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    // Reads only the request head, up to the blank line; a GET here carries no
                    // body.
                    string head = ReadUntil(stream, "\r\n\r\n");
                    if (!head.StartsWith("GET "))
                    {
                        byte[] refused = Encoding.ASCII.GetBytes("HTTP/1.1 405 Method Not Allowed\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        stream.Write(refused, 0, refused.Length);
                        return;
                    }
                    // Only the open-ended form "bytes=N-" is recognised; any other Range header is
                    // served whole with 200.
                    Match range = Regex.Match(head, @"Range: bytes=(\d+)-", RegexOptions.IgnoreCase);
                    int start = range.Success ? int.Parse(range.Groups[1].Value) : 0;
                    // Without Content-Length the body ends only when the connection closes, so the
                    // client must read to end of stream.
                    byte[] header = Encoding.ASCII.GetBytes("HTTP/1.1 " + (range.Success ? "206 Partial Content" : "200 OK")
                        + (withLength ? "\r\nContent-Length: " + (content.Length - start) : "") + "\r\nConnection: close\r\n\r\n");
                    stream.Write(header, 0, header.Length);
                    // For example, "Range: bytes=150000-" on 200000 bytes sends the last 50000
                    // bytes with Content-Length 50000.
                    stream.Write(content, start, content.Length - start);
                }
                catch (IOException)
                {
                    // the client closed the connection once it had its block
                }
            }
        }

        static string ReadUntil(Stream stream, string end)
        {
            StringBuilder text = new StringBuilder();
            int b;
            // Each byte becomes one char. Stops at end of stream too, returning whatever head
            // arrived.
            while (!text.ToString().EndsWith(end) && (b = stream.ReadByte()) >= 0)
            {
                text.Append((char)b);
            }
            return text.ToString();
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }

    static class Wait
    {
        public static readonly TimeSpan Bound = TimeSpan.FromSeconds(60);

        /// <summary>Waits while the job's state is one of the running ones; returns the state it ends in.</summary>
        public static T ForEnd<T>(Func<T> state, params T[] running)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // After Bound it returns even a running state, leaving the caller's assertion to fail
            // instead of hanging.
            while (Array.IndexOf(running, state()) >= 0 && watch.Elapsed < Bound)
            {
                Thread.Sleep(20);
            }
            return state();
        }

        /// <summary>Reads the file once its writer has closed it.</summary>
        public static byte[] ReadWhenClosed(string path)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    // An IOException here means the writer still holds the file; once Bound has
                    // passed the filter is false and the exception propagates.
                    return File.ReadAllBytes(path);
                }
                catch (IOException) when (watch.Elapsed < Bound)
                {
                    Thread.Sleep(20);
                }
            }
        }
    }

    /// <summary>A folder of its own for each test.</summary>
    public abstract class FolderTest : IDisposable
    {
        /// <summary>
        /// Format "N" gives 32 hex digits with no hyphens, so each test gets a distinct folder.
        /// </summary>
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "brisalio-" + Guid.NewGuid().ToString("N"));

        protected FolderTest()
        {
            Directory.CreateDirectory(Root);
        }

        /// <summary>A program folder holding Prog.exe (a built assembly, so it has a file version) and data.txt.</summary>
        protected string NewProgramFolder()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Root, "Prog")).FullName;
            // The backup name asserted in WorkerTests expects this assembly's file version,
            // 1.0.0.0.
            File.Copy(typeof(WebDownload.MultiThreadZip).Assembly.Location, Path.Combine(folder, "Prog.exe"));
            File.WriteAllText(Path.Combine(folder, "data.txt"), "old");
            return folder;
        }

        /// <summary>An update zip, Root/Prog.zip: its root folder Prog/ first, then each file holding "new " and its name.</summary>
        protected string NewUpdateZip(params string[] names)
        {
            string update = Path.Combine(Root, "Prog.zip");
            using (ZipArchive archive = ZipFile.Open(update, ZipArchiveMode.Create))
            {
                // The trailing slash makes this a directory entry, so the archive's first entry is
                // the root folder.
                archive.CreateEntry("Prog/");
                foreach (string name in names)
                {
                    using (StreamWriter writer = new StreamWriter(archive.CreateEntry("Prog/" + name).Open()))
                    {
                        writer.Write("new " + name);
                    }
                }
            }
            return update;
        }

        protected static byte[] RandomBytes(int count)
        {
            byte[] bytes = new byte[count];
            // Seeding with count gives the same bytes for the same size on every run.
            new Random(count).NextBytes(bytes);
            return bytes;
        }

        public void Dispose()
        {
            // Recursive delete removes the downloads, zips and backups a test leaves behind.
            Directory.Delete(Root, true);
        }
    }
}
