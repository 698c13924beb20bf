// Stand-in for BASS's built-in decoders and its internet-stream reader: real decoding through NAudio.Core
// (.wav, .aif), NLayer (.mp3, .mp2, .mp1) and NVorbis (.ogg). A URL is fetched over HTTP as a whole and then
// decoded like a file of its format (taken from the address, else from the Content-Type).
using NAudio.Wave;
using NLayer;
using NVorbis;

namespace ManagedBass
{
    internal static class Decoders
    {
        public static Channel Open(Stream input, string extension)
        {
            // The decoder is chosen by extension alone. BASS detects the format from the data, so
            // a misnamed file that opens there fails here.
            switch (extension.ToLowerInvariant())
            {
                case ".wav": case ".wave":
                    return Wave(new WaveFileReader(input), input);
                case ".aif": case ".aiff":
                    return Wave(new AiffFileReader(input), input);
                case ".mp3": case ".mp2": case ".mp1":
                    var mpeg = new MpegFile(input);
                    return new Channel { Rate = mpeg.SampleRate, Channels = mpeg.Channels, Frames = mpeg.Length / (4 * mpeg.Channels), Read = mpeg.ReadSamples, Decoder = mpeg, Input = input };
                case ".ogg":
                    var vorbis = new VorbisReader(input, true);
                    return new Channel { Rate = vorbis.SampleRate, Channels = vorbis.Channels, Frames = vorbis.TotalSamples, Read = vorbis.ReadSamples, Decoder = vorbis, Input = input };
                default:
                    throw new NotSupportedException($"No decoder for '{extension}'.");
            }
        }

        private static Channel Wave(WaveStream reader, Stream input)
        {
            var samples = reader.ToSampleProvider();
            return new Channel
            {
                Rate = reader.WaveFormat.SampleRate, Channels = reader.WaveFormat.Channels, Frames = reader.Length / reader.WaveFormat.BlockAlign,
                Read = (buffer, offset, count) => samples.Read(buffer.AsSpan(offset, count)), Decoder = reader, Input = input
            };
        }

        public static Channel OpenUrl(string url)
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
            using var response = http.GetAsync(url).GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode();
            // BASS starts playing an internet stream while it is still downloading. Here nothing
            // plays until the whole body has arrived.
            var body = new MemoryStream(response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult());
            var extension = Path.GetExtension(new Uri(url).AbsolutePath);
            if (extension == "")
                extension = response.Content.Headers.ContentType?.MediaType switch
                {
                    "audio/ogg" or "application/ogg" => ".ogg",
                    "audio/wav" or "audio/x-wav" or "audio/wave" => ".wav",
                    "audio/aiff" or "audio/x-aiff" => ".aif",
                    _ => ".mp3"
                };
            return Open(body, extension);
        }
    }
}
