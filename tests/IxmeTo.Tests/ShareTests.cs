using System.Net.Sockets;
using Avalonia.Headless.XUnit;
using IxmeTo.Views;
using QRCoder;
using Xunit;

namespace IxmeTo.Tests;

public class ShareTests
{
    [AvaloniaFact]
    public async Task DialogServesTheFileUntilClosed()
    {
        string file = TestApp.MakePdf(TestApp.TempFolder(), ["Paylasim"]);
        var dialog = new ShareDialog(file);
        dialog.Show();
        string path = new Uri(dialog.Url).AbsolutePath;
        using var http = new HttpClient();

        Assert.Equal(File.ReadAllBytes(file), await http.GetByteArrayAsync($"http://127.0.0.1:{dialog.Port}{path}"));
        var missing = await http.GetAsync($"http://127.0.0.1:{dialog.Port}/baska.pdf");
        Assert.Equal(System.Net.HttpStatusCode.NotFound, missing.StatusCode);

        using var qr = QRCodeGenerator.GenerateQrCode(dialog.Url, QRCodeGenerator.ECCLevel.M);
        Assert.Equal(new PngByteQRCode(qr).GetGraphic(8), dialog.QrPng);

        dialog.Close();
        using var client = new TcpClient();
        // A refused connection after Close shows the listener is gone.
        await Assert.ThrowsAnyAsync<SocketException>(() => client.ConnectAsync("127.0.0.1", dialog.Port));
    }
}
