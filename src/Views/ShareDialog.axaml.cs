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
using AvRichTextBox;
using QRCoder;
using System.Net.Sockets;
using PdfSharp.Drawing;
using PdfSharp.Pdf.IO;
using SkiaSharp;

namespace IxmeTo.Views
{
    /// <summary>
    /// Sealed positional record, so two requests with the same ImagePath compare equal and the path
    /// cannot change after construction.
    /// </summary>
    public sealed record SignaturePlacementRequest(string ImagePath);

    public sealed partial class ShareDialog : Window
    {
    }
}
