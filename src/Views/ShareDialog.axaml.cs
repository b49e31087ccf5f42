/*
 * Shares one file over plain HTTP while the dialog is open. The constructor starts a listener on a
 * system-chosen port, builds a URL from a local IPv4 address, that port and the escaped file name,
 * and renders the URL as QR PNG bytes and a bitmap for binding. It then starts an accept loop that
 * hands each connection to Answer on the thread pool. Answer reads only the request line and
 * writes one complete response per connection. Stopping the listener in OnClosed ends the loop.
 */
using System.Net.Http;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using QRCoder;
using System.Net.Sockets;
using PdfSharp.Drawing;
using PdfSharp.Pdf.IO;
using SkiaSharp;

namespace IxmeTo.Views
{
    public sealed record SignaturePlacementRequest(string ImagePath);

    /// <summary>
    /// Serves one file over HTTP on every address while the dialog is open, so a phone on the
    /// same network can fetch it from the URL or its QR code.
    /// </summary>
    public sealed partial class ShareDialog : Window
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, and Port reads the chosen number back from
        /// LocalEndpoint.
        /// </summary>
        private readonly TcpListener _listener = new(System.Net.IPAddress.Any, 0);
        private readonly string _filePath = string.Empty;

        public string FileName { get; } = string.Empty;
        public string Url { get; } = string.Empty;
        public byte[] QrPng { get; } = [];
        public Avalonia.Media.Imaging.Bitmap? QrImage { get; }
        public int Port => ((System.Net.IPEndPoint)_listener.LocalEndpoint).Port;

        public ShareDialog()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public ShareDialog(string filePath) : this()
        {
            _filePath = filePath;
            FileName = Path.GetFileName(filePath);
            // Start must come before Url is built, since Port is read from the bound endpoint.
            _listener.Start();
            Url = $"http://{LocalAddress()}:{Port}/{Uri.EscapeDataString(FileName)}";
            using var qr = QRCodeGenerator.GenerateQrCode(Url, QRCodeGenerator.ECCLevel.M);
            QrPng = new PngByteQRCode(qr).GetGraphic(8);
            QrImage = new Avalonia.Media.Imaging.Bitmap(new MemoryStream(QrPng));
            // Bindings resolve against this window's own properties, such as Url and QrImage.
            DataContext = this;
            // The loop is not awaited; it runs until an accept throws.
            _ = ServeAsync();
        }

        /// <summary>The first up, non-loopback IPv4 address, or 127.0.0.1 where there is none.</summary>
        private static System.Net.IPAddress LocalAddress() =>
            NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses.Select(a => a.Address))
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !System.Net.IPAddress.IsLoopback(a))
            ?? System.Net.IPAddress.Loopback;

        private async Task ServeAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch
                {
                    // Stop in OnClosed makes the pending accept throw, which lands here and ends
                    // the loop.
                    return;
                }
                // Each client runs apart from the loop, so a slow client never holds up the next
                // accept.
                _ = Task.Run(() => Answer(client));
            }
        }

        /// <summary>A GET of the file's path gets its bytes; anything else gets 404.</summary>
        private void Answer(TcpClient client)
        {
            try
            {
                using (client)
                using (var stream = client.GetStream())
                {
                    var reader = new StreamReader(stream);
                    var request = (reader.ReadLine() ?? string.Empty).Split(' ');
                    // Header lines are drained up to the blank line, or up to end of stream, where
                    // ReadLine gives null.
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    // For "a b.pdf", the line "GET /a%20b.pdf HTTP/1.1" splits into three parts,
                    // and "/a%20b.pdf" unescapes to "/a b.pdf", which matches.
                    bool found = request.Length > 1 && request[0] == "GET" && Uri.UnescapeDataString(request[1]) == "/" + FileName;
                    // The file is read again on every matching request.
                    byte[] body = found ? File.ReadAllBytes(_filePath) : "Not found"u8.ToArray();
                    string header = found
                        ? $"HTTP/1.1 200 OK\r\nContent-Type: application/pdf\r\nContent-Disposition: attachment; filename*=UTF-8''{Uri.EscapeDataString(FileName)}\r\n"
                        : "HTTP/1.1 404 Not Found\r\nContent-Type: text/plain\r\n";
                    // Content-Length is the body's byte count, and "Connection: close" matches the
                    // socket being disposed right after.
                    stream.Write(System.Text.Encoding.ASCII.GetBytes(header + $"Content-Length: {body.Length}\r\nConnection: close\r\n\r\n"));
                    stream.Write(body);
                }
            }
            catch (IOException)
            {
            }
        }

        private void OnCloseClick(object? sender, RoutedEventArgs e) => Close();

        protected override void OnClosed(EventArgs e)
        {
            _listener.Stop();
            base.OnClosed(e);
        }
    }
}
