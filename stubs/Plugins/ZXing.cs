// Stand-in for the ZXing.Net Unity adapter (zxing.unity.dll), handing on to ZXing.Net's BarcodeReaderGeneric: not the adapter.
extern alias ZXingNet;
using UnityEngine;
using Net = ZXingNet::ZXing;

namespace ZXing
{
    public class Result
    {
        internal Result(string text) { Text = text; }
        public string Text { get; }
        public override string ToString() => Text;
    }

    public class DecodingOptions
    {
        public bool TryHarder { get; set; }
    }

    public class BarcodeReader
    {
        public bool AutoRotate { get; set; }
        public DecodingOptions Options { get; set; } = new DecodingOptions();

        /// <summary>Decodes a picture given as Unity Color32 pixels (rows from bottom to top); null when no code is found.</summary>
        public Result Decode(Color32[] rawColor32, int width, int height)
        {
            if (rawColor32 == null || rawColor32.Length < width * height) return null;
            var rgba = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var c = rawColor32[(height - 1 - y) * width + x];
                    int i = (y * width + x) * 4;
                    rgba[i] = c.r; rgba[i + 1] = c.g; rgba[i + 2] = c.b; rgba[i + 3] = c.a;
                }
            var reader = new Net.BarcodeReaderGeneric { AutoRotate = AutoRotate };
            reader.Options.TryHarder = Options.TryHarder;
            var source = new Net.RGBLuminanceSource(rgba, width, height, Net.RGBLuminanceSource.BitmapFormat.RGBA32);
            var result = reader.Decode(source);
            return result == null ? null : new Result(result.Text);
        }
    }
}
