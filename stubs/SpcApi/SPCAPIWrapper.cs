// Stand-in for the maker's audio codec API (SpcApi), which cannot be had here. WAV and MP3 are
// converted for real with NAudio and NLayer; DSS/DS2 and WMA, which no available package decodes,
// and encrypted DSS answer with a failure.
using System;
using System.IO;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using NLayer;

namespace SEESpKitSRJobExecutor.Conversion.SECode
{
    /// <summary>
    /// Converts audio files to the PCM wave format given. Every Convert method returns 0 on success.
    /// </summary>
    public class SPCAPIWrapper
    {
        /// <summary>The source could not be decoded or the target could not be written.</summary>
        public const int ConversionFailed = 1;
        /// <summary>The source or the target format is one this API cannot handle.</summary>
        public const int FormatNotSupported = 2;

        private const ushort WAVE_FORMAT_PCM = 1;

        public int ConvertWAVToWAV(string sourceFile, string targetFile, ref WAVEFORMATEX targetFormat)
        {
            return Convert(targetFile, targetFormat, () =>
            {
                var reader = new WaveFileReader(sourceFile);
                try { return (reader.ToSampleProvider(), reader); }
                catch { reader.Dispose(); throw; }
            });
        }

        public int ConvertMP3ToWAV(string sourceFile, string targetFile, ref WAVEFORMATEX targetFormat)
        {
            return Convert(targetFile, targetFormat, () =>
            {
                var mpeg = new MpegFile(sourceFile);
                try { return (new MpegSampleProvider(mpeg), mpeg); }
                catch { mpeg.Dispose(); throw; }
            });
        }

        public int ConvertDSSToWAV(string sourceFile, string targetFile, ref WAVEFORMATEX targetFormat)
        {
            return FormatNotSupported;
        }

        public int ConvertWMAToWAV(string sourceFile, string targetFile, ref WAVEFORMATEX targetFormat)
        {
            return FormatNotSupported;
        }

        /// <summary>
        /// Always false: without the DSS format's description an encrypted DSS file cannot be told
        /// from a plain one. Such a file then fails in ConvertDSSToWAV like any DSS file.
        /// </summary>
        public static bool IsEncryptedDSSFile(string filePath)
        {
            return false;
        }

        /// <summary>
        /// Throws: DSS decryption is not available here.
        /// </summary>
        public static void DecryptDSSFile(string sourceFile, string targetFile, string password)
        {
            throw new NotSupportedException("Decrypting DSS files is not available: " + sourceFile);
        }

        /// <summary>
        /// Down-mixes stereo to mono and resamples to the target rate, then writes 16-bit PCM. The
        /// output goes to a side file first, so the target may name the source.
        /// </summary>
        private static int Convert(string targetFile, WAVEFORMATEX targetFormat, Func<(ISampleProvider samples, IDisposable source)> open)
        {
            if (targetFormat.wFormatTag != WAVE_FORMAT_PCM || targetFormat.wBitsPerSample != 16)
                return FormatNotSupported;

            string partFile = targetFile + ".part";
            try
            {
                var (samples, source) = open();
                using (source)
                {
                    if (samples.WaveFormat.Channels != targetFormat.nChannels)
                    {
                        if (samples.WaveFormat.Channels != 2 || targetFormat.nChannels != 1)
                            return FormatNotSupported;
                        samples = new StereoToMonoSampleProvider(samples);
                    }
                    if (samples.WaveFormat.SampleRate != targetFormat.nSamplesPerSec)
                        samples = new WdlResamplingSampleProvider(samples, (int)targetFormat.nSamplesPerSec);

                    WaveFileWriter.CreateWaveFile(partFile, new SampleToWaveProvider16(samples));
                }
                File.Copy(partFile, targetFile, true);
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Conversion to {0} failed: {1}", targetFile, ex.Message);
                return ConversionFailed;
            }
            finally
            {
                if (File.Exists(partFile))
                    File.Delete(partFile);
            }
        }

        /// <summary>
        /// NLayer's decoded float samples as an NAudio sample source.
        /// </summary>
        private sealed class MpegSampleProvider : ISampleProvider
        {
            private readonly MpegFile m_file;

            public MpegSampleProvider(MpegFile file)
            {
                m_file = file;
                WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(file.SampleRate, file.Channels);
            }

            public WaveFormat WaveFormat { get; }

            public int Read(float[] buffer, int offset, int count) => m_file.ReadSamples(buffer, offset, count);
        }
    }
}
