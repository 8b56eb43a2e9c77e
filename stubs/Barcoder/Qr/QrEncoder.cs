// Stand-in for Barcoder.Qr: encodes text as a QR code (through QRCoder) and gives its module matrix.
using System;
using System.Collections;
using QRCoder;

namespace Barcoder.Qr
{
    public enum ErrorCorrectionLevel
    {
        L,
        M,
        Q,
        H
    }

    public static class QrEncoder
    {
        public static IBarcode Encode(string content, ErrorCorrectionLevel errorCorrectionLevel)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }

            var level = errorCorrectionLevel switch
            {
                ErrorCorrectionLevel.L => QRCodeGenerator.ECCLevel.L,
                ErrorCorrectionLevel.M => QRCodeGenerator.ECCLevel.M,
                ErrorCorrectionLevel.Q => QRCodeGenerator.ECCLevel.Q,
                _ => QRCodeGenerator.ECCLevel.H,
            };
            using var generator = new QRCodeGenerator();
            using QRCodeData data = generator.CreateQrCode(content, level);
            return new QrCode(content, data);
        }

        private sealed class QrCode : IBarcode
        {
            // QRCoder's matrix carries a quiet zone of four modules on each side.
            private const int QuietZone = 4;
            private readonly BitArray[] rows;

            public QrCode(string content, QRCodeData data)
            {
                Content = content;
                int size = data.ModuleMatrix.Count - 2 * QuietZone;
                rows = new BitArray[size];
                for (int y = 0; y < size; y++)
                {
                    rows[y] = new BitArray(size);
                    for (int x = 0; x < size; x++)
                    {
                        rows[y][x] = data.ModuleMatrix[y + QuietZone][x + QuietZone];
                    }
                }
                Bounds = new Bounds(size, size);
            }

            public string Content { get; }

            public Bounds Bounds { get; }

            public bool At(int x, int y) => rows[y][x];
        }
    }
}
